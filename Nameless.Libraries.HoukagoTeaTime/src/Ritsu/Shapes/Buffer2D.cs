/*
 * Builds a closed outline at distance Size around a polyline path and stores it in the inherited
 * VertexCollection. Refresh offsets each end point by a perpendicular of length Size and each
 * interior point along the bisector of its two segments, giving 2·Path.Count points: one side from
 * first to last point, then the other side back. Changes to Path or Size take effect only when
 * Refresh runs again.
 */
using System;
using Autodesk.AutoCAD.Geometry;

using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes
{
    public class Buffer2D : Geometry2D
    {
        #region Private Variables
        public double Size;
        #endregion
        #region Public Properties
        /// <summary>
        /// Held by reference as given, so edits to that collection show only after Refresh.
        /// </summary>
        public Point2dCollection Path { get; set; }
        #endregion

        #region Public Constructor
        public Buffer2D(Point2dCollection pathVertices, double bufferSize)
            : base(new Point2dCollection())
        {
            this.Path = pathVertices;
            this.Size = bufferSize;
            Refresh();
        }
        #endregion
        #region Public Function
        /// <summary>
        /// Performs an update on the point path.
        /// </summary>
        public void Refresh()
        {
            // With fewer than two points Refresh returns without clearing, so earlier vertices
            // stay.
            if (Path.Count > 1)
            {
                this.VertexCollection.Clear();
                Point2d[] bufferPts = new Point2d[Path.Count * 2];
                Vector2d vec;
                Vector2d inv_vec;
                Vector2d avg_vec;

                Point2d q1, q2, q1_inv, q2_inv, q;

                int i;
                //First Two Points
                vec = new Vector2d((Path[1].X - Path[0].X), (Path[1].Y - Path[0].Y));
                vec = SetLength(vec, this.Size);
                inv_vec = vec;
                vec = vec.RotateBy(Math.PI / 2);
                inv_vec = inv_vec.RotateBy(-Math.PI / 2);
                // Example: path (0,0) to (10,0) with Size 1 gives (0,1) here and (0,-1) at the
                // last slot, and the final-point block adds (10,1) and (10,-1), a closed
                // rectangle.
                bufferPts[0] = new Point2d(vec.X + Path[0].X, vec.Y + Path[0].Y);
                bufferPts[(Path.Count * 2) - 1] = new Point2d(inv_vec.X + Path[0].X, inv_vec.Y + Path[0].Y);


                //For all points in between
                for (i = 1; i < Path.Count - 1; i++)
                {
                    // Both neighbour vectors point into Path[i]; the opposite quarter turns put
                    // both normals on the right of travel, so their midpoint q lies on that side.
                    vec = new Vector2d((Path[i].X - Path[i - 1].X), (Path[i].Y - Path[i - 1].Y)); //calc behind vector
                    inv_vec = new Vector2d((Path[i].X - Path[i + 1].X), (Path[i].Y - Path[i + 1].Y)); //calc ahead vector

                    //Normalize vectors
                    vec = SetLength(vec, this.Size);
                    inv_vec = SetLength(inv_vec, this.Size);

                    //Rotate vectors perpendicular
                    vec = vec.RotateBy(-Math.PI / 2);
                    inv_vec = inv_vec.RotateBy(Math.PI / 2);

                    //Temp point descriptions
                    q1 = new Point2d(vec.X + Path[i].X, vec.Y + Path[i].Y);
                    q2 = new Point2d(inv_vec.X + Path[i].X, inv_vec.Y + Path[i].Y);

                    /*
                     * load vector fwd and inverted
                     */
                    q = new Point2d((q1.X + q2.X) / 2, (q1.Y + q2.Y) / 2);

                    // avg_vec points from q back through Path[i], so this point lands on the left,
                    // the side of slots 0 to Count-1; if the path doubles back, q is Path[i],
                    // avg_vec is zero and stays zero, so the point sits on the path.
                    avg_vec = new Vector2d(Path[i].X - q.X, Path[i].Y - q.Y);
                    // q lies Size * cos(half turn) from the path, so Size^2 / |avg_vec| keeps both
                    // sides at Size: Size where the path runs straight, Size * sqrt(2) at a right angle.
                    avg_vec = SetLength(avg_vec, this.Size * this.Size / avg_vec.Length);


                    bufferPts[i] = new Point2d(avg_vec.X + Path[i].X, avg_vec.Y + Path[i].Y);


                    /*
                     * load vector fwd and inverted + Math.PI phase shift
                     */

                    vec = vec.RotateBy(Math.PI);
                    // Half turns move both normals to the left, so the same averaging puts this
                    // point on the right.
                    inv_vec = inv_vec.RotateBy(Math.PI);

                    q1_inv = new Point2d(vec.X + Path[i].X, vec.Y + Path[i].Y);
                    q2_inv = new Point2d(inv_vec.X + Path[i].X, inv_vec.Y + Path[i].Y);

                    q = new Point2d((q1_inv.X + q2_inv.X) / 2, (q1_inv.Y + q2_inv.Y) / 2);

                    avg_vec = new Vector2d(Path[i].X - q.X, Path[i].Y - q.Y);
                    avg_vec = SetLength(avg_vec, this.Size * this.Size / avg_vec.Length);

                    // Slot 2·Count - (i+1) mirrors i: with 4 path points, i = 1 fills 6 and i = 2
                    // fills 5.
                    bufferPts[(Path.Count * 2) - (i + 1)] = new Point2d(avg_vec.X + Path[i].X, avg_vec.Y + Path[i].Y);
                }

                //Last point
                vec = new Vector2d(Path[Path.Count - 1].X - Path[Path.Count - 2].X, Path[Path.Count - 1].Y - Path[Path.Count - 2].Y);
                vec = SetLength(vec, Size);
                inv_vec = vec;
                vec = vec.RotateBy(Math.PI / 2);
                inv_vec = inv_vec.RotateBy(-Math.PI / 2);
                bufferPts[Path.Count - 1] = new Point2d(vec.X + Path[Path.Count - 1].X, vec.Y + Path[Path.Count - 1].Y);
                // The last point fills the two middle slots, Count-1 on the left and Count on the
                // right, joining the halves.
                bufferPts[Path.Count] = new Point2d(inv_vec.X + Path[Path.Count - 1].X, inv_vec.Y + Path[Path.Count - 1].Y);



                foreach (Point2d vBuff in bufferPts)
                    this.VertexCollection.Add(vBuff);

            }

        }
        #endregion

        #region Private Function
        /// <summary>
        /// A zero-length vector, such as two repeated path points, has no direction and stays
        /// zero.
        /// </summary>
        private Vector2d SetLength(Vector2d vector, double length)
        {
            // Divides by the current length, then multiplies, e.g. (3,4) with length 2 gives
            // (1.2,1.6).
            Vector2d rVal, normVec;
            double factor = vector.Length;
            if (factor == 0) return vector;
            normVec = new Vector2d(((vector.X / factor)), ((vector.Y / factor)));
            rVal = normVec * length;
            return rVal;
        } 
        #endregion
    }
}
