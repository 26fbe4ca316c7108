/*
 * An internal class with only an empty constructor; it holds no state and is separate from
 * Shapes3D.BoundingBox3D.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.Yggdrasil.Lilith;
namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes
{
    class BoundingBox3D
    {
        public BoundingBox3D()
        {

        }
    }
}
