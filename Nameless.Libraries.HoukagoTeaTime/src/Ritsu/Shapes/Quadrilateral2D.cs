using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;

/// <summary>
/// Defines a closed rectangular quadrilateral with four (4) sides.
/// </summary>
public class Quadrilateral2D : Geometry2D {

    #region Private Fields

    private const string _Namespace = "Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes";

    private const string _ClassName = "Quadrilateral2D";

    private const string _Version = "1.0.0";

    private Point2d ptA, ptB, ptC, ptD, midAC, midBD, midAB, midCD;

    private Double ac, ab, ad, bc, bd, cd;

    #endregion Private Fields

    #region Public Properties

    /// <summary>
    /// A <see cref="Point2d"/> per A parameter.
    /// </summary>
    public Point2d PtA => ptA;

    /// <summary>
    /// A <see cref="Point2d"/> per B parameter.
    /// </summary>
    public Point2d PtB => ptB;

    /// <summary>
    /// A <see cref="Point2d"/> per C parameter.
    /// </summary>
    public Point2d PtC => ptC;

    /// <summary>
    /// A <see cref="Point2d"/> per D parameter.
    /// </summary>
    public Point2d PtD => ptD;

    /// <summary>
    /// A <see cref="Point2d"/> that define the middle point between A and C parameters.
    /// </summary>
    public Point2d MiddlePtAC => midAC;

    /// <summary>
    /// A <see cref="Point2d"/> that define the middle point between A and B parameters.
    /// </summary>
    public Point2d MiddlePtAB => midAB;

    /// <summary>
    /// A <see cref="Point2d"/> that define the middle point between B and D parameters.
    /// </summary>
    public Point2d MiddlePtBD => midBD;

    /// <summary>
    /// A <see cref="Point2d"/> that define the middle point between C and D parameters.
    /// </summary>
    public Point2d MiddlePtCD => midCD;

    /// <summary>
    /// Angle per A point.
    /// </summary>
    public Double PtA_Ang { get => Vector.AngleBetweenVectors(new Vector(ptA, ptB), new Vector(ptA, ptC)); }

    /// <summary>
    /// Angle per B point.
    /// </summary>
    public Double PtB_Ang { get => Vector.AngleBetweenVectors(new Vector(ptB, ptA), new Vector(ptB, ptD)); }

    /// <summary>
    /// Angle per C point.
    /// </summary>
    public Double PtC_Ang { get => Vector.AngleBetweenVectors(new Vector(ptC, ptA), new Vector(ptC, ptD)); }

    /// <summary>
    /// Angle per D point.
    /// </summary>
    public Double PtD_Ang { get => Vector.AngleBetweenVectors(new Vector(ptD, ptC), new Vector(ptD, ptB)); }

    /// <summary>
    /// Real distance between <see cref="ptA"/> and <see cref="ptB"/>.
    /// </summary>
    public Double DistanceAB => ab;

    /// <summary>
    /// Real distance between <see cref="ptA"/> and <see cref="ptC"/>.
    /// </summary>
    public Double DistanceAC => ac;

    /// <summary>
    /// Real distance between <see cref="ptA"/> and <see cref="ptD"/>.
    /// </summary>
    public Double DistanceAD => ad;

    /// <summary>
    /// Real distance between <see cref="ptB"/> and <see cref="ptC"/>.
    /// </summary>
    public Double DistanceBC => bc;

    /// <summary>
    /// Real distance between <see cref="ptB"/> and <see cref="ptD"/>.
    /// </summary>
    public Double DistanceBD => bd;

    /// <summary>
    /// Real distance between <see cref="ptC"/> and <see cref="ptD"/>.
    /// </summary>
    public Double DistanceCD => cd;

    #endregion Public Properties

    #region Public Constructors

    /// <summary>
    /// Creates an instance of the curve geometry using a <see cref="Point2dCollection"/> where is 
    /// stored the four (4) vertex of a quadrilateral.
    /// </summary>
    /// <param name="ptColl">A <see cref="Point2dCollection"/> instance.</param>
    public Quadrilateral2D(Point2dCollection ptColl, Boolean arrangeVertex = true) : base(new Point2dCollection(4)) {
        //// Update Next Version.
        ClassDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);

        //// Arrange Vertex.
        if (arrangeVertex) {
            // Assigns the four corners from the sorted input; when arrangeVertex is false they
            // are taken in the order given.
            this.ArrangeVertex(ptColl, out ptA, out ptB, out ptC, out ptD);
        }
        else {
            ptA = ptColl[0]; ptB = ptColl[1]; ptC = ptColl[2]; ptD = ptColl[3];
        }

        //// Calculating extra points.
        midAC = PointTools.GetMidPoint(ptA, ptC);
        // Vertex order is A, B, D, C around the outline, so AC and BD are opposite sides and these
        // two midpoints face each other across the shape.
        midBD = PointTools.GetMidPoint(ptB, ptD);
        midAB = PointTools.GetMidPoint(ptA, ptB);
        midCD = PointTools.GetMidPoint(ptC, ptD);

        //// Setting inner diagonals lenght.
        var diag1 = midAC.GetDistanceTo(midBD);
        // Joins the midpoints of the other pair of opposite sides, AB and CD; for an axis-aligned
        // rectangle these two lengths equal the side lengths.
        var diag2 = midAB.GetDistanceTo(midCD);

        //// Setting distances between points.
        ab = ptA.GetDistanceTo(ptB);
        ac = ptA.GetDistanceTo(ptC);
        // AD and BC are the diagonals in the A, B, D, C order; they are stored but left out of the
        // length buffer.
        ad = ptA.GetDistanceTo(ptD);
        bc = ptB.GetDistanceTo(ptC);
        bd = ptB.GetDistanceTo(ptD);
        cd = ptC.GetDistanceTo(ptD);

        //// Creating buffer.
        List<Double> buffer = new List<Double>();

        //// Setting curve width.
        if (diag1 > diag2) {
            // Width is the smaller of the two midpoint spans, e.g. spans of 4 and 10 give a width
            // of 4.
            Width = diag2;
        }
        else {
            Width = diag1;
        }

        //// Setting curve length.
        buffer.Add(diag1);
        buffer.Add(diag2);
        buffer.Add(ab);
        buffer.Add(ac);
        buffer.Add(cd);
        buffer.Add(bd);
        buffer.Sort();
        // Length is the largest of the two spans and the four sides; after the ascending sort it
        // sits at the last index.
        Length = buffer[buffer.Count - 1];

        //// Adding vertexes to vertex collection.
        VertexCollection.Add(ptA);
        VertexCollection.Add(ptB);
        // D is added before C so the vertex list walks the outline instead of crossing it.
        VertexCollection.Add(ptD);
        VertexCollection.Add(ptC);

        //// Setting perimeter.        
        var pts = new Point2d[] { ptA, ptB, ptD, ptC, ptA };
        // Closing the path back to A adds the fourth side; e.g. a 10 by 4 rectangle gives
        // 10+4+10+4 = 28.
        base.Perimeter = PointTools.GetDistance(pts);
    }

    /// <summary>
    /// Creates a new instance of <see cref="Quadrilateral2D"/> using a geometric window specificated by minimal and maximal
    /// points.
    /// </summary>
    /// <param name="ptMin">The minimal corner of the window.</param>
    /// <param name="ptMax">The maximal corner of the window.</param>
    public Quadrilateral2D(Point2d ptMin, Point2d ptMax) : base(new Point2dCollection(4)) {
        //// Update Next Version.
        ClassDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);

        //// Arrange Vertex.
        ptA = new Point2d(ptMin.X, ptMax.Y);
        // A is the top-left corner, B top-right, C bottom-left and D bottom-right, so A-B and C-D
        // are horizontal and A-C and B-D are vertical.
        ptB = ptMax;
        ptC = ptMin;
        ptD = new Point2d(ptMax.X, ptMin.Y);

        //// Calculating extra points.
        midAC = PointTools.GetMidPoint(ptA, ptC);
        midBD = PointTools.GetMidPoint(ptB, ptD);
        midAB = PointTools.GetMidPoint(ptA, ptB);
        midCD = PointTools.GetMidPoint(ptC, ptD);

        //// Setting inner diagonals lenght.
        var diag1 = midAC.GetDistanceTo(midBD);
        var diag2 = midAB.GetDistanceTo(midCD);

        //// Setting distances between points.
        ab = ptA.GetDistanceTo(ptB);
        ac = ptA.GetDistanceTo(ptC);
        ad = ptA.GetDistanceTo(ptD);
        bc = ptB.GetDistanceTo(ptC);
        bd = ptB.GetDistanceTo(ptD);
        cd = ptC.GetDistanceTo(ptD);

        //// Creating buffer.
        List<Double> buffer = new List<Double>();

        //// Setting curve width.
        if (diag1 > diag2) {
            Width = diag2;
        }
        else {
            Width = diag1;
        }

        //// Setting curve length.
        buffer.Add(diag1);
        buffer.Add(diag2);
        buffer.Add(ab);
        buffer.Add(ac);
        buffer.Add(cd);
        buffer.Add(bd);
        buffer.Sort();
        Length = buffer[buffer.Count - 1];

        //// Adding vertexes to vertex collection.
        VertexCollection.Add(ptA);
        VertexCollection.Add(ptB);
        VertexCollection.Add(ptD);
        VertexCollection.Add(ptC);

        //// Setting perimeter.        
        var pts = new Point2d[] { ptA, ptB, ptD, ptC, ptA };
        base.Perimeter = PointTools.GetDistance(pts);
    }

    #endregion Public Constructors

    #region Public Methods

    /// <summary>
    /// Determines a <see cref="Point2d"/> is contained in the current <see cref="Quadrilateral2D"/>
    /// instance or not.
    /// </summary>
    /// <param name="pt">A <see cref="Point2d"/> instance.</param>
    /// <returns>True if is contained, false if not.</returns>
    public Boolean ContainsPoint(Point2d pt) {
        var direct = true;

        // Edge vectors follow the closed loop A to C to D to B back to A, each paired with the
        // vector from the point to the edge's start corner below.
        var beams = new Vector[] { new Vector(this.ptB, this.ptA),
                                   new Vector(this.ptD, this.ptB),
                                   new Vector(this.ptC, this.ptD),
                                   new Vector(this.ptA, this.ptC)};

        var points = new Vector[] { new Vector(pt, this.ptA),
                                    new Vector(pt, this.ptB),
                                    new Vector(pt, this.ptD),
                                    new Vector(pt, this.ptC)};

        // Find sign of dot product.
        for (var i = 0; i < 4; i++) {
            // A negative dot product for any edge makes the result false; zero counts as inside,
            // so points on a boundary line return true.
            var dotProduct = Vector.DotProduct(beams[i], points[i]);
            if (dotProduct < 0) {
                direct = false;
                break;
            }
        }

        // Sucess.
        return direct;
    }

    #endregion Public Methods

    #region Private Method

    private void ArrangeVertex(Point2dCollection ptColl, out Point2d ptA, out Point2d ptB, out Point2d ptC, out Point2d ptD) {
        // The first two sorted points become A and B and the last two become C and D, so the input
        // needs at least four points.
        var sortedPtColl = PointTools.SortPoints(Structures.OrderType.Ascending, ptColl.ToArray());

        ptA = sortedPtColl[0];
        ptB = sortedPtColl[1];
        ptC = sortedPtColl[sortedPtColl.Count - 2];
        ptD = sortedPtColl[sortedPtColl.Count - 1];

        // Swaps C and D when the last-but-one point is nearer to B both in distance and in height,
        // so that B and D end up on the same side. The distance test reads the PtD property, which
        // still holds the field value, not the local ptD.
        if (ptB.GetDistanceTo(ptC) < ptB.GetDistanceTo(this.PtD) &&
            Math.Abs(ptB.Y - ptC.Y) < Math.Abs(ptB.Y - ptD.Y)) {
            ptC = sortedPtColl[sortedPtColl.Count - 1];
            ptD = sortedPtColl[sortedPtColl.Count - 2];
        }
    }

    #endregion PrivateMethod
}
