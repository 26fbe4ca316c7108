using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility
{
    /// <summary>Provides useful tools for calculations in 2D.</summary>
    public class Tools2D
    {
        /// <summary>Extends a segment.</summary>
        /// <param name="startPt">The start point of the segment.</param>
        /// <param name="endPt">The end point of the segment.</param>
        /// <param name="distance">The distance that you want to extend the segment.</param>
        /// <param name="basePoint">The base point to extend the segment.</param>
        /// <returns>A line with the new extension.</returns>
        public static Segment2D ExtendLineSegment(Point2d startPt, Point2d endPt, double distance,
            ExtendBy basePoint)
        {
            var deltaX = endPt.X - startPt.X;
            var deltaY = endPt.Y - startPt.Y;

            double startX = 0;
            double startY = 0;
            double endX = 0;
            double endY = 0;

            // Atan returns only -90° to 90°, so the direction sign is lost. The endpoints are put
            // in order next, so the extension is pointed the right way. A vertical segment makes
            // deltaY/deltaX infinite, which gives ±90°.
            var angle = Math.Atan(deltaY/deltaX);
            var deltaDelta = distance*Math.Cos(angle);
            var deltaXY = distance*Math.Sin(angle);

            Point2dCollection newPts;
            Segment2D newLine;

            // The point with the smaller X comes first, so the extension runs along the angle from
            // Atan. A downward vertical segment is sorted descending so that the upper point comes
            // first, which lines it up with the -90° angle from Atan.
            if (deltaX == 0 && deltaY < 0)
                newPts = PointTools.SortPoints(OrderType.Descending, startPt, endPt);
            else
                newPts = PointTools.SortPoints(OrderType.Ascending, startPt, endPt);

            // If sorting put endPt first, the requested side is swapped so the extension still
            // lands on the caller's start or end point.
            if (newPts[0] == endPt && basePoint == ExtendBy.StartPoint) basePoint = ExtendBy.EndPoint;
            else if (newPts[0] == endPt && basePoint == ExtendBy.EndPoint) basePoint = ExtendBy.StartPoint;

            if (basePoint == ExtendBy.StartPoint)
            {
                startX = newPts[0].X - deltaDelta;
                startY = newPts[0].Y - deltaXY;
                endX = newPts[1].X;
                endY = newPts[1].Y;
            }
            else if (basePoint == ExtendBy.EndPoint)
            {
                startX = newPts[0].X;
                startY = newPts[0].Y;
                endX = newPts[1].X + deltaDelta;
                endY = newPts[1].Y + deltaXY;
            }
            else
            {
                startX = newPts[0].X - (deltaDelta/2);
                startY = newPts[0].Y - (deltaXY/2);
                endX = newPts[1].X + (deltaDelta/2);
                endY = newPts[1].Y + (deltaXY/2);
            }

            newLine = new Segment2D(new Point2d(startX, startY), new Point2d(endX, endY));

            return newLine;
        }

        /// <summary>Checks the clockwise direction of a given polyline.</summary>
        /// <param name="pl">The polyline.</param>
        /// <returns>The clockwise direction of a polyline.</returns>
        public static ClockwiseDirection CheckClockwiseDirection(Polyline pl)
        {
            var vertCollection = PointTools.ExtractPolylineVertices(pl);
            double n = 0;
            double meanX = 0;
            double meanY = 0;

            // The reference point is the bounding-box centre; the signed area does not depend on
            // the reference point, so it only helps keep the numbers small.
            var pt = PointTools.GetMidPoint(pl);
            meanX = pt.X;
            meanY = pt.Y;

            double a = 0;
            double x = 0;
            double y = 0;

            var ptsA = new System.Collections.Generic.List<double>();
            var ptsB = new System.Collections.Generic.List<double>();

            // Shoelace terms for consecutive vertex pairs, the closing edge back to the first
            // vertex included.
            for (var i = 0; i < vertCollection.Count; i++)
            {
                var j = (i + 1) % vertCollection.Count;
                ptsA.Add((vertCollection[i].X - meanX)*(vertCollection[j].Y - meanY));
                ptsB.Add((vertCollection[j].X - meanX)*(vertCollection[i].Y - meanY));
            }

            for (var i = 0; i < ptsA.Count; i++)
            {
                x += ptsA[i];
                y += ptsB[i];
            }

            a = 0.5*(x - y);
            n = a;

            // A positive signed area means counter-clockwise in a Y-up system; zero, as with fewer
            // than three vertices, gives CW.
            return n > 0 ? ClockwiseDirection.CCW : ClockwiseDirection.CW;
        }
    }
}
