/*
 * Computes the X and Y step between each pair of consecutive points, giving one fewer Delta than
 * there are points; empty or one-point input yields an empty list, and dz is always 0. Example:
 * (0,0), (3,4), (5,4) gives (3,4), then (2,0).
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.Geometry;

using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures {
    /// <summary>
    /// Essential struct that reprsents a strict differencial between two points.
    /// </summary>
    public struct Delta {
        #region Public Fields

        public double dx, dy, dz;

        #endregion Public Fields

        #region Public Methods

        public static List<Delta> GetDeltas(Point2dCollection pts) {
            var buffer = new List<Delta>();

            for (var i = 1; i < pts.Count; i++) {
                buffer.Add(new Delta {
                    dx = pts[i].X - pts[i - 1].X,
                    dy = pts[i].Y - pts[i - 1].Y,
                    dz = 0
                });
            }

            return buffer;
        }

        #endregion Public Methods
    }
}
