/*
 * Wraps a List of Geometry2D: the indexer and each ICollection member forward straight to it,
 * except IsReadOnly, which is always false, so order, duplicates, nulls and out-of-range indexes
 * behave as in List.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.Geometry;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes
{
    public class Geometry2DCollection : ICollection<Geometry2D>
    {
        private List<Geometry2D> geom;

        #region Constructor
        public Geometry2DCollection()
        {
            geom = new List<Geometry2D>();
        }
        #endregion

        #region Indexers
        public Geometry2D this[int i]
        {
            get
            {
                return geom[i];
            }
            set
            {
                geom[i] = value;
            }
        }
        #endregion 


        #region Collection Members

        public void Add(Geometry2D item)
        {
            geom.Add(item);
        }

        public void Clear()
        {
            geom.Clear();
        }

        /// <summary>
        /// Equality comes from the items; none of the shown shape classes overrides Equals, so
        /// Contains and Remove match by reference.
        /// </summary>
        public bool Contains(Geometry2D item)
        {
            return geom.Contains(item);
        }

        public void CopyTo(Geometry2D[] array, int arrayIndex)
        {
            geom.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return geom.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes only the first match and returns false when there is none.
        /// </summary>
        public bool Remove(Geometry2D item)
        {
            return geom.Remove(item);
        }

        public IEnumerator<Geometry2D> GetEnumerator()
        {
            return geom.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return geom.GetEnumerator();
        } 
        #endregion
    }
}
