// Stand-in for AutoCAD's API (Autodesk.AutoCAD.DatabaseServices): the entities the plug-in draws and reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum HatchPatternType { UserDefined, PreDefined, CustomDefined }
    public enum HatchLoopTypes { Default = 0, External = 1 }
    public enum BooleanOperationType { BoolUnite, BoolIntersect, BoolSubtract }
    public enum CellAlignment { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    public struct Transparency
    {
        public byte Alpha { get; }
        public Transparency(byte alpha) { Alpha = alpha; }
    }

    public abstract class Entity : DBObject
    {
        public string Layer { get; set; }
        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByLayer, 256);
        public Transparency Transparency { get; set; }
        public object Drawable => this;

        public int ColorIndex
        {
            get { return Color.ColorIndex; }
            set { Color = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, (short)value); }
        }

        public ObjectId LayerId
        {
            get { LayerTable lt = Database.Get<LayerTable>(Database.LayerTableId); return lt.Has(Layer) ? lt[Layer] : ObjectId.Null; }
            set { Layer = Database.Get<LayerTableRecord>(value).Name; }
        }

        public Extents3d GeometricExtents
        {
            get
            {
                Point2d[] pts = Outline().SelectMany(s => s).ToArray();
                if (pts.Length == 0) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidExtents);
                return Extents3d.Of(pts.Select(p => new Point3d(p.X, p.Y, 0)));
            }
        }

        public abstract void TransformBy(Matrix3d transform);

        /// <summary>The segments a selection tests this entity by.</summary>
        internal abstract IEnumerable<Point2d[]> Outline();

        /// <summary>The four sides of a rectangle.</summary>
        internal static IEnumerable<Point2d[]> Rectangle(Point2d min, Point2d max)
        {
            Point2d a = min, b = new Point2d(max.X, min.Y), c = max, d = new Point2d(min.X, max.Y);
            return new[] { new[] { a, b }, new[] { b, c }, new[] { c, d }, new[] { d, a } };
        }

        public override object Clone()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.Restore(Snapshot());
            copy.db = null;
            copy.handle = 0;
            copy.extensionDictionary = ObjectId.Null;
            return copy;
        }
    }

    public abstract class Curve : Entity
    {
        public virtual bool Closed { get; set; }
    }

    public class Polyline : Curve
    {
        private struct Vertex { public Point2d Point; public double Bulge, StartWidth, EndWidth; }
        private List<Vertex> vertices = new List<Vertex>();

        public int NumberOfVertices => vertices.Count;
        public double Elevation { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) =>
            vertices.Insert(index, new Vertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        public void RemoveVertexAt(int index) => vertices.RemoveAt(index);
        public void Reset(bool reuse, int vertices) => this.vertices = this.vertices.Take(reuse ? vertices : 0).ToList();
        public Point2d GetPoint2dAt(int index) => vertices[index].Point;
        public Point3d GetPoint3dAt(int index) => new Point3d(vertices[index].Point.X, vertices[index].Point.Y, Elevation);
        public void SetPointAt(int index, Point2d pt) { Vertex v = vertices[index]; v.Point = pt; vertices[index] = v; }
        public double GetBulgeAt(int index) => vertices[index].Bulge;
        public double GetStartWidthAt(int index) => vertices[index].StartWidth;
        public double GetEndWidthAt(int index) => vertices[index].EndWidth;
        public Point3d StartPoint => GetPoint3dAt(0);
        public Point3d EndPoint => Closed ? StartPoint : GetPoint3dAt(NumberOfVertices - 1);

        public CircularArc2d GetArcSegment2dAt(int index) => GetBulgeAt(index) == 0 ? throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput) :
            new CircularArc2d(GetPoint2dAt(index), GetPoint2dAt((index + 1) % NumberOfVertices), GetBulgeAt(index));

        public double Length
        {
            get
            {
                double length = 0;
                int n = Closed ? NumberOfVertices : NumberOfVertices - 1;
                for (int i = 0; i < n; i++)
                {
                    double chord = GetPoint2dAt(i).GetDistanceTo(GetPoint2dAt((i + 1) % NumberOfVertices));
                    double sweep = 4 * Math.Atan(GetBulgeAt(i));
                    length += sweep == 0 ? chord : chord / (2 * Math.Sin(Math.Abs(sweep) / 2)) * Math.Abs(sweep);
                }
                return length;
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            for (int i = 0; i < NumberOfVertices; i++) SetPointAt(i, transform.Apply(GetPoint2dAt(i)));
        }

        internal override IEnumerable<Point2d[]> Outline()
        {
            int n = Closed ? NumberOfVertices : NumberOfVertices - 1;
            for (int i = 0; i < n; i++) yield return new[] { GetPoint2dAt(i), GetPoint2dAt((i + 1) % NumberOfVertices) };
            if (NumberOfVertices == 1) yield return new[] { GetPoint2dAt(0), GetPoint2dAt(0) };
        }
    }

    public class Line : Curve
    {
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { StartPoint = pointer1; EndPoint = pointer2; }
        public override void TransformBy(Matrix3d transform) { StartPoint = transform.Apply(StartPoint); EndPoint = transform.Apply(EndPoint); }
        internal override IEnumerable<Point2d[]> Outline() { yield return new[] { new Point2d(StartPoint.X, StartPoint.Y), new Point2d(EndPoint.X, EndPoint.Y) }; }
    }

    public class Circle : Curve
    {
        public Point3d Center { get; set; }
        public double Radius { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public Circle() { }
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Normal = normal; Radius = radius; }
        public override void TransformBy(Matrix3d transform) { Center = transform.Apply(Center); Radius *= transform.GetScale(); }
        internal override IEnumerable<Point2d[]> Outline() =>
            Rectangle(new Point2d(Center.X - Radius, Center.Y - Radius), new Point2d(Center.X + Radius, Center.Y + Radius));
    }

    public class DBText : Entity
    {
        public string TextString { get; set; } = "";
        public Point3d Position { get; set; }
        public double Height { get; set; } = 2.5;
        public override void TransformBy(Matrix3d transform) { Position = transform.Apply(Position); Height *= transform.GetScale(); }
        /// <summary>
        /// Text is boxed as one height per character in this stub, unlike AutoCAD, which measures
        /// the drawn glyphs.
        /// </summary>
        internal override IEnumerable<Point2d[]> Outline() =>
            Rectangle(new Point2d(Position.X, Position.Y), new Point2d(Position.X + Height * Math.Max(TextString.Length, 1), Position.Y + Height));
    }

    public class MText : Entity
    {
        public string Contents { get; set; } = "";
        public string Text => Contents;
        public Point3d Location { get; set; }
        public double TextHeight { get; set; } = 2.5;
        public override void TransformBy(Matrix3d transform) { Location = transform.Apply(Location); TextHeight *= transform.GetScale(); }
        internal override IEnumerable<Point2d[]> Outline() =>
            Rectangle(new Point2d(Location.X, Location.Y), new Point2d(Location.X + TextHeight * Math.Max(Contents.Length, 1), Location.Y + TextHeight));
    }

    public class AttributeReference : DBText
    {
        public string Tag { get; set; }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        internal List<ObjectId> ids = new List<ObjectId>();
        internal BlockReference owner;
        public int Count => ids.Count;
        public ObjectId this[int index] => ids[index];
        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            ObjectId id = owner.Database.Add(attribute, owner.ObjectId);
            attribute.Layer = attribute.Layer ?? owner.Layer;
            ids.Add(id);
            return id;
        }
        public IEnumerator<ObjectId> GetEnumerator() => ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockReference : Entity
    {
        private readonly AttributeCollection attributes = new AttributeCollection();
        public Point3d Position { get; set; }
        public ObjectId BlockTableRecord { get; }
        public string Name => Database.Get<BlockTableRecord>(BlockTableRecord).Name;
        public AttributeCollection AttributeCollection { get { attributes.owner = this; return attributes; } }

        public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; BlockTableRecord = blockTableRecord; }

        public override void TransformBy(Matrix3d transform) => Position = transform.Apply(Position);

        internal override IEnumerable<Point2d[]> Outline()
        {
            var pts = new List<Point2d>();
            foreach (ObjectId id in Database.Get<BlockTableRecord>(BlockTableRecord))
                pts.AddRange(Database.Get<Entity>(id).Outline().SelectMany(s => s));
            if (pts.Count == 0) pts.Add(new Point2d());
            return Rectangle(new Point2d(pts.Min(p => p.X) + Position.X, pts.Min(p => p.Y) + Position.Y),
                             new Point2d(pts.Max(p => p.X) + Position.X, pts.Max(p => p.Y) + Position.Y));
        }
    }

    public class Hatch : Entity
    {
        private List<ObjectId> boundary = new List<ObjectId>();
        public Vector3d Normal { get; set; }
        public bool Associative { get; set; }
        public string PatternName { get; private set; }
        internal IEnumerable<ObjectId> Boundary => boundary;

        public void SetHatchPattern(HatchPatternType patType, string name) => PatternName = name;
        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection dbObjIds) => boundary.AddRange(dbObjIds);
        /// <summary>
        /// This does nothing here, whereas AutoCAD computes the pattern lines.
        /// </summary>
        public void EvaluateHatch(bool underEstimateNumLines) { }
        /// <summary>
        /// The hatch stays where it is in this stub, whereas AutoCAD transforms it.
        /// </summary>
        public override void TransformBy(Matrix3d transform) { }

        internal override IEnumerable<Point2d[]> Outline() =>
            boundary.Where(id => id.IsValid).SelectMany(id => Database.Get<Entity>(id).Outline());
    }

    public class Cell
    {
        public double TextHeight { get; set; }
        public CellAlignment Alignment { get; set; }
        public string TextString { get; set; } = "";
    }

    public class CellRange
    {
        private readonly Table table;
        internal CellRange(Table table) { this.table = table; }
        public Cell this[int row, int column] => table.cells[row, column];
    }

    public class Table : Entity
    {
        internal Cell[,] cells = new Cell[0, 0];
        private double rowHeight = 1, columnWidth = 1;
        public ObjectId TableStyle { get; set; }
        public Point3d Position { get; set; }
        public CellRange Cells => new CellRange(this);
        public int NumRows => cells.GetLength(0);
        public int NumColumns => cells.GetLength(1);

        public void SetSize(int rows, int columns)
        {
            cells = new Cell[rows, columns];
            for (int i = 0; i < rows; i++) for (int j = 0; j < columns; j++) cells[i, j] = new Cell();
        }
        public void SetRowHeight(double height) => rowHeight = height;
        public void GenerateLayout() { }
        public void SetColumnWidth(double width) => columnWidth = width;
        public override void TransformBy(Matrix3d transform) => Position = transform.Apply(Position);
        internal override IEnumerable<Point2d[]> Outline() =>
            Rectangle(new Point2d(Position.X, Position.Y - NumRows * rowHeight), new Point2d(Position.X + NumColumns * columnWidth, Position.Y));
    }

    /// <summary>A flat region: an outer polygon with polygonal holes.</summary>
    public class Region : Entity
    {
        internal List<Point2d[]> loops = new List<Point2d[]>();
        public double Area => loops.Count == 0 ? 0 : Math.Abs(SignedArea(loops[0])) - loops.Skip(1).Sum(l => Math.Abs(SignedArea(l)));

        public static DBObjectCollection CreateFromCurves(DBObjectCollection curveSegments)
        {
            var regions = new DBObjectCollection();
            foreach (DBObject obj in curveSegments)
            {
                // Only closed polylines with three or more vertices are accepted, each becoming
                // its own region with bulges dropped, whereas AutoCAD also builds regions from
                // lines, arcs and circles joined end to end.
                if (!(obj is Polyline pl) || !pl.Closed || pl.NumberOfVertices < 3) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
                var region = new Region();
                region.loops.Add(Enumerable.Range(0, pl.NumberOfVertices).Select(pl.GetPoint2dAt).ToArray());
                regions.Add(region);
            }
            return regions;
        }

        public void BooleanOperation(BooleanOperationType operation, Region otherRegion)
        {
            // Only subtraction is done, and only by adding the other region's outer loop as a hole
            // without clipping it, whereas AutoCAD's Region also unites and intersects and
            // computes the resulting geometry.
            if (operation != BooleanOperationType.BoolSubtract) throw new Runtime.Exception(Runtime.ErrorStatus.NotImplementedYet);
            loops.Add(otherRegion.loops[0]);
            otherRegion.loops.Clear();
        }

        internal static double SignedArea(Point2d[] p)
        {
            double a = 0;
            for (int i = 0; i < p.Length; i++) a += p[i].X * p[(i + 1) % p.Length].Y - p[(i + 1) % p.Length].X * p[i].Y;
            return a / 2;
        }

        public override void TransformBy(Matrix3d transform) => loops = loops.Select(l => l.Select(transform.Apply).ToArray()).ToList();
        internal override IEnumerable<Point2d[]> Outline() =>
            loops.SelectMany(l => l.Select((p, i) => new[] { p, l[(i + 1) % l.Length] }));
    }

    public struct Solid3dMassProperties
    {
        public Point3d Centroid { get; internal set; }
    }

    public class Solid3d : Entity
    {
        private Region profile;
        private double height;

        public void Extrude(Region region, double height, double taperAngle)
        {
            profile = region;
            this.height = height;
        }

        /// <summary>The centroid of the extruded region's polygon, holes taken out.</summary>
        public Solid3dMassProperties MassProperties
        {
            get
            {
                double area = 0, x = 0, y = 0;
                foreach (Point2d[] loop in profile.loops)
                {
                    double sign = loop == profile.loops[0] ? 1 : -1;
                    double a = Region.SignedArea(loop), cx = 0, cy = 0;
                    for (int i = 0; i < loop.Length; i++)
                    {
                        Point2d p = loop[i], q = loop[(i + 1) % loop.Length];
                        double cross = p.X * q.Y - q.X * p.Y;
                        cx += (p.X + q.X) * cross;
                        cy += (p.Y + q.Y) * cross;
                    }
                    double w = sign * Math.Abs(a);
                    x += w * cx / (6 * a);
                    y += w * cy / (6 * a);
                    area += w;
                }
                return new Solid3dMassProperties { Centroid = new Point3d(x / area, y / area, height / 2) };
            }
        }

        /// <summary>
        /// The solid stays where it is in this stub, whereas AutoCAD transforms it.
        /// </summary>
        public override void TransformBy(Matrix3d transform) { }
        internal override IEnumerable<Point2d[]> Outline() => profile?.Outline() ?? Enumerable.Empty<Point2d[]>();
    }

    /// <summary>Entity classes that EntityData lists and the plug-in never draws.</summary>
    public abstract class Shapeless : Entity
    {
        public override void TransformBy(Matrix3d transform) { }
        /// <summary>
        /// With no outline, GeometricExtents throws InvalidExtents for every one of these classes,
        /// while AutoCAD gives extents for those that have geometry.
        /// </summary>
        internal override IEnumerable<Point2d[]> Outline() => Enumerable.Empty<Point2d[]>();
    }
    public class MInsertBlock : Shapeless { }
    public class Body : Shapeless { }
    public class Arc : Shapeless { }
    public class Ellipse : Shapeless { }
    public class Leader : Shapeless { }
    public class Polyline2d : Shapeless { }
    public class Polyline3d : Shapeless { }
    public class Ray : Shapeless { }
    public class Spline : Shapeless { }
    public class Xline : Shapeless { }
    public class DBPoint : Shapeless { }
    public class AttributeDefinition : Shapeless { }
    public class Dimension : Shapeless { }
    public class AlignedDimension : Dimension { }
    public class ArcDimension : Dimension { }
    public class DiametricDimension : Dimension { }
    public class LineAngularDimension2 : Dimension { }
    public class Point3AngularDimension : Dimension { }
    public class RadialDimension : Dimension { }
    public class RadialDimensionLarge : Dimension { }
    public class RotatedDimension : Dimension { }
    public class Face : Shapeless { }
    public class Image : Shapeless { }
    public class RasterImage : Image { }
    public class MLeader : Shapeless { }
    public class Mline : Shapeless { }
    public class PolyFaceMesh : Shapeless { }
    public class PolygonMesh : Shapeless { }
    public class Section : Shapeless { }
    public class Shape : Shapeless { }
    public class Solid : Shapeless { }
    public class SubDMesh : Shapeless { }
    public class Surface : Shapeless { }
    public class LoftedSurface : Surface { }
    public class PlaneSurface : Surface { }
    public class SweptSurface : Surface { }
}
