using Autodesk.AutoCAD.Geometry;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes
{
    /// <summary>
    /// A closed 2D polygon given by its vertices; the first vertex is not repeated at the end.
    /// </summary>
    public class Polygon2D : Geometry2D
    {
        #region Public Constructor
        public Polygon2D(Point2dCollection vertexColl) : base(vertexColl)
        {
        }
        #endregion
    }
}
