/*
 * Builds an AutoCAD table entity from a tabular data object and draws it. The constructor only
 * stores the data and default styling. RefreshData creates a fresh Autodesk Table, sizes it, fills
 * each cell with text and generates its layout. Draw then positions that entity and hands it to
 * Drawer.Entity. RefreshData must run before Draw, because the entity field is only assigned
 * there, and style changes made later take effect only after another RefreshData.
 */
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Messages;
using Nameless.Libraries.Morrigan.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
namespace Nameless.Libraries.HoukagoTeaTime.Mio.Entities
{
    public class AutoCADTable
    {
        public Nameless.Libraries.Morrigan.Structures.Table Data { get; set; }
        /// <summary>
        /// When true, RefreshData reserves an extra first row that carries the table name.
        /// </summary>
        private bool EnableTitle;
        private Autodesk.AutoCAD.DatabaseServices.Table ent;
        public Autodesk.AutoCAD.DatabaseServices.Table Entity
        {
            get
            {
                return ent;
            }
        }
        public int RowHeight { get; set; }
        public int ColumnWidth { get; set; }
        public int TextHeight { get; set; }
        public Color Color { get; set; }
        public CellAlignment Alignment { get; set; }
        public AutoCADTable(Nameless.Libraries.Morrigan.Structures.Table tableData, bool enableTableTitle = true)
        {
            Data = tableData;
            EnableTitle = enableTableTitle;
            RowHeight = 3;
            ColumnWidth = 15;
            TextHeight = 1;
            Color = Color.FromRgb(255, 255, 255 );
            Alignment = CellAlignment.MiddleCenter;
        }
        public void RefreshData()
        {
            // Each call replaces the previous entity, so a table already drawn is not changed by
            // it.
            ent = new Autodesk.AutoCAD.DatabaseServices.Table();
            if (EnableTitle)
            {
                ent.TableStyle = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Tablestyle;
                // Example: 4 data rows and 3 columns give a 5 by 3 table whose row 0 holds the
                // title; the table style is taken from the active document only on this path.
                ent.SetSize(Data.Rows.Count + 1, Data.Columns.Count);
            }
            else
            {
                ent.SetSize(Data.Rows.Count, Data.Columns.Count);
            }
            ent.SetRowHeight(RowHeight);
            ent.SetColumnWidth(ColumnWidth);
            var stringTable = Data.GetStringData();

            // The row index runs one past the data row count so that, with a title, the last data
            // row is reached at i - 1; without a title the final pass writes nothing because of
            // the i < Rows.Count guard.
            for (int i = 0; i <= Data.Rows.Count; i++)
            {
                for (int j = 0; j < Data.Columns.Count; j++)
                {
                    // Every cell of the title row receives the table name, not just the first one.
                    if (EnableTitle && i == 0)
                    {
                        ent.Cells[i, j].TextHeight = TextHeight;
                        ent.Cells[i, j].Alignment = Alignment;
                        ent.Cells[i, j].TextString = Data.TableName;
                    }
                    else if (EnableTitle)
                    {
                        ent.Cells[i, j].TextHeight = TextHeight;
                        ent.Cells[i, j].Alignment = Alignment;
                        // With a title, table row i shows data row i - 1.
                        ent.Cells[i, j].TextString = stringTable[i - 1, j];
                    }
                    else if (i < Data.Rows.Count)
                    {
                        ent.Cells[i, j].TextHeight = TextHeight;
                        ent.Cells[i, j].Alignment = Alignment;
                        ent.Cells[i, j].TextString = stringTable[i, j];
                    }
                }

            }
            ent.GenerateLayout();
        }
        public void Draw(Point3d insPoint, string BlockTableRecordName)
        {
            // Drawer.Entity receives the table colour and the name of the block table record to
            // draw into.
            ent.Position = insPoint;
            Drawer.Entity(ent, Color, BlockTableRecordName);
        }

    }
}
