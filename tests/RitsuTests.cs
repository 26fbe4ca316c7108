/*
 * Exercises plane geometry built from 2D points. It covers lines and segments with slope, angle,
 * distance and intersection; closed regions, quadrilaterals and bounding boxes; arcs split into
 * points; offset buffers, scaling and segment extension; winding direction and point helpers;
 * vectors, angles and coordinate differences; and square pulse waves drawn as polylines. Expected
 * values are worked out by hand in the assertions.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Xunit;

namespace LANTANIA.Tests
{
    /// <summary>Ritsu's 2D geometry.</summary>
    public class RitsuTests
    {
        /// <summary>
        /// Pairs numbers into points, dropping a trailing odd value.
        /// </summary>
        private static Point2dCollection Pts(params double[] xy) =>
            new Point2dCollection(Enumerable.Range(0, xy.Length / 2).Select(i => new Point2d(xy[2 * i], xy[2 * i + 1])).ToArray());

        /// <summary>
        /// Appends each point at the end with zero bulge and width, giving an open polyline that is
        /// never added to a database.
        /// </summary>
        private static Polyline Pline(params double[] xy)
        {
            var pl = new Polyline();
            foreach (Point2d p in Pts(xy)) pl.AddVertexAt(pl.NumberOfVertices, p, 0, 0, 0);
            return pl;
        }

        [Fact]
        public void LinesHaveSlopesAnglesIntersectionsAndDistances()
        {
            var inclined = new Line2D(new Point2d(0, 0), new Point2d(2, 2));
            Assert.Equal(Orientation.Inclined, inclined.Direction);
            // Through (0,0) and (2,2), the slope is 1, the angle is 45° and y at x = 3 is 3.
            Assert.Equal(1, inclined.Slope);
            Assert.Equal(45, inclined.Angle, 9);
            Assert.Equal(3, inclined.GetY(3));
            // The distance from (0,2) to y = x is |0 − 2| / √2 = √2.
            Assert.Equal(System.Math.Sqrt(2), inclined.DistanceToPoint(new Point2d(0, 2)), 9);
            // An axis plus a value: Axial.X with 5 is the horizontal line y = 5 and Axial.Y with 3
            // is the vertical line x = 3, as the distances 2 from (0,7) and 4 from (7,1) show.
            var horizontal = new Line2D(Axial.X, 5);
            var vertical = new Line2D(Axial.Y, 3);
            Assert.Equal(2, horizontal.DistanceToPoint(new Point2d(0, 7)));
            Assert.Equal(4, vertical.DistanceToPoint(new Point2d(7, 1)));
            Assert.True(horizontal.PerpendicularTo(vertical));
            Assert.True(horizontal.ParallelTo(new Line2D(Axial.X, 9)));
            // y = x meets y = 5 at (5,5).
            Assert.True(inclined.IntersectedTo(horizontal, out Point2d at));
            Assert.Equal(new Point2d(5, 5), at);
            // A vertical line has no single y for an x, and a horizontal one has no single x for a
            // y, so both calls throw JulietException.
            Assert.Throws<JulietException>(() => vertical.GetY(1));
            Assert.Throws<JulietException>(() => horizontal.GetX(1));
            var falling = new Line2D(new Point2d(0, 2), new Point2d(2, 0));
            // The falling line of slope −1 makes 45° with the vertical and 135° with the
            // horizontal, so AngleTo is not folded to the acute angle.
            Assert.Equal(45, falling.AngleTo(vertical), 9);
            Assert.Equal(135, falling.AngleTo(horizontal), 9);
            // A slope of negative infinity builds a vertical line through (1,1).
            Assert.True(new Line2D(double.NegativeInfinity, new Point2d(1, 1)).ParallelTo(vertical));
        }

        [Fact]
        public void SegmentsKeepToTheirEnds()
        {
            var a = new Segment2D(new Point2d(0, 0), new Point2d(4, 4));
            var b = new Segment2D(new Point2d(0, 4), new Point2d(4, 0));
            // The two diagonals of the 4 by 4 square cross at (2,2).
            Assert.True(Segment2D.IntersectionBetweenSegments(a, b, out Point2d at));
            Assert.Equal(new Point2d(2, 2), at);
            // The lines carrying a and (5,0)–(9,1) meet at (−5/3, −5/3), outside both segments, so
            // no intersection is reported.
            Assert.False(Segment2D.IntersectionBetweenSegments(a, new Segment2D(new Point2d(5, 0), new Point2d(9, 1)), out at));
            Assert.Equal(3, a.GetY(3));
            // GetY and GetX throw outside the segment's range: x = 6 lies beyond 4, and y = −1
            // lies below 0.
            Assert.Throws<JulietException>(() => a.GetY(6));
            Assert.Throws<JulietException>(() => a.GetX(-1));
            // y = 10 passes above a, whose y stops at 4.
            Assert.False(Segment2D.RayIntersectSegments(new Line2D(Axial.X, 10), a, out at));
        }

        [Fact]
        public void RegionsContainCentreAndMeasure()
        {
            // Five points with the first repeated at the end count as four sides, giving a
            // perimeter of 4 × 4 = 16 and a centroid x of 2.
            var region = new Region2D(Pts(0, 0, 4, 0, 4, 4, 0, 4, 0, 0));
            Assert.Equal(4, region.Sides);
            Assert.Equal(16, region.Perimeter, 9);
            Assert.Equal(2, region.Centroid.X, 6);
            Assert.True(region.ContainsPoint(new Point2d(1, 1)));
            Assert.False(region.ContainsPoint(new Point2d(5, 1)));
            // Segments returns Line2D entries that are Segment2D, and the last one closes back to
            // (0,0).
            List<Line2D> sides = region.Segments;
            Assert.Equal(4, sides.Count);
            Assert.Equal(new Point2d(0, 0), ((Segment2D)sides[3]).EndPoint);
            // For the triangle, Length is the x extent 4 and Width is the y extent 3.
            var triangle = new Region2D(Pts(0, 0, 4, 0, 2, 3));
            Assert.Equal(new[] { 4.0, 3.0 }, new[] { triangle.Length, triangle.Width });
        }

        [Fact]
        public void QuadrilateralsAndBoxes()
        {
            // Two opposite corners expand into four vertices.
            var quad = new Quadrilateral2D(new Point2d(0, 0), new Point2d(4, 2));
            Assert.Equal(4, quad.VertexCollection.Count);
            Assert.True(quad.ContainsPoint(new Point2d(1, 1)));
            Assert.False(quad.ContainsPoint(new Point2d(5, 1)));
            Assert.Equal(90, quad.PtA_Ang, 6);
            // The four listed points span 4 in x and 2 in y, and Width is 2.
            Assert.Equal(2, new Quadrilateral2D(Pts(0, 0, 0, 2, 4, 0, 4, 2), false).Width);

            var box = new BoundingBox2D(new Point2d(0, 0), new Point2d(4, 2));
            Assert.Equal(new Point2d(2, 1), box.MidPoint);
            // ScaleBox(2) doubles the box about its midpoint (2,1): half sizes 2 and 1 become 4
            // and 2, so the minimum is (2 − 4, 1 − 2) = (−2,−1).
            BoundingBox2D bigger = box.ScaleBox(2);
            Assert.Equal(new Point2d(-2, -1), bigger.MinPoint);
            var ents = new List<Polyline> { Pline(0, 0, 3, 1, 2, 5), Pline(-1, 4, 2, 8) };
            // Extremes over all polylines: x runs from −1 (second) to 3 (first), and y from 0
            // (first) to 8 (second).
            BoundingBox2D.GetBoundingPoints(ents, out Point2d min, out Point2d max);
            Assert.Equal(new Point2d(-1, 0), min);
            Assert.Equal(new Point2d(3, 8), max);
        }

        [Fact]
        public void ArcsBuffersAndScaling()
        {
            // Start (1,0), end (−1,0), radius 1 about the origin, split into 4 pieces. The sweep
            // is 180° and five points are made; index 2 is (0,1), the 90° point, so the arc runs
            // counter-clockwise.
            var arc = new Arc2D(new Point2d(1, 0), new Point2d(-1, 0), 1, new Point2d(0, 0), 4);
            Assert.Equal(1, arc.Radius, 9);
            Assert.Equal(180, arc.Delta.AsDegree, 9);
            Assert.Equal(5, arc.VertexCollection.Count);
            Assert.Equal(0, arc.VertexCollection[2].X, 9);
            Assert.Equal(1, arc.VertexCollection[2].Y, 9);
            Assert.False(arc.Clockwise);

            // A straight path offset by 1 gives three points per side, six in all: index 1 is
            // (5,1) above the middle point and index 4 is (5,−1) below it.
            var buffer = new Buffer2D(Pts(0, 0, 5, 0, 10, 0), 1);
            Assert.Equal(6, buffer.VertexCollection.Count);
            Assert.Equal(new[] { 5.0, 1.0, 5.0, -1.0 }, new[] { buffer.VertexCollection[1].X, buffer.VertexCollection[1].Y, buffer.VertexCollection[4].X, buffer.VertexCollection[4].Y }.Select(d => System.Math.Round(d, 9)));
            // At the left turn at (5,0), the offset lines meet: y = 1 with x = 4 on the inside
            // gives (4,1), and y = −1 with x = 6 on the outside gives (6,−1).
            buffer = new Buffer2D(Pts(0, 0, 5, 0, 5, 5), 1);
            Assert.Equal(new[] { 4.0, 1.0, 6.0, -1.0 }, new[] { buffer.VertexCollection[1].X, buffer.VertexCollection[1].Y, buffer.VertexCollection[4].X, buffer.VertexCollection[4].Y }.Select(d => System.Math.Round(d, 9)));

            // A repeated point makes a zero-length segment, and the buffer must still produce no
            // NaN coordinates.
            Assert.DoesNotContain(new Buffer2D(Pts(0, 0, 5, 0, 5, 0, 10, 0), 1).VertexCollection.ToArray(), p => double.IsNaN(p.X));
            // Scaling by 2 about the square's centre (1,1) sends (0,0) to 1 + 2·(0 − 1) = −1 on
            // each axis.
            Geometry2D scaled = Scaler.Geometry2d(new Geometry2D(Pts(0, 0, 2, 0, 2, 2, 0, 2)), 2);
            Assert.Equal(new Point2d(-1, -1), scaled.VertexCollection[0]);
        }

        [Fact]
        public void ToolsExtendSegmentsAndTellDirection()
        {
            // Direction (3,4) has length 5, so moving the start back 5 units along it gives
            // (−3,−4) while the end stays put.
            Segment2D extended = Tools2D.ExtendLineSegment(new Point2d(0, 0), new Point2d(3, 4), 5, ExtendBy.StartPoint);
            Assert.Equal(-3, extended.StartPoint.X, 9);
            Assert.Equal(-4, extended.StartPoint.Y, 9);
            Assert.Equal(new Point2d(3, 4), extended.EndPoint);
            // Extending the end of a downward segment by 5 from (0,0) reaches (0,−5).
            extended = Tools2D.ExtendLineSegment(new Point2d(0, 4), new Point2d(0, 0), 5, ExtendBy.EndPoint);
            Assert.Equal(-5, extended.EndPoint.Y, 9);
            // Treating the open polylines as rings, the shoelace sum for (10,0),(0,10),(0,0) is
            // +100, counter-clockwise; for (0,0),(0,10),(10,0) it is −100, clockwise.
            Assert.Equal(ClockwiseDirection.CCW, Tools2D.CheckClockwiseDirection(Pline(10, 0, 0, 10, 0, 0)));
            Assert.Equal(ClockwiseDirection.CW, Tools2D.CheckClockwiseDirection(Pline(0, 0, 0, 10, 10, 0)));
        }

        [Fact]
        public void PointToolsConvertCompareSortAndFormat()
        {
            Assert.Equal(new Point3d(1, 2, 3), new Point2d(1, 2).Point2Dto3D(3));
            // FormatPoint rounds to the given decimals without padding: 1.234 becomes 1.23 and 2
            // stays 2.
            Assert.Equal("( 1.23, 2 )", new Point2d(1.234, 2).FormatPoint(2));
            // ComparePoints returns whichever point wins the test, and (3,1) has both the bigger X
            // and the smaller Y.
            Assert.Equal(new Point2d(3, 1), PointTools.ComparePoints(new Point2d(3, 1), new Point2d(1, 5), ComparePointType.BiggestX));
            Assert.Equal(new Point2d(3, 1), PointTools.ComparePoints(new Point2d(3, 1), new Point2d(1, 5), ComparePointType.SmallestY));
            // An ascending sort puts (0,1) before (2,0), ordering by X.
            Assert.Equal(new[] { new Point2d(0, 1), new Point2d(2, 0) }, PointTools.SortPoints(OrderType.Ascending, new Point2d(2, 0), new Point2d(0, 1)).ToArray());
            // GetDistance sums the path: 5 from (0,0) to (3,4) plus 2 to (3,6) makes 7.
            Assert.Equal(7, PointTools.GetDistance(new Point2d(0, 0), new Point2d(3, 4), new Point2d(3, 6)));
            Assert.Equal(new Point3d(1, 1, 0), PointTools.GetMidPoint(new Point3d(0, 0, 0), new Point3d(2, 2, 0)));
            // (10.01,10) is 0.01 from (10,10), within the 0.05 tolerance.
            Assert.True(PointTools.ContainsPoint(Pts(0, 0, 10, 10), new Point2d(10.01, 10), 0.05));
            Assert.Equal(3, PointTools.ExtractPolylineVertices(Pline(0, 0, 1, 0, 1, 1)).Count);
        }

        [Fact]
        public void VectorsAnglesAndDeltas()
        {
            var v = new Vector(new Point2d(0, 0), new Point2d(3, 4));
            // From (0,0) to (3,4) the magnitude is 5, and multiplying by 2 gives 10.
            Assert.Equal(5, v.Magnitude);
            Assert.Equal(VectorType.XY, v.Type);
            Assert.Equal(0, Vector.DotProduct(new Vector(1, 0), new Vector(0, 1)));
            Assert.Equal(10, (v * 2).Magnitude, 9);
            // With Possitive, the direction turns 90° counter-clockwise and is scaled to 2: (0,1)
            // gives X −2 and (0,−1) gives X 2.
            Vector orthogonal = Vector.GetOrthogonalVector(new Vector(0, 1), new Point2d(0, 0), VectorFlow.Possitive, 2);
            Assert.Equal(-2, orthogonal.X, 9);
            orthogonal = Vector.GetOrthogonalVector(new Vector(0, -1), new Point2d(0, 0), VectorFlow.Possitive, 2);
            Assert.Equal(2, orthogonal.X, 9);
            // With Negative, the turn is clockwise and the result sits at the given point: (1,0)
            // turns to (0,−1), and twice that from (10,10) ends at (10,8).
            orthogonal = Vector.GetOrthogonalVector(new Vector(1, 0), new Point2d(10, 10), VectorFlow.Negative, 2);
            Assert.Equal(new[] { 10.0, 8.0 }, new[] { orthogonal.X, orthogonal.Y }.Select(d => System.Math.Round(d, 9)));

            var right = new Angle(90, AngleType.Degree);
            // 90° is π/2, and halving it gives 45°; 1 radian is about 57.3°, less than 90°.
            Assert.Equal(System.Math.PI / 2, right.AsRadians, 12);
            Assert.Equal(45, (right / 2).AsDegree, 9);
            Assert.True(right > new Angle(1, AngleType.Radians));

            // Three points give two deltas; the second runs from (1,2) to (4,2), so dx is 3.
            List<Delta> deltas = Delta.GetDeltas(Pts(0, 0, 1, 2, 4, 2));
            Assert.Equal(2, deltas.Count);
            Assert.Equal(3, deltas[1].dx);
        }

        [Fact]
        public void PulseWavesBuildChangeAndComeFromPolylines()
        {
            // Each pulse is one unit wide and, when true, one unit high, with a vertical step
            // wherever the level changes: false, true, true, false rises at x = 1 and falls at x =
            // 3.
            var wave = new PulseWave2D(1, new Point2d(0, 0), false, true, true, false);
            Assert.Equal(Pts(0, 0, 1, 0, 1, 1, 2, 1, 3, 1, 3, 0, 4, 0).ToArray(), wave.VertexCollection.ToArray());
            // x = 1.5 falls inside the second unit, so the index is 1.
            Assert.Equal(1, wave.GetPulseIndex(new Point3d(1.5, 1, 0)));
            // The swap turns false,true,true,false into true,true,true,false. Appending true,
            // inserting false at the front and removing index 1 then leave
            // false,true,true,false,true.
            wave.SwapPulse(0);
            Assert.True(wave.GetPulse(0));
            wave.AddPulse(true);
            wave.InsertPulseInto(0, false);
            wave.RemovePulse(1);
            Assert.Equal(new[] { false, true, true, false, true }, wave.Pulses);
            Assert.Equal(new Point2d(0, 0), wave.VertexCollection[0]);
            // Dropping the leading false makes the wave start high, at (0,1).
            wave.RemovePulse(0);
            Assert.Equal(new Point2d(0, 1), wave.VertexCollection[0]);
            // ScaleWave sets the pulse size, which reads back as WaveSize 2.
            wave.ScaleWave(2);
            Assert.Equal(2, wave.WaveSize);

            // Reading the same outline as the constructed wave recovers its four pulses.
            PulseWave2D read = PulseWave2D.ExtractPulseWave(Pline(0, 0, 1, 0, 1, 1, 2, 1, 3, 1, 3, 0, 4, 0));
            Assert.Equal(new[] { false, true, true, false }, read.Pulses);
            // A diagonal polyline has no horizontal and vertical steps to read, so it is refused.
            var refused = Assert.Throws<JulietException>(() => PulseWave2D.ExtractPulseWave(Pline(0, 0, 1, 1, 2, 0)));
            Assert.Equal("Polyline does not have valid data for PulseWave", refused.Message);
        }
    }
}
