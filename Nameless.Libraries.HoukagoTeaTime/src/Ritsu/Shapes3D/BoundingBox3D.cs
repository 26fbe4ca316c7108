/*
 * Starts a 3D box with an empty Geometry2DCollection of faces and replaces the base
 * ClassDefinition with its own; it adds no faces and sets none of Length, Width or Depth.
 */
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;
using Nameless.Libraries.Yggdrasil.Lilith;
namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes3D
{
    public class BoundingBox3D : Geometry3D
    {
        #region Private Constant Fields
        private const string NAMESPACE = "Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes3D";
        private const string CLASSNAME = "BoundingBox3D";
        private const string VERSION = "1.0.0";
        #endregion

        public BoundingBox3D() : base(new Geometry2DCollection())
        {
            ClassDefinition = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);
            ClassDefinition.SetMethodName("BoundingBox3D()::Constructor");
        }
    }
}
