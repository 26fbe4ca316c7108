using Nameless.Libraries.Yggdrasil.Lilith;
using System;
using System.Collections.Generic;

namespace Nameless.Libraries.Morrigan
{
    /// <summary>
    /// A Row object within a table.
    /// </summary>
    public class Row
    {
        private const string Namespace = "Nameless.Libraries.Morrigan";
        private const string ClassName = "Row";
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
        /// GET/SET. The row index.
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// GET. Cell data inside the row.
        /// </summary>
        public Cell[] Data
        {
            get { return row; }
        }

        /// <summary>
        /// GET. The amount of cells inside the row.
        /// </summary>
        public int CellCount
        {
            get { return row.Length; }
        }

        private Cell[] row;

        /// <summary>
        /// Constructor for a row.
        /// </summary>
        /// <param name="Columns">A list of columns.</param>
        /// <param name="rowIdx">The row index.</param>
        public Row(ref List<Column> Columns, int rowIdx)
        {
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
            _classDefinition.SetMethodName("Row(ref List<Column> Columns, int rowIdx)::void");
            RowIndex = rowIdx;
            List<Cell> data = new List<Cell>();
            foreach (Column col in Columns)
            {
                // Every column must already hold a cell at rowIdx, or this throws
                // ArgumentOutOfRangeException.
                data.Add(col.Data[rowIdx]);
            }
            // The row shares the same cell objects as the columns, so changing a cell through
            // either is seen by both.
            row = data.ToArray();
        }

        /// <summary>
        /// Reinicia la fila con los datos.
        /// </summary>
        /// <param name="Columns">Lista de columnas a las que apunta la tabla.</param>
        /// <param name="data">Nueva información que se va a insertar en la fila.</param>
        public void Update(ref List<Column> Columns, params object[] data)
        {
            _classDefinition = new NamelessDefinition(Namespace, ClassName, Version);
            _classDefinition.SetMethodName("Update(ref List<Column> Columns, params Object[] data)::void");
            for (int i = 0; i < Columns.Count; i++)
            {
                // Data must have at least as many items as there are columns, or this throws
                // IndexOutOfRangeException.
                Columns[i].Data[RowIndex].Data = data[i];
                // Since the row and column share cells, this second write sets the same cell
                // again.
                Data[i].Data = data[i];
            }
        }
    }
}
