using Nameless.Libraries.Yggdrasil.Lilith;
using System;
using System.Collections.Generic;

namespace Nameless.Libraries.Morrigan.Structures
{
    /// <summary>
    /// A table object, which can hold columns and rows
    /// </summary>
    public class Table
    {
        private const string Namespace = "Nameless.Libraries.Morrigan";
        private const string ClassName = "Table";
        private const string Version = "1.0.0";
        private NamelessDefinition _classDefinition;
        private List<Column> columns;
        private List<Row> rows;

        /// <summary>
        /// Nameless.Libraries.Yggdrasil's class definition.
        /// </summary>
        public NamelessDefinition ClassDefinition
        {
            get
            {
                return _classDefinition;
            }
        }

        /// <summary>
        /// GET. List of the columns inside the table.
        /// </summary>
        public List<Column> Columns
        {
            get
            {
                return columns;
            }
        }

        /// <summary>
        /// GET. List of the rows inside the table.
        /// </summary>
        public List<Row> Rows
        {
            get
            {
                return rows;
            }
        }

        /// <summary>
        /// GET/SET. The table display name.
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Instanciates a new table with titles. The title list is an array of string objects.
        /// </summary>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="tableTitles">The list of table titles.</param>
        public Table(string tableName , params string[] tableTitles)
        {
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
            _classDefinition.SetMethodName("Table(String tableName, params string[] tableTitles)::void");
            columns = new List<Column>();
            rows = new List<Row>();
            TableName = tableName;

            for (int i = 0; i < tableTitles.Length; i++)
            {
                columns.Add(new Column(i, tableTitles[i]));
                // Row 0 of every column holds the title itself, so titles are read back as data
                // row 0.
                columns[i].Data.Add(new Cell(tableTitles[i], rows.Count, columns[i].ColumnIndex));
            }
            // The header row is built from the title cells just added, which is why it must come
            // after the loop.
            rows.Add(new Row(ref columns, 0));
        }

        /// <summary>
        /// Adds a new row to the table.
        /// </summary>
        /// <param name="data">A list of objects containing the data for the new row.</param>
        /// <returns>The row added at the bottom of the table.</returns>
        public Row AddRow(params object[] data)
        {
            _classDefinition.SetMethodName("AddRow(params Object[] data)::Row");
            try
            {
                // The row is only built when every column gets exactly one value, so the columns
                // stay the same length.
                if (data.Length == columns.Count)
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        columns[i].Data.Add(new Cell(data[i],rows.Count,columns[i].ColumnIndex));
                    }
                    // Cells are added to the columns first because the Row constructor reads them
                    // back at index rows.Count.
                    rows.Add(new Row(ref columns, rows.Count));
                    return rows[rows.Count - 1];
                } else
                {
                    throw new DarknessIllusionException(Messages.SoulEraser.DataNotFitColumns);
                }
            }
            catch (System.Exception exc)
            {
                // The mismatch exception above is also caught here and wrapped, so callers always
                // receive ErrorAddingRow with the real cause as the inner exception.
                throw new DarknessIllusionException(Messages.SoulEraser.ErrorAddingRow,exc);
            }
        }

        /// <summary>
        /// Gets all the cell data in the table and converts it to string format.
        /// </summary>
        /// <returns>An array containing strings with the representation of the data on each position.</returns>
        public string[,] GetStringData()
        {
            // The header row is included, so a table with 2 titles and 3 added rows gives a 4 by 2
            // matrix.
            string[,] matrix = new string[Rows.Count, Columns.Count];
            for (int rowIdx = 0; rowIdx < matrix.GetLength(0); rowIdx++)
            {
                for (int colIdx = 0; colIdx < matrix.GetLength(1); colIdx++)
                {
                    // The cell's ToString applies its FormatStringCell when it has one.
                    matrix[rowIdx, colIdx] = rows[rowIdx].Data[colIdx].ToString();
                }
            }
            return matrix;
        }

    }
}
