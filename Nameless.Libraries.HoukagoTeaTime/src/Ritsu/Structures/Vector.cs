using System;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.Yggdrasil.Lilith;

namespace Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures
{
    /// <summary>
    /// A 2D or 3D vector. The 2D constructors fix Z at 0 and mark the type as XY.
    /// </summary>
    public class Vector : IFormattable {
        #region Private members
        private const string _Namespace = "Nameless.Libraries.HoukagoTeaTime.Ritsu";
        private const string _ClassName = "Vector";
        private const string _Version = "1.0.0";
        private NamelessDefinition _classDefinition;
        private double _x, _y, _z;
        private VectorType vType;
        #endregion


        #region Public members

        #region Properties
        public NamelessDefinition ClassDefinition
        {
            get { return this._classDefinition; }
        }
        public double X
        {
            get { return this._x; }
        }

        public double Y
        {
            get { return this._y; }
        }
        public double Z
        {
            get { return this._z; }
        }

        public double Magnitude
        {
            get { return Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z); }
        }

        /// <summary>
        /// A zero-length vector divides by zero here and gives NaN components, with no exception.
        /// ToString calls this too.
        /// </summary>
        public Vector UnitVector
        {
            get { return new Vector(this.X / this.Magnitude, this.Y / this.Magnitude, this.Z / this.Magnitude); }
        }

        public VectorType Type { get { return this.vType; } }

        #endregion

        #region Constructors

        public Vector(double x, double y)
        {
            this._classDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
            this.vType = VectorType.XY;
            this._x = x;
            this._y = y;
            this._z = 0;
        }

        public Vector(Point2d ptA, Point2d ptB)
        {
            this._classDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
            this.vType = VectorType.XY;
            this._x = ptB.X - ptA.X;
            this._y = ptB.Y - ptA.Y;
            this._z = 0;
        }

        public Vector(double x, double y, double z)
        {
            this._classDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
            this.vType = VectorType.XYZ;
            this._x = x;
            this._y = y;
            this._z = z;
        }

        public Vector(Point3d ptA, Point3d ptB)
        {
            this._classDefinition = new NamelessDefinition(_Namespace, _ClassName, _Version);
            this.vType = VectorType.XYZ;
            this._x = ptB.X - ptA.X;
            this._y = ptB.Y - ptA.Y;
            this._z = ptB.Z - ptA.Z;
        }

        #endregion
        #endregion


        #region Static methods

        public static double DotProduct(Vector Va, Vector Vb)
        {
            double _value = Va.X * Vb.X + Va.Y * Vb.Y + Va.Z * Vb.Z;
            return _value;
        }
        /// <summary>
        /// Returns an endpoint rather than a direction: the point at distance magnitud from
        /// basePoint, with the base point already added to the result. The angle comes from acos,
        /// in 0 to 180 degrees, and is negated when Va points down.
        /// </summary>
        public static Vector GetOrthogonalVector(Vector Va, Point2d basePoint, VectorFlow flow, double magnitud)
        {
            double _x, _y, angle, Angulo90;
            Vector VectorBase = new Vector(1, 0);
            angle = Vector.AngleBetweenVectors(Va, VectorBase);
            if (Va.Y < 0) angle = -angle;

            if (flow == VectorFlow.Possitive) //Dependiendo del flujo, es el angulo de corrimiento
            {
                Angulo90 = 90.0;
            }

            else
            {
                Angulo90 = -90.0;
            }

            // Possitive adds 90 degrees and any other flow subtracts 90. For example, with Va = (0,1)
            // the angle is 90, so Possitive gives a heading of 180 and, with magnitud 2 and base
            // (0,0), the point (-2,0).
            _x = magnitud * Math.Cos((Angulo90 + angle) * Math.PI / 180);

            _y = magnitud * Math.Sin((Angulo90 + angle) * Math.PI / 180);
            Vector Salida = new Vector(_x + basePoint.X, _y + basePoint.Y + 0);
            return Salida;
        }

        /// <summary>
        /// Result is in degrees, from 0 to 180. A zero-length vector makes the ratio NaN. A ratio
        /// that rounding pushes just past ±1 is held at ±1.
        /// </summary>
        public static double AngleBetweenVectors(Vector Va, Vector Vb)
        {
            double ratio = DotProduct(Va, Vb) / (Va.Magnitude * Vb.Magnitude);

            return Math.Acos(Math.Max(-1, Math.Min(1, ratio))) * 180 / Math.PI;

        }
        #endregion


        #region Operators
        /// <summary>
        /// A 2D vector stays XY after scaling; any other is built as XYZ.
        /// </summary>
        public static Vector operator *(Vector v, double escalar)
        {
            if (v.Type == VectorType.XY) return new Vector(v.X * escalar, v.Y * escalar);
            return new Vector(v.X * escalar, v.Y * escalar, v.Z * escalar);
        }

        #endregion


        #region Private methods
        #endregion


        #region Public methods
        public override string ToString()
        {
            this._classDefinition.SetMethodName("ToString()::string");
            System.Text.StringBuilder salida = new System.Text.StringBuilder();
            salida.Append("Ʋ: (");
            salida.Append(Math.Round(this.X, 3));
            salida.Append(", ");
            salida.Append(Math.Round(this.Y, 3));
            salida.Append(", ");
            salida.Append(Math.Round(this.Z, 3));
            salida.Append(")        ");
            salida.Append("|Ʋ|=");
            salida.Append(Math.Round(this.Magnitude,3));
            salida.Append("        û:(");
            salida.Append(Math.Round(this.UnitVector.X, 3));
            salida.Append(", ");
            salida.Append(Math.Round(this.UnitVector.Y, 3));
            salida.Append(", ");
            salida.Append(Math.Round(this.UnitVector.Z, 3));
            salida.Append(")");
            return salida.ToString();
        }

        /// <summary>
        /// Ignores both the format and the provider, so the output is the same as ToString().
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            this._classDefinition.SetMethodName("ToString()::string");
            return this.ToString();
        }
        #endregion


    }
}
