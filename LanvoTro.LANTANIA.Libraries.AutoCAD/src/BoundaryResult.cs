/*
 * Pairs a text handle with a polyline handle and a StatusPoly, and finds an entry by text handle
 * with a linear scan.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace LanvoTro.LANTANIA.Libraries.AutoCAD
{
    public struct BoundaryResult
    {
        public Handle TextHandle;
        public Handle PolylineHandle;
        public StatusPoly Status;

        public static BoundaryResult GetValue(List<BoundaryResult> list, Handle key)
        {
            foreach (var item in list)
            {
                // Compares raw handle values, so the first matching entry wins when there are
                // duplicates.
                if (item.TextHandle.Value == key.Value) return item;
            }
            // If nothing matches, the result has zeroed handles and the enum's zero status.
            return default(BoundaryResult);
        }
        public override string ToString()
        {
            // Writes the decimal handle value and the numeric status, e.g. "1234|2".
            return TextHandle.Value.ToString() + '|' + ((int)Status).ToString();
        }
    }
}
