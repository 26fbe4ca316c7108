/*
 * Holds an angle internally in radians, converting degree input once in the constructor so that
 * every operator and comparison works on the same unit.
 */
using System;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures
{
    public class Angle
    {
        #region Private Fields

        /// <summary>
        /// The degrees per radian, about 57.2958; multiplying converts radians to degrees.
        /// </summary>
        private const double degreesPerRadian = 180 / Math.PI;

        private double ang;

        #endregion Private Fields

        #region Public Properties

        public double AsRadians => ang;

        public double AsDegree => (double)(ang * degreesPerRadian);

        #endregion Public Properties

        #region Public Constructors

        public Angle(double val, AngleType definedAs)
        {
            // Any AngleType other than Degree is taken as radians. Nothing is normalized, so 370°
            // stays 370° rather than wrapping to 10°.
            if (definedAs == AngleType.Degree)
            {
                ang = val / degreesPerRadian;
            }
            else
            {
                ang = val;
            }
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Arithmetic returns a new Angle built from the radian value and leaves the operands
        /// unchanged; dividing by zero follows double rules and gives infinity or NaN.
        /// </summary>
        public static Angle operator /(Angle angle, double escalar)
            => new Angle(angle.ang / escalar, AngleType.Radians);

        public static Angle operator *(Angle angle, double escalar)
            => new Angle(angle.ang * escalar, AngleType.Radians);

        public static Angle operator -(Angle angle1, Angle angle2)
            => new Angle(angle1.AsRadians - angle2.AsRadians, AngleType.Radians);

        public static Angle operator +(Angle angle1, Angle angle2)
            => new Angle(angle1.AsRadians + angle2.AsRadians, AngleType.Radians);

        public static bool operator <(Angle angle1, Angle angle2)
            => angle1.AsRadians < angle2.AsRadians;

        public static bool operator >(Angle angle1, Angle angle2)
            => angle1.AsRadians > angle2.AsRadians;

        public override string ToString()
        {
            System.Text.StringBuilder stb = new System.Text.StringBuilder();
            // Turns the rounded degrees into a multiple of π: 90° gives 0.5, so the text reads "Θ:
            // 90°, r: 0.5π". Appending a double formats it with the current culture.
            double valueResidue = Math.Round(AsDegree, 2) / 180;

            stb.Append("Θ: ");
            stb.Append(Math.Round(AsDegree, 2));
            stb.Append("°, r: ");
            stb.Append(Math.Round(valueResidue, 3));
            stb.Append("π");

            return stb.ToString();
        }

        #endregion Public Methods
    }
}
