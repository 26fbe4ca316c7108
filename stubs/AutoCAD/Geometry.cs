// Stand-in for AutoCAD's API (Autodesk.AutoCAD.Geometry): plain 2D/3D geometry for running the plug-in outside AutoCAD.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>
    /// Equality and hashing compare the raw doubles exactly, so points that differ only by rounding
    /// are unequal here, unlike AutoCAD, which compares points within the global tolerance.
    /// </summary>
    public struct Point2d
    {
        public double X { get; }
        public double Y { get; }
        public Point2d(double x, double y) { X = x; Y = y; }
        public static Point2d Origin => new Point2d(0, 0);
        public double GetDistanceTo(Point2d p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
        public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);
        public Point2d Add(Vector2d v) => new Point2d(X + v.X, Y + v.Y);
        public static Point2d operator +(Point2d p, Vector2d v) => p.Add(v);
        public static Vector2d operator -(Point2d a, Point2d b) => b.GetVectorTo(a);
        public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);
        public override bool Equals(object o) => o is Point2d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
    }

    public struct Point3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double GetDistanceTo(Point3d p) => (p - this).Length;
        public double DistanceTo(Point3d p) => GetDistanceTo(p);
        public Vector3d GetVectorTo(Point3d p) => p - this;
        public Point3d Add(Vector3d v) => new Point3d(X + v.X, Y + v.Y, Z + v.Z);
        public Point3d TransformBy(Matrix3d m) => m.Apply(this);
        public static Point3d operator +(Point3d p, Vector3d v) => p.Add(v);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object o) => o is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
    }

    public struct Vector2d
    {
        public double X { get; }
        public double Y { get; }
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public Vector2d RotateBy(double angle) => new Vector2d(X * Math.Cos(angle) - Y * Math.Sin(angle), X * Math.Sin(angle) + Y * Math.Cos(angle));
        public static Vector2d operator *(Vector2d v, double s) => new Vector2d(v.X * s, v.Y * s);
        public static Vector2d operator *(double s, Vector2d v) => v * s;
        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
    }

    public struct Vector3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
        public static Vector3d operator *(double s, Vector3d v) => v * s;
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
    }

    /// <summary>An affine transform: a uniform scale about a point, then a displacement.</summary>
    public struct Matrix3d
    {
        private readonly double scale;
        private readonly Vector3d shift;
        private Matrix3d(double scale, Vector3d shift) { this.scale = scale; this.shift = shift; }
        public static Matrix3d Scaling(double factor, Point3d center) =>
            new Matrix3d(factor, new Vector3d(center.X * (1 - factor), center.Y * (1 - factor), center.Z * (1 - factor)));
        public static Matrix3d Displacement(Vector3d v) => new Matrix3d(1, v);
        public double GetScale() => scale;
        internal Point3d Apply(Point3d p) => new Point3d(p.X * scale + shift.X, p.Y * scale + shift.Y, p.Z * scale + shift.Z);
        internal Point2d Apply(Point2d p) { Point3d q = Apply(new Point3d(p.X, p.Y, 0)); return new Point2d(q.X, q.Y); }
    }

    public class Point2dCollection : List<Point2d>
    {
        public Point2dCollection() { }
        public Point2dCollection(int capacity) : base(capacity) { }
        public Point2dCollection(Point2d[] points) : base(points) { }
    }

    public class Point3dCollection : List<Point3d>
    {
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) : base(points) { }
    }

    public struct Extents3d
    {
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public void AddPoint(Point3d p)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }
        public void AddExtents(Extents3d e) { AddPoint(e.MinPoint); AddPoint(e.MaxPoint); }
        internal static Extents3d Of(IEnumerable<Point3d> points)
        {
            Extents3d? e = null;
            foreach (Point3d p in points)
            {
                if (e == null) e = new Extents3d(p, p);
                else { Extents3d x = e.Value; x.AddPoint(p); e = x; }
            }
            return e ?? new Extents3d();
        }
    }

    /// <summary>The arc of a bulged polyline segment.</summary>
    public class CircularArc2d
    {
        public Point2d Center { get; }

        internal CircularArc2d(Point2d start, Point2d end, double bulge)
        {
            double chord = start.GetDistanceTo(end);
            double sweep = 4 * Math.Atan(bulge);
            double radius = chord / (2 * Math.Abs(Math.Sin(sweep / 2)));
            double toCenter = radius * Math.Cos(sweep / 2) * Math.Sign(bulge);
            Point2d mid = new Point2d((start.X + end.X) / 2, (start.Y + end.Y) / 2);
            Center = mid + new Vector2d(-(end.Y - start.Y) / chord, (end.X - start.X) / chord) * toCenter;
        }
    }
}
