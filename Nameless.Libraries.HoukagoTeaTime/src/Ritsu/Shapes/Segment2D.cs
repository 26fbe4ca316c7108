/*
 * Models a bounded line piece between two stored end points on top of the Line2D line math, adding
 * range checks so that coordinate queries and intersections count only within the segment's box.
 * IsParameterInSegment is the shared bounds test. GetX and GetY use it to throw for out-of-range
 * values. Both static intersection methods use it after solving the two line equations by slope
 * case. IntersectionBetweenSegments bounds both inputs, while RayIntersectSegments bounds only the
 * second and treats the first as an unbounded line.
 */
namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes {
    using System;

    using Autodesk.AutoCAD.Geometry;

    using Nameless.Libraries.HoukagoTeaTime.Exceptions;
    using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
    using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
    using Nameless.Libraries.Yggdrasil.Lilith;

    /// <summary>
    /// Shape that define a <see cref="Geometry2D"/> with only to vertex.
    /// </summary>
    public class Segment2D : Line2D {
        #region Private Fields

        private const String NAMESPACE = "Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes";

        private const String CLASSNAME = "Segment2D";

        private const String VERSION = "1.0.0";

        /// <summary>
        /// Kept alongside the values given to the base constructor; the range checks and
        /// GetGeometry read these copies.
        /// </summary>
        private Point2d startPt, endPt;

        #endregion Private Fields

        #region Public Properties

        public Point2d StartPoint {
            get { return startPt; }
        }

        public Point2d EndPoint {
            get { return endPt; }
        }

        public Geometry2D Geometry {
            get { return GetGeometry(); }
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Creates an instance of <see cref="Segment2D"/> using two <see cref="Point2d"/> as parameters.
        /// </summary>
        /// <param name="pt0">Target <see cref="Point2d"/> to indicate the <see cref="Segment2D"/> starting vertex</param>
        /// <param name="pt1">Target <see cref="Point2d"/> to indicate the <see cref="Segment2D"/> ending vertex</param>
        public Segment2D(Point2d pt0, Point2d pt1) : base(pt0, pt1) {
            ClassDefinition = new NamelessDefinition(NAMESPACE, CLASSNAME, VERSION);

            ClassDefinition.SetMethodName("Segment2D::Constructor");

            startPt = pt0;
            endPt = pt1;
        }

        #endregion Public Constructors

        #region Public Methods
        public override Double GetX(Double yValue) {
            var hzLine = new Line2D(Axial.X, 34);
            var vtLine = new Line2D(Axial.Y, 34);

            AreParallel(hzLine, vtLine);

            // Accepts yValue only within the segment's inclusive Y range; outside it this throws
            // rather than returning a point on the extended line, so a caller solving a crossing
            // must catch or pre-check.
            return IsParameterInSegment(yValue, Axial.Y) ? base.GetX(yValue) : throw new JulietException(Messages.Errors.ValueIsOutOfSegment);
        }

        public override Double GetY(Double xValue) {
            return IsParameterInSegment(xValue, Axial.X) ? base.GetY(xValue) : throw new JulietException(Messages.Errors.ValueIsOutOfSegment);
        }

        public override Double AngleTo(Line2D l) {
            return base.AngleTo(l);
        }

        public override Boolean ParallelTo(Line2D l) {
            return base.ParallelTo(l);
        }

        public override Boolean PerpendicularTo(Line2D l) {
            return base.PerpendicularTo(l);
        }

        /// <summary>
        /// Any exception here is rethrown as a JulietException carrying NotASegment, including the
        /// failed cast when l is a plain Line2D rather than a Segment2D.
        /// </summary>
        public override Boolean IntersectedTo(Line2D l, out Point2d inPt) {
            try {
                var segment = (Segment2D)l;
                return IntersectionBetweenSegments(this, segment, out inPt);
            }
            catch (Exception) {
                throw new JulietException(Messages.Errors.NotASegment);
            }
        }

        /// <summary>
        /// Inclusive bounding-box test on one axis: minTwo/maxOne hold the X range and
        /// minOne/maxTwo the Y range, whatever the point order. For start (4,1) and end (2,5), X
        /// spans 2..4 and Y spans 1..5, so 3 on Axial.X is true and 6 on Axial.Y is false; any
        /// other axis value gives false.
        /// </summary>
        public Boolean IsParameterInSegment(Double value, Axial axi) {
            Double minOne, minTwo, maxOne, maxTwo;

            if (startPt.Y <= endPt.Y) {
                minOne = startPt.Y;
                maxTwo = endPt.Y;
            }
            else {
                minOne = endPt.Y;
                maxTwo = startPt.Y;
            }

            if (startPt.X <= endPt.X) {
                minTwo = startPt.X;
                maxOne = endPt.X;
            }
            else {
                minTwo = endPt.X;
                maxOne = startPt.X;
            }

            return (axi == Axial.X && value <= maxOne && value >= minTwo) || (axi == Axial.Y && value <= maxTwo && value >= minOne);
        }

        /// <summary>
        /// Builds a new two-vertex Geometry2D on every read of Geometry, so edits to the returned
        /// object do not reach startPt or endPt.
        /// </summary>
        private Geometry2D GetGeometry() {
            var buffer = new Geometry2D(new Point2dCollection(2)) {
                VertexCollection =
                        {
                            startPt,
                            endPt
                        }
            };

            return buffer;
        }
        #endregion Public Methods

        #region Public Static Methods

        /// <summary>
        /// Solves the two line equations by slope case, then accepts the point only if its X and Y
        /// lie inside both segments' ranges. Example: (0,0)-(4,4) has slope 1 and b 0, (0,4)-(4,0)
        /// has slope -1 and b 4; factor is 2, x = 4/2 = 2 and y = 2, inside both, so the result is
        /// true with inPt (2,2).
        /// </summary>
        public static Boolean IntersectionBetweenSegments(Segment2D seg1, Segment2D seg2, out Point2d inPt) {
            inPt = new Point2d();
            var intersection = false;

            if (!AreParallel(seg1, seg2)) {
                try {
                    Double x = 0, y = 0;

                    // Both oblique: setting m1·x + b1 equal to m2·x + b2 gives x = (b2 − b1)/(m1 −
                    // m2).
                    if (seg1.Slope != 0 && seg1.Slope != Double.PositiveInfinity && seg2.Slope != 0 && seg2.Slope != Double.PositiveInfinity) {
                        var factor = seg1.Slope - seg2.Slope;

                        if (factor != 0) {
                            x = (seg2.b - seg1.b) / factor;
                            y = seg1.GetY(x);
                        }
                    }
                    else if (seg1.Slope == 0 && seg2.Slope != 0 && seg2.Slope != Double.PositiveInfinity) {
                        // A horizontal segment fixes y at its cte and a vertical one (slope
                        // PositiveInfinity) fixes x at its cte; the other coordinate comes from
                        // the other segment, whose GetX/GetY throws if the value falls outside it.
                        y = seg1.cte;
                        x = seg2.GetX(y);
                    }
                    else if (seg2.Slope == 0 && seg1.Slope != 0 && seg1.Slope != Double.PositiveInfinity) {
                        y = seg2.cte;
                        x = seg1.GetX(y);
                    }
                    else if (seg1.Slope == Double.PositiveInfinity && seg2.Slope != 0 && seg2.Slope != Double.PositiveInfinity) {
                        x = seg1.cte;
                        y = seg2.GetY(x);
                    }
                    else if (seg2.Slope == Double.PositiveInfinity && seg1.Slope != 0 && seg1.Slope != Double.PositiveInfinity) {
                        x = seg2.cte;
                        y = seg1.GetY(x);
                    }
                    else if (seg1.Slope == 0 && seg2.Slope == Double.PositiveInfinity) {
                        x = seg2.cte;
                        y = seg1.cte;
                    }
                    else if (seg1.Slope == Double.PositiveInfinity && seg2.Slope == 0) {
                        x = seg1.cte;
                        y = seg2.cte;
                    }

                    inPt = new Point2d(x, y);

                    intersection = seg1.IsParameterInSegment(x, Axial.X)
                                 && seg2.IsParameterInSegment(x, Axial.X)
                                 && seg1.IsParameterInSegment(y, Axial.Y)
                                 && seg2.IsParameterInSegment(y, Axial.Y);
                }
                catch (Exception) {
                    // An out-of-range GetX/GetY from the cases above ends here and counts as no
                    // intersection instead of propagating; inPt then keeps its default.
                    intersection = false;
                }
            }

            return intersection;
        }

        /// <summary>
        /// Same slope cases as IntersectionBetweenSegments, but the ray acts as an unbounded line:
        /// only seg2's ranges are tested, and seg2's equation is evaluated directly so it raises no
        /// range exception. With no catch here, an exception from ray.GetX or ray.GetY reaches the
        /// caller.
        /// </summary>
        public static Boolean RayIntersectSegments(Line2D ray, Segment2D seg2, out Point2d inPt) {
            inPt = new Point2d();
            Boolean intersection = false;

            if (!AreParallel(ray, seg2)) {
                Double x = 0, y = 0;

                if (ray.Slope != 0 && ray.Slope != Double.PositiveInfinity && seg2.Slope != 0 && seg2.Slope != Double.PositiveInfinity) {
                    var factor = ray.Slope - seg2.Slope;

                    if (factor != 0) {
                        x = (seg2.b - ray.b) / factor;
                        y = ray.GetY(x);
                    }
                }
                else if (ray.Slope == 0 && seg2.Slope != 0 && seg2.Slope != Double.PositiveInfinity) {
                    y = ray.cte;
                    // Solved on seg2's line, since its GetX throws outside the segment; the range
                    // test below decides.
                    x = (y - seg2.b) / seg2.Slope;
                }
                else if (seg2.Slope == 0 && ray.Slope != 0 && ray.Slope != Double.PositiveInfinity) {
                    y = seg2.cte;
                    x = ray.GetX(y);
                }
                else if (ray.Slope == Double.PositiveInfinity && seg2.Slope != 0 && seg2.Slope != Double.PositiveInfinity) {
                    x = ray.cte;
                    y = (seg2.Slope * x) + seg2.b;
                }
                else if (seg2.Slope == Double.PositiveInfinity && ray.Slope != 0 && ray.Slope != Double.PositiveInfinity) {
                    x = seg2.cte;
                    y = ray.GetY(x);
                }
                else if (ray.Slope == 0 && seg2.Slope == Double.PositiveInfinity) {
                    x = seg2.cte;
                    y = ray.cte;
                }
                else if (ray.Slope == Double.PositiveInfinity && seg2.Slope == 0) {
                    x = ray.cte;
                    y = seg2.cte;
                }

                intersection = seg2.IsParameterInSegment(y, Axial.Y)
                             && seg2.IsParameterInSegment(x, Axial.X);

                // Assigned after the test, so inPt holds the computed point even when the result
                // is false.
                inPt = new Point2d(x, y);
            }

            return intersection;
        }

        #endregion Public Static Methods
    }
}
