using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility
{
    /// <summary>
    /// If you have a scaled thing, it will return a scalated something with the
    /// value you chose.
    /// </summary>
    public class Scaler
    {
        /// <summary>This method will convert a known shape to a new shape with a given factor.</summary>
        /// <param name="geometry">A Geomatry from the geometry namespace.</param>
        /// <param name="scaleFactor">The desired factor.</param>
        /// <returns>A scaled Geometry2D.</returns>
        public static Geometry2D Geometry2d(Geometry2D geometry, double scaleFactor)
        {
            var pts = geometry.VertexCollection;
            var newPoints = new Point2dCollection();
            double Xsum = 0;
            double Ysum = 0;
            var totalPoints = pts.Count;
            foreach (Point2d pt in pts)
            {
                Xsum += pt.X;
                Ysum += pt.Y;
            }
            // The vertex average is the pivot, not the area centroid, so shapes with uneven vertex
            // spacing scale around a point off their area centre. No vertices gives NaN.
            var mx = Xsum/totalPoints;
            var my = Ysum/totalPoints;
            foreach (Point2d pt in pts)
            {
                // Each vertex moves along its offset from the pivot; for a pivot of (1,1), factor
                // 2 sends (2,1) to (3,1).
                var creation = new Point2d(((pt.X - mx)*scaleFactor) + mx, ((pt.Y - my)*scaleFactor) + my);
                newPoints.Add(creation);
            }

            return new Geometry2D(newPoints);
        }
    }
}
