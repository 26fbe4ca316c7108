/*
 * Approximates a circular arc as a chain of points in the inherited VertexCollection. The
 * constructor derives the signed sweep and the radius from the bulge and the chord, then turns
 * both end points into polar angles about the given center with GetAngleAt. CreateSegments steps
 * between those angles in the arc's direction and places points with GetPointAt.
 */
using System;
using Autodesk.AutoCAD.Geometry;

using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes
{
    public class Arc2D : Geometry2D
    {
        #region Private Constant Fields
        private const string _Namespace = "Nameless.Libraries.HoukagoTeaTime.Ritsu";
        private const string _ClassName = "Arc2D";
        private const string _Version = "1.0.0"; 
        #endregion
        #region Private Variables
        private Angle startAngle;
        private Angle endAngle;
        private Angle d;
        private double r;
        private Point2d c;
        private Point2d pt0;
        private Point2d ptf;
        private bool rotType;
        #endregion

        #region Public Properties
        public Angle Delta_2 { get { return Delta / 2.0; } }
        public Angle Delta_4 { get { return Delta / 4.0; } }
        /// <summary>
        /// tan(Delta/4) undoes 4·atan(bulge) and returns the constructor's bulge, e.g. 1 gives
        /// Delta π and tan(π/4) = 1.
        /// </summary>
        public double Bulge { get { return System.Math.Tan(Delta_4.AsRadians); } }
        public double Radius { get { return r; } }
        public Angle Delta { get { return d; } }
        public Point2d Center { get { return c; } }
        public bool Clockwise { get { return rotType; } }
        private Point2d StartPoint { get { return pt0; } }
        private Point2d EndPoint { get { return ptf; } } 
        #endregion

        /// <summary>
        /// Center is taken as given and is not checked against the derived radius; numSegments + 1
        /// is the vertex count CreateSegments adds when numSegments is at least 1.
        /// </summary>
        public Arc2D(Point2d arcStartPoint, Point2d arcEndPoint, double bulge, Point2d Center, int numSegments)
            : base(new Point2dCollection(numSegments + 1))
        {
            ClassDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
            ClassDefinition.SetMethodName("Arc2::Constructor");

            // 4 * atan(bulge) = rotation angle
            double rotAngle = 4 * System.Math.Atan(bulge);
            // Example: ends (1,0) and (-1,0) with bulge 1 give rotAngle π, chord 2 and r = |2 /
            // (2·sin(π/2))| = 1, a half circle; bulge 0 zeroes the sine, so r is infinite.
            double chordLength = arcStartPoint.GetDistanceTo(arcEndPoint);

            // Delta = rotation angle
            d = new Angle(rotAngle, AngleType.Radians);

            // r = |chord / (2 sin(rotAngle/2))|
            r = System.Math.Abs(chordLength / (2 * System.Math.Sin((d / 2.0).AsRadians)));

            // Set center
            c = Center;

            // Birulean Value for determining type of rotation.
            // Bulge  > 0 : Counter - Clockwise
            // Bulge <= 0 : Clockwise
            rotType = bulge <= 0;

            pt0 = arcStartPoint;
            ptf = arcEndPoint;
            startAngle = GetAngleAt(arcStartPoint);
            endAngle = GetAngleAt(arcEndPoint);
            CreateSegments(startAngle, endAngle, numSegments);
        }

        /// <summary>
        /// Polar angle about the center in [0, 2π): exact on the axes, acos of the X offset over r
        /// above the center, and 2π minus that below; a point on the center returns 0.
        /// </summary>
        public Angle GetAngleAt(Point2d position)
        {
            ClassDefinition.SetMethodName("GetAngleAt::Angle");
            // The rounded offsets (X to 3, Y to 4 decimals) drive only the branch choice, while
            // the acos below uses the unrounded X offset.
            double xDiff = Math.Round(position.X - c.X,3);
            double yDiff = Math.Round(position.Y - c.Y,4);
            Angle rVal = new Angle(0,AngleType.Radians);

            if (yDiff == 0 && xDiff > 0)
            {
                rVal = new Angle(0, AngleType.Radians);
            }
            else if (yDiff == 0 && xDiff < 0)
            {
                rVal = new Angle(System.Math.PI, AngleType.Radians);
            }
            else if (xDiff == 0 && yDiff > 0)
            {
                rVal = new Angle(System.Math.PI / 2, AngleType.Radians);
            }
            else if (xDiff == 0 && yDiff < 0)
            {
                rVal = new Angle((3 * System.Math.PI) / 2, AngleType.Radians);
            }
            else if ((xDiff < 0) && (yDiff > 0) || (xDiff > 0) && (yDiff > 0))
            {
                // acos gives (0, π), e.g. center (0,0), r 1, point (-0.6, 0.8) yields about 2.214
                // rad, and (-0.6, -0.8) below yields 2π - 2.214 ≈ 4.069.
                rVal = new Angle((double)System.Math.Acos((position.X - c.X) / r), AngleType.Radians);
            }
            else if ((xDiff < 0) && (yDiff < 0) || (xDiff > 0) && (yDiff < 0))
            {
                rVal = new Angle((double)(2 * System.Math.PI) - System.Math.Acos((position.X - c.X) / r), AngleType.Radians);
            }

            return rVal;
        }
        public Point2d GetPointAt(Angle ang)
        {
            ClassDefinition.SetMethodName("GetPointAt::Point2d");
            double x = c.X + r * System.Math.Cos(ang.AsRadians);
            double y = c.Y + r * System.Math.Sin(ang.AsRadians);

            return new Point2d(x, y);
        }
        private void CreateSegments(Angle startAngle, Angle endAngle, int numSegments)
        {
            ClassDefinition.SetMethodName("CreateSegments::void");

            Angle start = startAngle;
            Angle end = endAngle;
            Angle cDiv;

            if (Clockwise == true && startAngle < endAngle)
            {
                // Clockwise with start below end wraps through 0: start 0.5, end 5.5 give step (2π
                // - 5)/n, subtracted from start.
                cDiv = ((new Angle(2 * System.Math.PI, AngleType.Radians)) - (end - startAngle)) / numSegments;
            }
            else if (Clockwise == false && startAngle > endAngle)
            {
                // Counter-clockwise with start above end wraps through 2π: start 5.5, end 0.5 give
                // (2π - 5)/n, added to start.
                cDiv = ((new Angle(2 * System.Math.PI, AngleType.Radians)) - startAngle + endAngle) / numSegments;
            }
            else
            {
                // No wrap: the step is signed, negative when a counter-clockwise start lies below
                // end, e.g. start 0, end π/2, 2 segments give -π/4.
                cDiv = (start - end) / numSegments;
            }

            if (Clockwise == true)
            {
                VertexCollection.Add(pt0);

                for (int i = 1; i < numSegments; i++)
                {
                    VertexCollection.Add(GetPointAt(start - (cDiv * i)));
                }

                VertexCollection.Add(ptf);
            }
            else if (Clockwise == false && startAngle > endAngle)
            {
                VertexCollection.Add(pt0);

                for (int i = 1; i < numSegments; i++)
                {
                    VertexCollection.Add(GetPointAt(start + (cDiv * i)));
                }

                VertexCollection.Add(ptf);
            }
            else
            {
                // Subtracting that negative step raises the angle, so the example puts its one
                // interior point at π/4; pt0 and ptf are added as given.
                VertexCollection.Add(pt0);

                for (int i = 1; i < numSegments; i++)
                {
                    VertexCollection.Add(GetPointAt(start - (cDiv * i)));
                }

                VertexCollection.Add(ptf);
            }
        }
    }
}
