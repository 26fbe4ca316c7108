/*
 * Base for the 2D shapes: it keeps the vertex collection that subclasses fill and a
 * NamelessDefinition that subclass constructors replace with their own. VertexCollection returns
 * the very collection given to the constructor, so callers change it in place; Length, Width and
 * Perimeter are settable values nothing here computes.
 */
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes
{
    public class Geometry2D
    {
        #region Private Constant Fields
        private const string _Namespace = "Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes";
        private const string _ClassName = "Geometry2D";
        private const string _Version = "1.0.0"; 
        #endregion

        #region Private Variable
        private Point2dCollection ptColl;
        #endregion

        #region Public Properties
        public NamelessDefinition ClassDefinition { get; set; }
        public Point2dCollection VertexCollection { get { return ptColl; } }
        public double Length { get; set; }
        public double Width { get; set; }
        public double Perimeter { get; set; }
        #endregion

        #region Public Constructor
        public Geometry2D(Point2dCollection vertexColl)
        {
            ptColl = vertexColl;
            ClassDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
        }
        #endregion

        #region Public Method
        public void ResetGeometry()
        {
            // Clears that shared collection, so every holder of VertexCollection sees it empty.
            this.ptColl.Clear();
        }
        #endregion

    }
}
