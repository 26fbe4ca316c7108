/*
 * Base for 3D shapes described by a collection of 2D faces. Faces returns the very collection
 * passed to the constructor, so changes through it alter the shape; Length, Width and Depth are
 * settable values nothing here computes, and ClassDefinition has a public setter that
 * BoundingBox3D uses to install its own.
 */
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes3D
{
    public class Geometry3D
    {
        #region Private Constant Fields
        private const string _Namespace = "Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes3D";
        private const string _ClassName = "Geometry3D";
        private const string _Version = "1.0.0"; 
        #endregion

        #region Private Variable
        private Geometry2DCollection geom3DColl;
        #endregion

        #region Public Properties
        public NamelessDefinition ClassDefinition { get; set; }
        public Geometry2DCollection Faces { get { return geom3DColl; } }
        public double Length { get; set; }
        public double Width { get; set; }
        public double Depth { get; set; }
        #endregion

        public Geometry3D(Geometry2DCollection faces)
        {
            this.geom3DColl = faces;
            this.ClassDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
        }

    }
}
