using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;

/// <summary>
/// Define a flat 2D polygon that contain vertex, perimeter and area.
/// </summary>
public class Region2D : Polygon2D {
    #region Private Fields

    private const string _Namespace = "Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes";

    private const string _ClassName = "Region2D";

    private const string _Version = "1.0.0";

    /// <summary>
    /// Min and Max are the first and last vertices after the ascending sort, not a bounding box.
    /// </summary>
    private Point2d min, max;
    #endregion Private Fields

    #region Public Properties
    /// <summary>
    /// A <see cref="Point2d"/> instance. Represents the geometric centroid (CentroID) of
    /// a 2D polygon, which represents the geometric center of the polygon.
    /// </summary>
    public Point2d Centroid => GetCentroid();

    /// <summary>
    /// A <see cref="Point2d"/> instance. Represents the first vertex of the polygon
    /// after sorting the vertices in ascending order.
    /// </summary>
    public Point2d Min => this.min;

    /// <summary>
    /// A <see cref="Point2d"/> instance. Represents the last vertex of the polygon
    /// after sorting the vertices in ascending order.
    /// </summary>
    public Point2d Max => this.max;

    /// <summary>
    /// Gets the sides of current <see cref="Region2D"/>.
    /// </summary>
    public Int32 Sides => VertexCollection.Count;

    public List<Line2D> Segments => LoadSegments();

    #endregion Public Properties

    #region Public Constructors

    /// <summary>
    /// Creates a new instance of <see cref="Region2D"/> using a set of points (<see cref="Point2dCollection"/>).
    /// </summary>
    /// <param name="vertices">A set of <see cref="Point2d"/>.</param>
    public Region2D(Point2dCollection vertices) : base(new Point2dCollection(vertices.Count)) {
        //// Filling buffer.
        for (var i = 0; i < vertices.Count; i++) {
            // Drops repeated points, so a closing vertex equal to the first is never stored twice.
            if (!VertexCollection.Contains(vertices[i])) {
                VertexCollection.Add(vertices[i]);
            }
        }

        //// Sorting point2d collection.
        var sortedColl = PointTools.SortPoints(OrderType.Ascending, VertexCollection.ToArray());

        //// Determining min and max point.
        this.min = sortedColl[0];
        this.max = sortedColl[sortedColl.Count - 1];

        //// Calculating properties.
        base.Perimeter = GetPerimeter();
        // Length and Width are the X and Y spans of all the vertices.
        base.Length = VertexCollection.Max(p => p.X) - VertexCollection.Min(p => p.X);
        base.Width = VertexCollection.Max(p => p.Y) - VertexCollection.Min(p => p.Y);

        //// Indicating definitions.
        ClassDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
    }

    #endregion Public Constructors

    #region Public Methods
    /// <summary>
    /// Determines if an individual <see cref="Point2d"/> is or not
    /// contained by the current <see cref="Region2D"/> object instance.
    /// </summary>
    /// <param name="pt">A <see cref="Point2d"/> instance.</param>
    /// <returns>True if is contained, false if not.</returns>
    public Boolean ContainsPoint(Point2d pt) {
        Boolean success;

        try {
            #region Creating segments.

            var segments2D = new List<Segment2D>();

            // Filling segment buffer.
            for (var i = 1; i < VertexCollection.Count; i++) {
                segments2D.Add(new Segment2D(VertexCollection[i - 1], VertexCollection[i]));
            }

            // Checking if doesn't exist a closed polygon and then closing polygon.
            if (VertexCollection[0] != VertexCollection[VertexCollection.Count - 1]) {
                segments2D.Add(new Segment2D(VertexCollection[VertexCollection.Count - 1], VertexCollection[0]));
            }

            #endregion Creating segments.

            #region Extended Segment.

            // Casts a segment from the point through the centroid and beyond it by the Min to Max
            // distance plus the distance to the centroid; this aims it past the outline.
            var extSegment2D = Tools2D.ExtendLineSegment(pt, this.Centroid, Min.GetDistanceTo(this.Max) + pt.GetDistanceTo(this.Centroid), ExtendBy.EndPoint);

            #endregion Extended Segment.

            var cross = 0;

            foreach (var segment2D in segments2D) {
                // Even-odd rule: an odd number of edge crossings means the point is inside, e.g. 1
                // crossing gives true and 2 give false.
                if (Segment2D.IntersectionBetweenSegments(extSegment2D, segment2D, out var inPt)) {
                    cross++;
                }
            }

            // Result.
            success = this.IsOdd(cross);
        }
        catch (JulietException jEx) {
            throw new JulietException(Messages.Errors.ImposibleToRunCMD, jEx);
        }
        catch (Exception ex) {
            throw new JulietException(Messages.Errors.ImposibleToRunCMD, ex);
        }

        //// Success.
        return success;
    }
    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Determines a number passed as parameter is a Odd (true) or Even (false) integer value.
    /// </summary>
    /// <param name="count">The number that will be evaluated.</param>
    /// <returns>True if the number is odd, false if the number is even.</returns>
    private Boolean IsOdd(Int32 count) {
        return count % 2 == 0 ? false : true;
    }

    private Double GetPerimeter() {
        Double perimeter = 0;

        for (var i = 1; i < VertexCollection.Count; i++) {
            perimeter += VertexCollection[i - 1].GetDistanceTo(VertexCollection[i]);
        }

        if (VertexCollection[0] != VertexCollection[VertexCollection.Count - 1]) {
            perimeter += VertexCollection[0].GetDistanceTo(VertexCollection[VertexCollection.Count - 1]);
        }

        return perimeter;
    }

    private Point2d GetCentroid() {
        using (var solids = new Solid3d())
        try {
            ConvertGeometry.ToRegion(out var region, VertexCollection);
            // Extrudes the region by a very small height so the solid's mass properties can give a
            // centroid; its XY position is taken as the 2D centroid.
            solids.Extrude(region, 0.00001, 0);
            region.Dispose();

            return PointTools.Point3Dto2D(solids.MassProperties.Centroid);
        }
        catch (Exception) {
            // Any failure yields a point at the origin, which ContainsPoint would then use as its
            // centroid.
            return new Point2d();
        }
    }

    private List<Line2D> LoadSegments() {
        var buffer = new List<Line2D>();
        // One side from each vertex to the next, the last one closing back to the first.
        for (var i = 0; i < VertexCollection.Count; i++) {
            buffer.Add(new Segment2D(VertexCollection[i], VertexCollection[(i + 1) % VertexCollection.Count]));
        }
        return buffer;
    }

    #endregion Private Methods
}
