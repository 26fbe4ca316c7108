using Nameless.Libraries.Yggdrasil.Lilith;
using System;
using System.Collections.Generic;

namespace Nameless.Libraries.Morrigan
{
    /// <summary>
    /// A column inside a table.
    /// </summary>
    public class Column
    {

        private const string Namespace = "Nameless.Libraries.Morrigan";
        private const string ClassName = "Column";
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
        /// Gets or Sets the column's index.
        /// </summary>
        public int ColumnIndex { get; set; }
        
        /// <summary>
        /// Gets or Sets the column's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets the data inside the cell. 
        /// </summary>
        public List<Cell> Data { get; set; }

        /// <summary>
        /// GET. The amount of cells inside the column.
        /// </summary>
        public int CellCount
        {
            // Data has a public setter, so assigning null makes this count throw.
            get { return Data.Count; }
        }

        /// <summary>
        /// Constructor of the column.
        /// </summary>
        /// <param name="colIndex">The column index.</param>
        /// <param name="colName">The column name.</param>
        public Column(int colIndex , string colName)
        {
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
            _classDefinition.SetMethodName("Column(int colIndex, string colName)::void");
            // Cell i of this list is expected to sit in row i of the table; Row reads the list by
            // row index.
            Data         = new List<Cell>();
            // ColumnIndex is settable and is never kept in step with the column's place in the
            // table list.
            ColumnIndex  = colIndex;
            Name         = colName;
        }

    }
}
