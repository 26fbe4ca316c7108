using Autodesk.AutoCAD.Geometry;

namespace Nameless.Libraries.HoukagoTeaTime.Yui.Structures
{
    /// <summary>
    /// The window a zoom shows, given by two opposite corners.
    /// </summary>
    public class ZoomWindow
    {
        #region Properties
        public Point2d Min { get; }
        public Point2d Max { get; }
        #endregion

        #region Constructor
        public ZoomWindow(Point2d min, Point2d max)
        {
            Min = min;
            Max = max;
        }
        #endregion
    }
}
