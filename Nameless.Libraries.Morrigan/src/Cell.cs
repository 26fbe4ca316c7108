using Nameless.Libraries.Yggdrasil.Lilith;
using System;

namespace Nameless.Libraries.Morrigan
{
    /// <summary>
    /// A cell within a table.
    /// </summary>
    public class Cell : IFormattable
    {
        /// <summary>
        /// Format the cell data to a string. This function should be implemented in each library that needs it.
        /// </summary>
        /// <param name="objectData"></param>
        /// <returns></returns>
        public delegate string FormatCell(System.Object objectData);

        private const string Namespace = "Nameless.Libraries.Morrigan";
        private const string ClassName = "Cell";
        private const string Version = "1.0.0";
        private NamelessDefinition _classDefinition;       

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
        /// GET/SET. The cell's formating function.
        /// </summary>
        public FormatCell FormatStringCell { get; set; }

        /// <summary>
        /// GET. The row's index.
        /// </summary>
        public int RowIndex
        {
            get
            {
                return rowIdx;
            }
        }

        /// <summary>
        /// GET. The column's index.
        /// </summary>
        public int ColIndex
        {
            get
            {
                return colIdx;
            }
        }

        /// <summary>
        /// The cell's data.
        /// </summary>
        public object Data { get; set; }

        private int rowIdx;
        private int colIdx;

        /// <summary>
        /// Constructor of the cell.
        /// </summary>
        /// <param name="data">The data within the cell.</param>
        /// <param name="rowIndex">The row in which the cell is inserted.</param>
        /// <param name="columnIndex">The column in which the cell is inserted.</param>
        public Cell(System.Object data, int rowIndex , int columnIndex)
        {
            // Each instance builds its own definition record, so the method name set below belongs
            // only to this cell.
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
            _classDefinition.SetMethodName("Cell(T data, int rowIndex, int columnIndex)::void");
            Data     = data;
            // The indexes are fixed at construction and have no setter, so a cell keeps the
            // position it was created with even if rows or columns move.
            rowIdx   = rowIndex;
            colIdx   = columnIndex;
        }

        /// <summary>
        /// Returns the string representation of the cell's data.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // With no formatter set, a null Data throws here, so every cell needs a formatter or
            // non-null data.
            return FormatStringCell != null ? FormatStringCell.Invoke(Data) : Data.ToString();
        }

        /// <summary>
        /// Applies the format operation on the object.
        /// </summary>
        /// <param name="format">The format to apply.</param>
        /// <param name="formatProvider">The format provider to use.</param>
        /// <returns>The representation of the object using the format and format provider.</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Format and provider are ignored; the result is always the same as ToString().
            return ToString();
        }
    }
}
