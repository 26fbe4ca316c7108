namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes {
    using System;
    using System.Text;

    using Acad = Autodesk.AutoCAD.DatabaseServices;

    using Nameless.Libraries.HoukagoTeaTime.Exceptions;
    using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
    using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
    using Nameless.Libraries.Morrigan.Structures;
    using Nameless.Libraries.Yggdrasil.Lilith;
    using messages = HoukagoTeaTime.Messages.Errors;

    /// <summary>
    /// Defines the <see cref="Line2D" />
    /// </summary>
    public class Line2D : IFormattable {
        #region Constants
        /// <summary>
        /// The namespace name
        /// </summary>
        private const string _Namespace = "Nameless.Libraries.HoukagoTeaTime.Ritsu";

        /// <summary>
        /// The classname value
        /// </summary>
        private const string _ClassName = "Line2D";

        /// <summary>
        /// The class version value
        /// </summary>
        private const string _Version = "1.0.0";
        #endregion
        #region Fields
        #region Public Class Fields

        /// <summary>
        /// Gets or sets the ClassDefinition
        /// </summary>
        public NamelessDefinition ClassDefinition;
        #endregion

        #region Private Class Fields

        private Double slope;

        private Double angle;

        private Double b0;

        private Orientation direction;

        private Double dx;

        private Double dy;

        /// <summary>
        /// Gets or sets the cte
        /// </summary>
        public Double cte;

        #endregion
        #endregion
        #region Properties
        #region Public Class Properties
        /// <summary>
        /// Gets the Slope
        /// </summary>
        public Double Slope { get { return slope; } }

        /// <summary>
        /// Gets the Angle
        /// </summary>
        public Double Angle { get { return angle; } }

        /// <summary>
        /// Gets the b
        /// </summary>
        public Double b { get { return b0; } }

        /// <summary>
        /// Gets the Direction
        /// </summary>
        public Orientation Direction { get { return direction; } }
        #endregion
        #endregion
        #region Constructors
        #region Public Class Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Line2D"/> class.
        /// </summary>
        /// <param name="pt0">The pt0<see cref="Autodesk.AutoCAD.Geometry.Point2d"/></param>
        /// <param name="pt1">The pt1<see cref="Autodesk.AutoCAD.Geometry.Point2d"/></param>
        public Line2D(Autodesk.AutoCAD.Geometry.Point2d pt0, Autodesk.AutoCAD.Geometry.Point2d pt1) {
            ClassDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
            // Run and rise from pt0 to pt1. Their signs pick between the opposite angles below: 0
            // or 180 for horizontal lines, 90 or 270 for vertical ones.
            dx = pt1.X - pt0.X;
            dy = pt1.Y - pt0.Y;
            // A run that rounds to zero at four decimals (below about 0.00005) counts as vertical.
            // Vertical is tested first, so two equal points also give a vertical line.
            if (Math.Round(dx, 4) == 0D) {
                direction = Orientation.Vertical;
            }
            else if (Math.Round(dy, 4) == 0D) {
                direction = Orientation.Horizontal;
            }
            else {
                direction = Orientation.Inclined;
            }

            if (direction == Orientation.Inclined) {
                // With pt0 (0,1) and pt1 (2,5) the slope is 4/2 = 2 and the angle is about 63.435
                // degrees.
                slope = dy / dx;
                // Atan keeps the angle inside (-90, 90). A line drawn right to left gets the same
                // angle as the one drawn left to right.
                angle = Math.Atan(slope) * 180 / Math.PI;
                // This is the two-point form of the intercept, b = (x1·y0 − x0·y1)/(x1 − x0). For
                // (0,1) and (2,5) it is (2 − 0)/2 = 1, which gives Y = 2x + 1.
                b0 = ((pt1.X * pt0.Y) - (pt0.X * pt1.Y)) / (pt1.X - pt0.X);
            }
            else if (direction == Orientation.Vertical) {
                // Vertical lines built from two points store positive infinity whichever way they
                // run. Only the angle records the direction.
                slope = Double.PositiveInfinity;
                if (dy >= 0) {
                    slope = Double.PositiveInfinity;
                    angle = 90D;
                }
                else if (dy < 0) {
                    angle = Double.NegativeInfinity;
                    angle = 270D;
                }
                b0 = 0;
                // A vertical line keeps its position in cte as its shared X. b stays 0.
                cte = pt0.X;
            }
            else if (direction == Orientation.Horizontal) {
                slope = 0D;
                if (dx >= 0) {
                    angle = 0D;
                }
                else if (dx < 0) {
                    // 180F is a float literal widened to double, so it gives exactly 180.
                    angle = 180F;
                }
                b0 = 0;
                // A horizontal line keeps its shared Y in cte.
                cte = pt0.Y;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line2D"/> class.
        /// </summary>
        /// <param name="m">The m<see cref="Double"/></param>
        /// <param name="pt">The pt<see cref="Autodesk.AutoCAD.Geometry.Point2d"/></param>
        public Line2D(Double m, Autodesk.AutoCAD.Geometry.Point2d pt) {
            ClassDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
            slope = m;
            // Exact comparison. Only a slope of exactly zero is horizontal; any other finite slope
            // is inclined.
            if (slope == 0D) {
                direction = Orientation.Horizontal;
                angle = 0D;
                b0 = 0D;
                cte = pt.Y;
            }
            else if (Double.IsInfinity(slope)) {
                direction = Orientation.Vertical;
                if (Double.IsPositiveInfinity(slope)) {
                    angle = 90;
                }
                else if (Double.IsNegativeInfinity(slope)) {
                    // Stored as positive infinity, as the two-point constructor does, so every
                    // vertical line is parallel to the others.
                    slope = Double.PositiveInfinity;
                    angle = 270;
                }
                b0 = 0;
                cte = pt.X;
            }
            else {
                direction = Orientation.Inclined;
                angle = Math.Atan(slope) * 180 / Math.PI;
                // The intercept comes from y = m·x + b. A slope of 2 through (1,3) gives b = 3 − 2
                // = 1.
                b0 = pt.Y - (m * pt.X);
                // A second point 10 units to the right gives dx = 10 and dy = 10·m. These are the
                // same run and rise fields that the two-point constructor fills.
                Double newX = pt.X + 10D;
                Double newY = (m * (newX)) + b0;
                Autodesk.AutoCAD.Geometry.Point2d pt1 = new Autodesk.AutoCAD.Geometry.Point2d(newX, newY);
                dx = pt1.X - pt.X;
                dy = pt1.Y - pt.Y;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line2D"/> class.
        /// </summary>
        /// <param name="axi">The axi<see cref="Axial"/></param>
        /// <param name="cteValue">The cteValue<see cref="Double"/></param>
        public Line2D(Axial axi, Double cteValue) {
            ClassDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
            // cteValue is the Y of a horizontal line when axi is X, and the X of a vertical line
            // when axi is Y.
            cte = cteValue;
            b0 = 0D;
            if (axi == Axial.X) {
                direction = Orientation.Horizontal;
                slope = angle = 0D;
            }
            else if (axi == Axial.Y) {
                direction = Orientation.Vertical;
                slope = Double.PositiveInfinity;
                angle = 90D;
            }
            else {
                // Any axis other than X or Y throws.
                throw new HoukagoTeaTime.Exceptions.JulietException(HoukagoTeaTime.Messages.Errors.Line2dNotZSupported);
            }
        }
        #endregion
        #endregion
        #region  Methods
        #region Public Class Methods

        /// <summary>
        ///     Determina si dos líneas son Perpendiculares.          A ⊥ B ⇒ mA·mB = -1
        /// </summary>
        /// <param name="l"><see cref="Line2D"/> Línea a evaluar con la instancia actual.</param>
        /// <returns>True si son perpendiculares.</returns>
        public virtual Boolean PerpendicularTo(Line2D l) {
            this.ClassDefinition.SetMethodName("PerpendicularTo(Line2D l)::bool");
            return ArePerpendicular(this, l);
        }

        /// <summary>
        ///     Determina si dos líneas son Paralelas.  A // B ⇒ mA = mB
        /// </summary>
        /// <param name="l"><see cref="Line2D"/> Línea a evaluar con la instancia actual.</param>
        /// <returns>True si son paralelas.</returns>
        public virtual Boolean ParallelTo(Line2D l) {
            this.ClassDefinition.SetMethodName("ParallelTo(Line2D l)::bool");
            return AreParallel(this, l);
        }

        /// <summary>
        /// Defines the <see cref="AngleTo" />
        /// </summary>
        /// <param name="l">The l<see cref="Line2D"/></param>
        /// <returns>The <see cref="Double"/></returns>
        public virtual Double AngleTo(Line2D l) {
            this.ClassDefinition.SetMethodName("AngleTo(Line2D l)::double");
            return AngleBetweenLines(this, l);
        }

        /// <summary>
        /// Defines the <see cref="IntersectedTo" />
        /// </summary>
        /// <param name="l">The l<see cref="Line2D"/></param>
        /// <param name="inPt">The inPt<see cref="Autodesk.AutoCAD.Geometry.Point2d"/></param>
        /// <returns>The <see cref="Boolean"/></returns>
        public virtual Boolean IntersectedTo(Line2D l, out Autodesk.AutoCAD.Geometry.Point2d inPt) {
            ClassDefinition.SetMethodName("IntersectedTo(Line2D l, out Point2d inPt)::bool");
            return IntersectionBetweenLines(this, l, out inPt);
        }

        /// <summary>
        /// Defines the <see cref="GetY" />
        /// </summary>
        /// <param name="xValue">The xValue<see cref="Double"/></param>
        /// <returns>The <see cref="Double"/></returns>
        public virtual Double GetY(Double xValue) {
            ClassDefinition.SetMethodName("GetY(Line2D l)::double");
            // A horizontal line has the same Y for every x. A vertical line has no single Y, so it
            // throws with its X in the message.
            if (Direction == Orientation.Horizontal) {
                return cte;
            }
            else if (Direction == Orientation.Vertical) {
                throw new HoukagoTeaTime.Exceptions.JulietException(HoukagoTeaTime.Messages.Errors.BadValueforLine + "X =" + cte);
            }
            else {
                return (slope * xValue) + b;
            }
        }

        /// <summary>
        /// Defines the <see cref="GetX" />
        /// </summary>
        /// <param name="yValue">The yValue<see cref="Double"/></param>
        /// <returns>The <see cref="Double"/></returns>
        public virtual Double GetX(Double yValue) {
            ClassDefinition.SetMethodName("GetX(Line2D l)::double");
            // Mirror of GetY. A horizontal line throws because every x on it shares one Y.
            if (Direction == Orientation.Horizontal) {
                throw new HoukagoTeaTime.Exceptions.JulietException(HoukagoTeaTime.Messages.Errors.BadValueforLine + "Y =" + cte);
            }
            else if (Direction == Orientation.Vertical) {
                return cte;
            }
            else {
                // Zero slopes were handled above as horizontal, so this inverts y = m·x + b for an
                // inclined line.
                return (yValue - b) / slope;
            }
        }

        /// <summary>
        /// Defines the <see cref="DistanceToPoint" />
        /// </summary>
        /// <param name="pt">The pt<see cref="Autodesk.AutoCAD.Geometry.Point2d"/></param>
        /// <returns>The <see cref="Double"/></returns>
        public Double DistanceToPoint(Autodesk.AutoCAD.Geometry.Point2d pt) {
            Double n = 0D;
            Double xint = 0D;
            Double yint = 0D;
            // Horizontal and vertical lines keep their shared coordinate in cte.
            if (direction == Orientation.Horizontal) return Math.Abs(pt.Y - cte);
            if (direction == Orientation.Vertical) return Math.Abs(pt.X - cte);
            // Foot of the perpendicular from pt onto y = m·x + b. For y = x and pt (0,2): xint =
            // 2/2 = 1, yint = 1, and the distance is √2 ≈ 1.414.
            xint = (pt.X + (slope * pt.Y) - (slope * b)) / ((slope * slope) + 1);
            yint = ((slope * ((pt.X) + (slope * pt.Y) - (slope * b))) / ((slope * slope) + 1)) + b;
            n = Math.Sqrt(Math.Pow(xint - pt.X, 2) + Math.Pow(yint - pt.Y, 2));
            return n;
        }
        #endregion

        #region Public Class Static Methods

        /// <summary>
        /// Defines the <see cref="ArePerpendicular" />
        /// </summary>
        /// <param name="l1">The l1<see cref="Line2D"/></param>
        /// <param name="l2">The l2<see cref="Line2D"/></param>
        /// <returns>The <see cref="Boolean"/></returns>
        public static Boolean ArePerpendicular(Line2D l1, Line2D l2) {
            Boolean result = false;
            // A product with an infinite or zero slope gives NaN or 0, never -1. So these pairs
            // are decided by direction, and only a horizontal-vertical pair is perpendicular.
            if (Double.IsInfinity(l1.Slope) || Double.IsInfinity(l2.Slope) || l1.Slope == 0 || l2.Slope == 0) {
                ////Verificamos directamente con sus direcciones
                if
                (
                (l1.Direction == Orientation.Horizontal && l2.Direction == Orientation.Vertical)
                ||
                (l1.Direction == Orientation.Vertical && l2.Direction == Orientation.Horizontal)
                ) {
                    result = true;
                }
            }
            else if
            (
            (l1.Slope * l2.Slope == -1)
            ||
            (l1.Slope == -1 / l2.Slope)
            ) {
                // Reached for two finite nonzero slopes whose product is exactly -1, such as 2 and
                // -0.5. Comparison is exact, with no tolerance.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Defines the <see cref="AreParallel" />
        /// </summary>
        /// <param name="l1">The l1<see cref="Line2D"/></param>
        /// <param name="l2">The l2<see cref="Line2D"/></param>
        /// <returns>The <see cref="Boolean"/></returns>
        public static Boolean AreParallel(Line2D l1, Line2D l2) {
            Boolean result = false;
            // Exact equality. Two horizontal lines (0 = 0) and two positive-infinity vertical
            // lines are parallel, and so are coincident lines.
            if (l1.Slope == l2.Slope) {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Defines the <see cref="AngleBetweenLines" />
        /// </summary>
        /// <param name="l1">The l1<see cref="Line2D"/></param>
        /// <param name="l2">The l2<see cref="Line2D"/></param>
        /// <returns>The <see cref="Double"/></returns>
        public static Double AngleBetweenLines(Line2D l1, Line2D l2) {
            Double result = 0D;
            // Perpendicular is tested before parallel, so a horizontal-vertical pair gives 90
            // before any slope arithmetic.
            if (ArePerpendicular(l1, l2)) {
                result = 90D;
            }
            else if (AreParallel(l1, l2)) {
                result = 0D;
            }
            else {
                // Pairs with equal slopes returned 0 above, so each remaining branch involves at
                // least one inclined line.
                if (l1.direction == Orientation.Inclined && l2.direction == Orientation.Inclined) {
                    // tan θ = (m2 − m1)/(1 + m1·m2). Slopes 1 and 3 give 2/4 = 0.5, about 26.565
                    // degrees. The sign follows argument order, so swapping the lines negates the
                    // result.
                    Double m = (l2.Slope - l1.Slope) / (1 + l1.Slope * l2.Slope);
                    result = Math.Atan(m) * 180 / Math.PI;
                }
                else if (l1.direction == Orientation.Inclined && l2.direction == Orientation.Vertical) {
                    if (l1.slope < 0) {
                        // Atan gives a negative angle here: a slope of -1 (-45 degrees) meets a
                        // vertical line at 90 - 45 = 45 degrees.
                        result = 90D + l1.angle;
                    }
                    else {
                        // A slope of 1 (45 degrees) meets a vertical line at 90 − 45 = 45 degrees.
                        result = 90D - l1.angle;
                    }
                }
                else if (l2.direction == Orientation.Inclined && l1.direction == Orientation.Vertical) {
                    if (l2.slope < 0) {
                        result = 90D + l2.angle;
                    }
                    else {
                        result = 90D - l2.angle;
                    }
                }
                else if (l1.direction == Orientation.Inclined && l2.direction == Orientation.Horizontal) {
                    if (l1.slope < 0) {
                        // Atan gives a negative angle here: a slope of -1 (-45 degrees) gives 135.
                        result = 180D + l1.angle;
                    }
                    else {
                        // A positive-slope line meets a horizontal one at its own angle. For
                        // example, slope 1 gives 45.
                        result = l1.angle;
                    }
                }
                else if (l2.direction == Orientation.Inclined && l1.direction == Orientation.Horizontal) {
                    if (l2.slope < 0) {
                        result = 180D + l2.angle;
                    }
                    else {
                        result = l2.angle;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Defines the <see cref="IntersectionBetweenLines" />
        /// </summary>
        /// <param name="l1">The l1<see cref="Line2D"/></param>
        /// <param name="l2">The l2<see cref="Line2D"/></param>
        /// <param name="inPt">The inPt<see cref="Autodesk.AutoCAD.Geometry.Point2d"/></param>
        /// <returns>The <see cref="Boolean"/></returns>
        public static Boolean IntersectionBetweenLines(Line2D l1, Line2D l2, out Autodesk.AutoCAD.Geometry.Point2d inPt) {
            // Parallel pairs, coincident lines included, return false with inPt left at (0,0).
            inPt = new Autodesk.AutoCAD.Geometry.Point2d();
            Boolean result = false;
            if (!AreParallel(l1, l2)) {
                Double x = 0D;
                Double y = 0D;
                // Branch order: two inclined lines first, then horizontal or vertical against
                // inclined, then horizontal against vertical.
                if
                (
                l1.slope != 0
                &&
                l1.slope != Double.PositiveInfinity
                &&
                l2.slope != 0
                &&
                l2.slope != Double.PositiveInfinity
                ) {
                    Double den = l1.slope - l2.slope;
                    if (den != 0) {
                        // x = (b2 − b1)/(m1 − m2). For y = x + 1 and y = −x + 3 this gives x = 2/2
                        // = 1, and then y = 2.
                        x = (l2.b - l1.b) / den;
                        y = l1.GetY(x);
                    }
                }
                else if
                (
                l1.slope == 0
                &&
                l2.slope != 0
                &&
                l2.slope != Double.PositiveInfinity
                ) {
                    // The horizontal line fixes y at its cte, and the inclined line is solved for
                    // x there.
                    y = l1.cte;
                    x = l2.GetX(y);
                }
                else if
                (
                l2.slope == 0
                &&
                l1.slope != 0
                &&
                l1.slope != Double.PositiveInfinity
                ) {
                    y = l2.cte;
                    x = l1.GetX(y);
                }
                else if
                (
                l1.slope == Double.PositiveInfinity
                &&
                l2.slope != 0
                &&
                l2.slope != Double.PositiveInfinity
                ) {
                    // The vertical line fixes x at its cte, and the inclined line gives y there.
                    x = l1.cte;
                    y = l2.GetY(x);
                }
                else if
                (
                l2.slope == Double.PositiveInfinity
                &&
                l1.slope != 0
                &&
                l1.slope != Double.PositiveInfinity
                ) {
                    x = l2.cte;
                    y = l1.GetY(x);
                }
                else if
                (
                l1.slope == 0
                &&
                l2.slope == Double.PositiveInfinity
                ) {
                    // A horizontal and a vertical line meet at (vertical cte, horizontal cte).
                    x = l2.cte;
                    y = l1.cte;
                }
                else if
                (
                l1.slope == Double.PositiveInfinity
                &&
                l2.slope == 0
                ) {
                    x = l1.cte;
                    y = l2.cte;
                }
                result = true;
                inPt = new Autodesk.AutoCAD.Geometry.Point2d(x, y);
            }
            return result;
        }
        #endregion

        #region Instance Class Methods

        /// <summary>
        /// Defines the <see cref="ToString" />
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public override string ToString() {
            ClassDefinition.SetMethodName("ToString()::string");
            var result = new StringBuilder();
            // Inclined lines round slope, b and angle to three decimals. Slope 2, b 1 and angle
            // 63.4349 print as "Y=2x + 1   ϴ: 63.435". Horizontal and vertical lines print cte
            // unrounded.
            if (direction == Orientation.Inclined) {
                result.Append("Y=");
                result.Append(Math.Round(slope, 3));
                result.Append("x + ");
                result.Append(Math.Round(b, 3));
                result.Append("   ϴ: ");
                result.Append(Math.Round(angle, 3));
            }
            else if (direction == Orientation.Horizontal) {
                result.Append("Y=");
                result.Append(cte);
                result.Append("   ϴ: ");
                result.Append(angle.ToString());
            }
            else if (direction == Orientation.Vertical) {
                result.Append("X=");
                result.Append(cte);
                result.Append("   ϴ: ");
                result.Append(angle.ToString());
            }
            return result.ToString();
        }

        /// <summary>
        /// Defines the <see cref="ToString" />
        /// </summary>
        /// <param name="format">The format<see cref="string"/></param>
        /// <param name="formatProvider">The formatProvider<see cref="IFormatProvider"/></param>
        /// <returns>The <see cref="string"/></returns>
        public string ToString(string format, IFormatProvider formatProvider) {
            ClassDefinition.SetMethodName("ToString()::string");
            // Both format and formatProvider are ignored, so the output equals ToString().
            return this.ToString();
        }
        #endregion
        #endregion
    }
}
