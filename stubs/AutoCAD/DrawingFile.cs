// Stand-in for AutoCAD's API: reads and writes the stand-in's text drawing file (one object a line, see stubs/README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Gis.Map.Constants;
using Autodesk.Gis.Map.ObjectData;
using ODTable = Autodesk.Gis.Map.ObjectData.Table;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class DrawingFile
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly string[] Entities = { "PLINE", "LINE", "CIRCLE", "TEXT", "MTEXT", "INSERT", "HATCH" };

        internal static void Read(Database db, string fileName)
        {
            var hatches = new List<KeyValuePair<Hatch, string[]>>();
            BlockTable bt = db.Get<BlockTable>(db.BlockTableId);
            LayerTable lt = db.Get<LayerTable>(db.LayerTableId);
            BlockTableRecord ms = db.Get<BlockTableRecord>(db.CurrentSpaceId);
            string[] lines = File.ReadAllLines(fileName);
            // New records take handles past every handle the file gives its entities.
            foreach (List<string> t in lines.Select(Tokens))
                if (t.Count > 2 && Entities.Contains(t[0])) db.Reserve(Convert.ToInt64(t[1], 16));
            foreach (string raw in lines)
            {
                List<string> t = Tokens(raw);
                if (t.Count == 0 || t[0].StartsWith("#")) continue;
                Color color = null;
                if (t[t.Count - 1].StartsWith("color="))
                {
                    color = ParseColor(t[t.Count - 1].Substring(6));
                    t.RemoveAt(t.Count - 1);
                }
                Entity ent = null;
                switch (t[0])
                {
                    case "LAYER":
                        var layer = lt.Has(t[1]) ? db.Get<LayerTableRecord>(lt[t[1]]) : db.Get<LayerTableRecord>(lt.Add(new LayerTableRecord { Name = t[1] }));
                        layer.IsOff = t.Contains("OFF");
                        layer.IsFrozen = t.Contains("FROZEN");
                        layer.IsLocked = t.Contains("LOCKED");
                        layer.IsHidden = t.Contains("HIDDEN");
                        int ci = t.IndexOf("COLOR");
                        if (ci > 0) layer.Color = ParseColor(t[ci + 1]);
                        break;
                    case "CURRENT":
                        db.Clayer = lt[t[1]];
                        break;
                    case "BLOCK":
                        bt.Add(new BlockTableRecord { Name = t[1] });
                        break;
                    case "PLINE":
                        var pl = new Polyline { Closed = t[3] == "CLOSED" };
                        foreach (string v in t.Skip(pl.Closed ? 4 : 3))
                        {
                            double[] n = Numbers(v);
                            pl.AddVertexAt(pl.NumberOfVertices, new Point2d(n[0], n[1]), n.Length > 2 ? n[2] : 0, 0, 0);
                        }
                        ent = pl;
                        break;
                    case "LINE":
                        ent = new Line(Point(t[3]), Point(t[4]));
                        break;
                    case "CIRCLE":
                        ent = new Circle(Point(t[3]), Vector3d.ZAxis, double.Parse(t[4], Inv));
                        break;
                    case "TEXT":
                        ent = new DBText { Position = Point(t[3]), Height = double.Parse(t[4], Inv), TextString = t[5] };
                        break;
                    case "MTEXT":
                        ent = new MText { Location = Point(t[3]), TextHeight = double.Parse(t[4], Inv), Contents = t[5] };
                        break;
                    case "INSERT":
                        ent = new BlockReference(Point(t[4]), bt[t[3]]);
                        break;
                    case "HATCH":
                        var hatch = new Hatch { Transparency = new Transparency(byte.Parse(t[3], Inv)), Associative = true };
                        hatch.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
                        hatches.Add(new KeyValuePair<Hatch, string[]>(hatch, t.Skip(4).ToArray()));
                        ent = hatch;
                        break;
                    case "XRECORD":
                        var xrecord = new Xrecord { Data = new ResultBuffer(t.Skip(2).Select(s => new TypedValue((int)DxfCode.Text, s)).ToArray()) };
                        db.Get<DBDictionary>(db.NamedObjectsDictionaryId).SetAt(t[1], xrecord);
                        break;
                    case "ODTABLE":
                        db.ObjectData.Define(t[1], t.Skip(2).Select(f => Tables.Field(f.Split(':')[0], f.Split(':')[1])));
                        break;
                    case "OD":
                        ODTable table = db.ObjectData[t[1]];
                        table.Attach(Convert.ToInt64(t[2], 16), t.Skip(3).Select((v, i) => Value(table.FieldDefinitions[i].Type, v)).ToArray());
                        break;
                    default:
                        throw new InvalidDataException("Unknown drawing line: " + raw);
                }
                if (ent == null) continue;
                ent.Layer = t[2];
                if (!lt.Has(t[2])) lt.Add(new LayerTableRecord { Name = t[2] });
                if (color != null) ent.Color = color;
                ms.Append(db.Add(ent, ms.ObjectId, Convert.ToInt64(t[1], 16)));
                if (ent is BlockReference br)
                    foreach (string pair in t.Skip(5))
                    {
                        int eq = pair.IndexOf('=');
                        br.AttributeCollection.AppendAttribute(new AttributeReference { Tag = pair.Substring(0, eq), TextString = Unquote(pair.Substring(eq + 1)), Position = br.Position });
                    }
            }
            foreach (var pair in hatches)
                pair.Key.AppendLoop(HatchLoopTypes.External, new ObjectIdCollection(pair.Value.Select(h => new ObjectId(db, Convert.ToInt64(h, 16))).ToArray()));
        }

        internal static void Write(Database db, string fileName)
        {
            var sb = new StringBuilder();
            foreach (ObjectId id in db.Get<LayerTable>(db.LayerTableId))
            {
                var l = db.Get<LayerTableRecord>(id);
                sb.Append("LAYER ").Append(l.Name).Append(l.IsOff ? " OFF" : "").Append(l.IsFrozen ? " FROZEN" : "")
                  .Append(l.IsLocked ? " LOCKED" : "").Append(l.IsHidden ? " HIDDEN" : "").Append(" COLOR ").Append(l.Color).AppendLine();
            }
            sb.Append("CURRENT ").AppendLine(db.Get<LayerTableRecord>(db.Clayer).Name);
            foreach (ObjectId id in db.Get<BlockTable>(db.BlockTableId))
                if (id != db.CurrentSpaceId) sb.Append("BLOCK ").AppendLine(db.Get<BlockTableRecord>(id).Name);
            foreach (ObjectId id in db.Get<BlockTableRecord>(db.CurrentSpaceId))
            {
                string line = Line(db.Get<Entity>(id));
                if (line != null) sb.AppendLine(line);
            }
            foreach (DBDictionaryEntry e in db.Get<DBDictionary>(db.NamedObjectsDictionaryId))
                if (db.objects[e.Value.handle] is Xrecord x && x.Data != null)
                    sb.Append("XRECORD ").Append(e.Key).AppendLine(string.Concat(x.Data.AsArray().Select(v => " " + Quote(Convert.ToString(v.Value, Inv)))));
            foreach (ODTable table in db.ObjectData.tables)
            {
                sb.Append("ODTABLE ").Append(table.Name).AppendLine(string.Concat(table.FieldDefinitions.Select(f =>
                    " " + f.Name + ":" + (f.Type == DataType.Integer ? "INT" : f.Type == DataType.Real ? "REAL" : f.Type == DataType.Point ? "POINT" : "CHAR"))));
                foreach (var pair in table.records)
                    if (db.objects.TryGetValue(pair.Key, out DBObject owner) && !owner.IsErased)
                        foreach (object[] values in pair.Value)
                            sb.Append("OD ").Append(table.Name).Append(' ').Append(pair.Key.ToString("X")).AppendLine(string.Concat(values.Select(v =>
                                " " + (v is Point3d p ? Format(p) : v is string s ? Quote(s) : Convert.ToString(v, Inv)))));
            }
            File.WriteAllText(fileName, sb.ToString());
        }

        private static string Line(Entity ent)
        {
            string head = " " + ent.Handle + " " + ent.Layer + " ";
            string line;
            switch (ent)
            {
                case Polyline pl:
                    line = "PLINE" + head + (pl.Closed ? "CLOSED " : "") + string.Join(" ", Enumerable.Range(0, pl.NumberOfVertices).Select(i =>
                        Format(pl.GetPoint2dAt(i)) + (pl.GetBulgeAt(i) != 0 ? "," + pl.GetBulgeAt(i).ToString("R", Inv) : "")));
                    break;
                case Line l: line = "LINE" + head + Format(l.StartPoint) + " " + Format(l.EndPoint); break;
                case Circle c: line = "CIRCLE" + head + Format(c.Center) + " " + c.Radius.ToString("R", Inv); break;
                case AttributeReference _: return null;
                case DBText t: line = "TEXT" + head + Format(t.Position) + " " + t.Height.ToString("R", Inv) + " " + Quote(t.TextString); break;
                case MText m: line = "MTEXT" + head + Format(m.Location) + " " + m.TextHeight.ToString("R", Inv) + " " + Quote(m.Contents); break;
                case BlockReference b:
                    line = "INSERT" + head + b.Name + " " + Format(b.Position) + string.Concat(b.AttributeCollection.Select(id =>
                    {
                        var a = (AttributeReference)ent.Database.objects[id.handle];
                        return " " + a.Tag + "=" + Quote(a.TextString);
                    }));
                    break;
                case Hatch h: line = "HATCH" + head + h.Transparency.Alpha + string.Concat(h.Boundary.Select(id => " " + id.Handle)); break;
                default: return null;
            }
            if (ent.Color.ColorMethod == ColorMethod.ByAci || ent.Color.ColorMethod == ColorMethod.ByColor) line += " color=" + ent.Color;
            return line;
        }

        private static object Value(DataType type, string s)
        {
            switch (type)
            {
                case DataType.Integer: return int.Parse(s, Inv);
                case DataType.Real: return double.Parse(s, Inv);
                case DataType.Point: return Point(s);
                default: return s;
            }
        }

        private static string Format(Point2d p) => p.X.ToString("R", Inv) + "," + p.Y.ToString("R", Inv);
        private static string Format(Point3d p) => Format(new Point2d(p.X, p.Y));
        private static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        private static string Unquote(string s) => s.StartsWith("\"") ? Tokens(s)[0] : s;
        private static double[] Numbers(string s) => s.Split(',').Select(x => double.Parse(x, Inv)).ToArray();

        private static Color ParseColor(string s)
        {
            double[] c = Numbers(s);
            return c.Length == 3 ? Color.FromRgb((byte)c[0], (byte)c[1], (byte)c[2]) : Color.FromColorIndex(ColorMethod.ByAci, (short)c[0]);
        }

        private static Point3d Point(string s)
        {
            double[] n = Numbers(s);
            return new Point3d(n[0], n[1], n.Length > 2 ? n[2] : 0);
        }

        /// <summary>Splits a line at spaces; a double-quoted part is one token, with \" and \\ inside.</summary>
        internal static List<string> Tokens(string line)
        {
            var tokens = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '\\' && i + 1 < line.Length) sb.Append(line[++i]);
                    else if (c == '"') quoted = false;
                    else sb.Append(c);
                }
                else if (c == '"') { quoted = true; any = true; }
                else if (char.IsWhiteSpace(c))
                {
                    if (any) tokens.Add(sb.ToString());
                    sb.Clear();
                    any = false;
                }
                else { sb.Append(c); any = true; }
            }
            if (any) tokens.Add(sb.ToString());
            return tokens;
        }
    }
}
