/*
 * Runs xUnit facts against the library's drawing, layer, block, polyline, table and dictionary
 * helpers. Each fact first calls Doc(), then looks entities up by fixed handles and opens them for
 * read through small helpers. Handles 0x10 to 0x12 are cast as polylines, 0x13 serves as a hole
 * boundary, 0x20 is a text and 0x30 a block reference. The last fact checks that a transaction
 * wrapper discards its edits when its body throws.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Mio;
using Nameless.Libraries.HoukagoTeaTime.Mio.Entities;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.HoukagoTeaTime.MugiChan;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Shapes;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Structures;
using Nameless.Libraries.HoukagoTeaTime.Ritsu.Utility;
using Xunit;

namespace LANTANIA.Tests
{
    /// <summary>Mio and MugiChan: drawing, layers, blocks, polylines, tables, dictionaries and transactions.</summary>
    public class MioTests
    {
        /// <summary>
        /// ACI colour index 1; the drawing facts check that entities made with it report ColorIndex
        /// 1.
        /// </summary>
        private static readonly Color Red = Color.FromColorIndex(ColorMethod.ByAci, 1);

        private static Document Doc() => Cad.Open("biblioteca.dwg");
        /// <summary>
        /// Turns a numeric handle into an ObjectId with createIfNotFound set to false, so no id is
        /// made for a handle that is absent.
        /// </summary>
        private static ObjectId Id(Document doc, long handle) => doc.Database.GetObjectId(false, new Handle(handle), 0);
        private static T Get<T>(ObjectId id) where T : DBObject => (T)id.GetObject(OpenMode.ForRead);
        /// <summary>
        /// Pairs consecutive numbers into points, so (0,0,5,0) gives (0,0) and (5,0); integer
        /// division drops a trailing odd value.
        /// </summary>
        private static Point2dCollection Pts(params double[] xy) =>
            new Point2dCollection(Enumerable.Range(0, xy.Length / 2).Select(i => new Point2d(xy[2 * i], xy[2 * i + 1])).ToArray());

        [Fact]
        public void DrawerDrawsUpdatesAndErases()
        {
            Document doc = Doc();
            Line line = Get<Line>(Drawer.Line(new Point3d(0, 0, 0), new Point3d(3, 4, 0), Red));
            Assert.Equal(1, line.ColorIndex);
            ObjectIdCollection cross = Drawer.Cross(new Point3d(10, 10, 0), 2, Red);
            Line stroke = Get<Line>(cross[0]);
            // The first stroke of a cross of size 2 centred at (10,10) has its midpoint X at 10
            // and length 2, so the size is the full stroke length.
            Assert.Equal(10, (stroke.StartPoint.X + stroke.EndPoint.X) / 2, 9);
            Assert.Equal(2, stroke.StartPoint.GetDistanceTo(stroke.EndPoint), 9);
            // The first stroke of the cross drawn over polyline 0x10 is expected to start at the
            // origin.
            Assert.Equal(new Point3d(0, 0, 0), Get<Line>(Drawer.Cross(Get<Entity>(Id(doc, 0x10)), Red)[0]).StartPoint);
            // Both the circle and the empty text are appended, giving two ids for two inputs.
            ObjectIdCollection both = Drawer.Entities(new DBObjectCollection { new Circle(Point3d.Origin, Vector3d.ZAxis, 1), new DBText() }, Red);
            Assert.Equal(2, both.Count);

            // Four points whose last repeats the first become a closed polyline of three vertices,
            // so the repeated closing point is not stored.
            ObjectId polygon = Drawer.Polygon2D(new Region2D(Pts(0, 0, 5, 0, 5, 5, 0, 0)), Red);
            Assert.True(Get<Polyline>(polygon).Closed);
            Assert.Equal(3, Get<Polyline>(polygon).NumberOfVertices);
            // The layer argument places the polyline on LOTES, and the final false leaves it open.
            ObjectId open = Drawer.Geometry2D(new Geometry2D(Pts(0, 0, 1, 1)), Red, "LOTES", "", false);
            Assert.Equal("LOTES", Get<Polyline>(open).Layer);
            Assert.False(Get<Polyline>(open).Closed);

            // Without the extra flags, each vertex is labelled by letter, A then B.
            ObjectIdCollection letters = Drawer.GeometryVertices(new Geometry2D(Pts(0, 0, 1, 1)), 1, Red);
            Assert.Equal(new[] { "A", "B" }, letters.Cast<ObjectId>().Select(id => Get<DBText>(id).TextString).ToArray());
            // With both flags on, each label carries the vertex index and the formatted point,
            // such as "0 ( 0, 0 )", in the same form FormatPoint produces.
            ObjectIdCollection numbers = Drawer.GeometryVertices(new Geometry2D(Pts(0, 0, 1, 1)), 1, Red, true, true);
            Assert.Equal("0 ( 0, 0 )", Get<DBText>(numbers[0]).TextString);
            Assert.Contains("( 1, 1 )", numbers.Cast<ObjectId>().Select(id => Get<DBText>(id).TextString).Last());
            // A quadrilateral from corners (0,0) and (4,2) has four corners, so at least four
            // labels are expected.
            ObjectIdCollection corners = Drawer.QuadrilateralVertices(new Quadrilateral2D(new Point2d(0, 0), new Point2d(4, 2)), 1, Red, false, true);
            Assert.True(corners.Count >= 4);

            // A solid hatch bounded by polyline 0x10; the first argument becomes the transparency
            // alpha, 120.
            ObjectId hatch = Drawer.SolidHatch(120, Vector3d.ZAxis, Red, "", Id(doc, 0x10));
            Assert.Equal("SOLID", Get<Hatch>(hatch).PatternName);
            Assert.Equal(120, Get<Hatch>(hatch).Transparency.Alpha);

            // Replaces the geometry of polyline 0x10 with three points and returns a polyline
            // whose third vertex is now (2,2).
            ObjectId refreshed = Drawer.RefreshGeometry2D(Id(doc, 0x10), new Geometry2D(Pts(0, 0, 2, 0, 2, 2)), Red);
            Assert.Equal(new Point2d(2, 2), Get<Polyline>(refreshed).GetPoint2dAt(2));
            Drawer.UpdateTextValue(Id(doc, 0x20), "dos");
            Assert.Equal("dos", Get<DBText>(Id(doc, 0x20)).TextString);
            Drawer.ChangeColor(Id(doc, 0x20), Color.FromColorIndex(ColorMethod.ByAci, 5));
            Assert.Equal(5, Get<DBText>(Id(doc, 0x20)).ColorIndex);
            // line's id is passed twice, yet the call succeeds and both entities end up erased, so
            // a repeated id is accepted.
            Drawer.Erase(Id(doc, 0x20), line.ObjectId, line.ObjectId);
            Assert.True(Id(doc, 0x20).IsErased && line.ObjectId.IsErased);
        }

        [Fact]
        public void AutoCADLayerCreatesListsAndSetsStatus()
        {
            Document doc = Doc();
            var nueva = new AutoCADLayer("NUEVA");
            // Building a layer with an existing name gives the same Id, so the layer is reused and
            // no second one is added.
            Assert.Equal(nueva.Id, new AutoCADLayer("NUEVA").Id);
            // LOTES already exists in the drawing with colour index 3.
            Assert.Equal(3, new AutoCADLayer("LOTES").LayerColor.ColorIndex);
            // Layers are listed in table order: the three existing ones, then NUEVA created above.
            Assert.Equal(new[] { "0", "LOTES", "OCULTA", "NUEVA" }, AutoCADLayer.ListLayers());
            AutoCADLayer.SetCurrentLayer(nueva);
            Assert.Equal("NUEVA", AutoCADLayer.GetCurrentLayer().LayerName);

            var names = new List<string> { "LOTES" };
            // Freeze, hide and lock are set by separate calls, each over a list of layer names.
            AutoCADLayer.UpdateFreezeStatus(names, true);
            AutoCADLayer.UpdateHiddenStatus(names, true);
            AutoCADLayer.UpdateLockStatus(names, true);
            LayerStatus status = AutoCADLayer.GetLayerStatus("LOTES");
            // Hiding is tracked apart from turning off: LOTES is hidden, but IsOff stays false.
            Assert.True(status.IsFrozen && status.IsHidden && status.IsLocked && !status.IsOff);
            // Functional() clears freeze and lock on both layers in one call.
            AutoCADLayer.UpdateStatus(new List<string> { "LOTES", "OCULTA" }, LayerStatus.Functional());
            Assert.False(AutoCADLayer.GetLayerStatus("OCULTA").IsFrozen || AutoCADLayer.GetLayerStatus("LOTES").IsLocked);
            // Setting only IsOff in the new status is enough to turn OCULTA off.
            AutoCADLayer.SetLayerStatus("OCULTA", new LayerStatus { IsOff = true });
            Assert.True(AutoCADLayer.GetLayerStatus("OCULTA").IsOff);

            // Moves text 0x20 to NUEVA by passing the layer object, not its name.
            AutoCADLayer.UpdateLayer(new ObjectIdCollection { Id(doc, 0x20) }, nueva);
            Assert.Equal("NUEVA", Get<DBText>(Id(doc, 0x20)).Layer);
            var error = Assert.Throws<RomioException>(() => new AutoCADLayer(""));
            // The message and the inner message are joined, so the check passes whichever of the
            // two carries the text.
            Assert.Contains("Name for new layer can not be Empty or Null", error.Message + error.InnerException?.Message);
        }

        [Fact]
        public void AutoCADBlockReferenceReadsAndInsertsBlocks()
        {
            Document doc = Doc();
            ObjectId puerta = Id(doc, 0x30);
            // Attribute tags match exactly by default: the upper-case tag finds A-12, while the
            // lower-case one finds nothing and yields an empty string instead of throwing.
            Assert.Equal("A-12", AutoCADBlockReference.GetAttributeValue(puerta, "NO_PARTE"));
            Assert.Equal("", AutoCADBlockReference.GetAttributeValue(puerta, "no_parte"));
            // CaseNotSensitive lets the lower-case tag match; Like matches a partial tag, so "LOR"
            // finds the value rojo.
            Assert.Equal("A-12", AutoCADBlockReference.GetAttributeValue(puerta, "no_parte", AttributeNameSpecs.CaseNotSensitive));
            Assert.Equal("rojo", AutoCADBlockReference.GetAttributeValue(puerta, "LOR", AttributeNameSpecs.Like));
            // Returns the first attribute value, which matches the NO_PARTE value A-12.
            Assert.Equal("A-12", AutoCADBlockReference.ExtractFirstValue(puerta));
            Assert.True(AutoCADBlockReference.BlockRecordExists("PUERTA"));

            AutoCADBlockReference.InsertBlockReference(new Point3d(1, 2, 0), "PUERTA");
            // Inserting a block not defined in the drawing reads its definition from bloque.dwg,
            // after which CIRCULO exists as a block record.
            AutoCADBlockReference.InsertBlockReference(new Point3d(3, 4, 0), "CIRCULO", new FileInfo(Cad.Drawing("bloque.dwg")));
            Assert.True(AutoCADBlockReference.BlockRecordExists("CIRCULO"));
            // Reads every entity of the current space and keeps only the block references, in
            // database order.
            var inserts = Summoner.Entities(new ObjectIdCollection(((BlockTableRecord)doc.Database.CurrentSpaceId.GetObject(OpenMode.ForRead)).Cast<ObjectId>().ToArray())).OfType<BlockReference>();
            // The drawing's own PUERTA reference comes first, then the two inserted here in call
            // order.
            Assert.Equal(new[] { "PUERTA", "PUERTA", "CIRCULO" }, inserts.Select(b => b.Name).ToArray());
            // CIRCULO was inserted at (3,4), and its extents start at (-2,-1), five units left of
            // and below that point.
            Assert.Equal(new Point3d(-2, -1, 0), inserts.Last().GeometricExtents.MinPoint);

            // A block name that is neither defined nor backed by a file raises RomioException.
            var missing = Assert.Throws<RomioException>(() => AutoCADBlockReference.InsertBlockReference(Point3d.Origin, "VENTANA"));
            Assert.Equal("Can not find '{0}' block or '{1}'", missing.InnerException.Message);
            // A source file that does not exist raises RomioException with its own message.
            var noFile = Assert.Throws<RomioException>(() => AutoCADBlockReference.InsertBlockReference(Point3d.Origin, "X", new FileInfo("no.dwg")));
            Assert.Equal("Can not find '{0}'", noFile.Message);
        }

        [Fact]
        public void PolylinesCloseFlipFlattenAndBecomeRegions()
        {
            Document doc = Doc();
            Polyline square = Get<Polyline>(Id(doc, 0x10));
            // The square has a positive signed area of 100, which counter-clockwise order gives.
            Assert.Equal(100, AutoCADPolyline.SignedArea(square));
            Assert.Equal(ClockwiseDirection.CCW, Tools2D.CheckClockwiseDirection(square));
            // Reversing the vertex order makes the former last vertex, (0,10), the first and turns
            // the order clockwise.
            ConvertGeometry.FlipPolyline(square, true);
            Assert.Equal(new Point2d(0, 10), square.GetPoint2dAt(0));
            Assert.Equal(ClockwiseDirection.Clockwise, Tools2D.CheckClockwiseDirection(square));
            // This overload takes a target direction instead of a flag and leaves the square
            // counter-clockwise.
            ConvertGeometry.FlipPolyline(square, ClockwiseDirection.CCW);
            Assert.Equal(ClockwiseDirection.CCW, Tools2D.CheckClockwiseDirection(square));

            Polyline arc = Get<Polyline>(Id(doc, 0x11));
            // Reversing an arc segment negates its bulge; -1 is a half circle turning clockwise.
            // The second flip restores the original order before closing.
            ConvertGeometry.FlipPolyline(arc, false);
            Assert.Equal(-1, arc.GetBulgeAt(0));
            ConvertGeometry.FlipPolyline(arc, false);
            AutoCADPolyline.ClosePolyline(arc.ObjectId);
            Assert.True(arc.Closed);
            // Both overloads flatten the closed arc polyline into straight pieces, and the result
            // has more than three vertices because the arc is split.
            Assert.True(ConvertGeometry.TryConvertToGeometry2D(out Geometry2D flat, arc, 0.05, 5));
            Assert.True(ConvertGeometry.TryConvertToGeometry2D(out flat, arc, 5));
            Assert.True(flat.VertexCollection.Count > 3);
            // EditPolyline writes the flattened vertices back, so the vertex count matches the
            // Geometry2D result and the bulges become 0.
            ConvertGeometry.EditPolyline(arc, true, 0.05, 5);
            Assert.Equal(flat.VertexCollection.Count, arc.NumberOfVertices);
            Assert.Equal(0, arc.GetBulgeAt(1));

            // Polyline 0x12 converts to a Region of area 1600.
            Assert.True(ConvertGeometry.TryConvertToRegion(out Region region, Get<Polyline>(Id(doc, 0x12))));
            Assert.Equal(1600, region.Area);
            // A 10 by 10 square built from bare points gives area 100.
            ConvertGeometry.ToRegion(out Region small, Pts(10, 10, 20, 10, 20, 20, 10, 20));
            Assert.Equal(100, small.Area);
            // Subtracting the region of boundary 0x13 leaves 1500, so the hole has area 100.
            ConvertGeometry.ToHollowedRegion(region, new ObjectIdCollection { Id(doc, 0x13) }, out Region hollow);
            Assert.Equal(1500, hollow.Area);
            // The centroid of the hollowed region is checked to six decimals on both axes.
            Point3d centroid = PointTools.GetRegionCentroid(hollow);
            Assert.Equal(20 + 1.0 / 3, centroid.X, 6);
            Assert.Equal(20 + 1.0 / 3, centroid.Y, 6);
        }

        [Fact]
        public void AutoCADTableDrawsAMorriganTable()
        {
            Document doc = Doc();
            // Title first, then the column names; each row holds one value per column.
            var data = new Nameless.Libraries.Morrigan.Structures.Table("Lotes", "Lote", "Area");
            data.AddRow("1", "250");
            var titled = new AutoCADTable(data);
            // RefreshData fills the Table entity from the data, so the cell reads below come after
            // it.
            titled.RefreshData();
            // With a title, row 0 holds the title, row 1 the column names and row 2 the first data
            // row, so Area's 250 sits at [2,1].
            Assert.Equal("Lotes", titled.Entity.Cells[0, 0].TextString);
            Assert.Equal("250", titled.Entity.Cells[2, 1].TextString);
            // Draws at the origin; the stored Table is read back by its id to confirm the
            // position.
            titled.Draw(new Point3d(0, 0, 0), "");
            Assert.Equal(new Point3d(0, 0, 0), Get<Table>(titled.Entity.ObjectId).Position);
            // Passing false drops the title row: the column names move to row 0, and the table has
            // two rows in all.
            var plain = new AutoCADTable(data, false);
            plain.RefreshData();
            Assert.Equal("Lote", plain.Entity.Cells[0, 0].TextString);
            Assert.Equal(2, plain.Entity.NumRows);
        }

        [Fact]
        public void DManagerKeepsDictionariesXRecordsAndXData()
        {
            Document doc = Doc();
            // Adds dictionary LANTANIA under the named object dictionary and returns its id for
            // use as a parent.
            ObjectId dictionary = DManager.AddDictionary("LANTANIA", DManager.AutoCADNOD);
            Assert.True(DManager.DictionaryExist("LANTANIA", DManager.AutoCADNOD));
            // Creates an XRecord named Lotes inside the new dictionary; its text values are later
            // read back by name.
            ObjectId xrecord = DManager.AddXRecord("Lotes", dictionary);
            Cad.Printed(() => DManager.AddTextTypedValue(xrecord, "a", "b"));
            Assert.Equal(new[] { "a", "b" }, DManager.ExtractTextTypedValues(DManager.ExtractXRecord("Lotes", dictionary)));
            // Stores group code 70 with values 5 and 6. The record then holds only these two, so
            // this call replaces the earlier text values rather than appending.
            Cad.Printed(() => DManager.AddTypedValue(xrecord, 70, 5, 6));
            Assert.Equal(new object[] { 5, 6 }, ((Xrecord)xrecord.GetObject(OpenMode.ForRead)).Data.AsArray().Select(v => v.Value).ToArray());
            // The dictionary holds exactly one XRecord, Lotes.
            Assert.Single(DManager.ExtractXRecords(dictionary));
            Assert.True(DManager.RemoveXRecord("Lotes", dictionary));
            Assert.False(DManager.XRecordExist("Lotes", dictionary));
            Assert.True(DManager.RemoveDictionary("LANTANIA", DManager.AutoCADNOD));
            Assert.False(DManager.DictionaryExist("LANTANIA", DManager.AutoCADNOD));

            ObjectId text = Id(doc, 0x20);
            // XData is stored under the application name LANTANIA, and ExtractXData returns that
            // name ahead of the values.
            Cad.Printed(() => DManager.AddXDataTextTypedValue(text, "LANTANIA", "uno", "dos"));
            Assert.Equal(new object[] { "LANTANIA", "uno", "dos" }, DManager.ExtractXData(text).ToArray());
            // 1070 is the DXF group code for a 16-bit integer, hence the short 7. The new name and
            // value follow the earlier ones instead of replacing them.
            Cad.Printed(() => DManager.AddXDataTypedValue(text, 1070, "OTRA", (short)7));
            Assert.Equal(new object[] { "LANTANIA", "uno", "dos", "OTRA", (short)7 }, DManager.ExtractXData(text).ToArray());

            // An extension dictionary is created on the text, checked, then destroyed; afterwards
            // it is no longer valid.
            Cad.Printed(() => DManager.CreateExtensionDictionary(text));
            Assert.True(DManager.ExtensionDictionaryIsValid(text));
            Cad.Printed(() => Assert.True(DManager.DestroyExtensionDictionary(text)));
            Assert.False(DManager.ExtensionDictionaryIsValid(text));

            // '<' is not allowed in a dictionary key, so the check fails and AddDictionary throws
            // KorgTritonException.
            Assert.False(DManager.IsDictionaryKeyIsValid("a<b"));
            Assert.Throws<KorgTritonException>(() => DManager.AddDictionary("a<b", DManager.AutoCADNOD));
        }

        [Fact]
        public void CasterSummonerFinderEntityDataUpdaterAndTransactionMoment()
        {
            Document doc = Doc();
            ObjectId square = Id(doc, 0x10);
            // Looking up handle 0x10 through Summoner gives the same id as the database lookup.
            Assert.Equal(square, Summoner.Object_Id(new Handle(0x10)));
            Entity ent = Summoner.Entity(square);
            Assert.IsType<Polyline>(Caster.Cast<Polyline>(ent));
            // TryCast reports by return value: the square opens as a Polyline but not as a DBText.
            Assert.True(Caster.TryCast(square, out Polyline pl));
            Assert.False(Caster.TryCast(square, out DBText notText));
            // Both ids point to polylines, so both pass the type filter.
            Assert.Equal(2, Summoner.Entities<Polyline>(new ObjectIdCollection { square, Id(doc, 0x11) }).Count);
            // Model space is the current space of this drawing, so its record id equals
            // CurrentSpaceId.
            Assert.Equal(doc.Database.CurrentSpaceId, Finder.BlockTableRecordNameId(BlockTableRecord.ModelSpace));

            var data = new EntityData(ent);
            // EnityEnumerator classifies the entity, and HandleValue is the numeric handle 0x10.
            Assert.Equal(EntityType.Polyline, data.EnityEnumerator);
            Assert.Equal(0x10, data.HandleValue);
            // GetEntityType maps the enum value back to its .NET type.
            Assert.Equal(typeof(Hatch), EntityData.GetEntityType(EntityType.Hatch));

            // Elevation moves the text's position to Z = 7.
            new EntityUpdater(Summoner.Entity(Id(doc, 0x20))).Elevation(7);
            Assert.Equal(7, Get<DBText>(Id(doc, 0x20)).Position.Z);

            // The body opens the square for write and moves its first vertex before it throws, so
            // the edit happens inside the transaction ahead of the failure.
            var failing = new TransactionMoment<object, EmptyMio>((d, tr, args) =>
            {
                ((Polyline)square.GetObject(OpenMode.ForWrite)).SetPointAt(0, new Point2d(-5, -5));
                throw new System.InvalidOperationException("falla");
            }, "No se pudo");
            // Run wraps the failure in a RomioException carrying the message given at
            // construction.
            var error = Assert.Throws<RomioException>(() => failing.Run());
            Assert.Equal("No se pudo", error.Message);
            // The first vertex is back at (0,0), so the transaction's changes were discarded when
            // the body threw.
            Assert.Equal(new Point2d(0, 0), Get<Polyline>(square).GetPoint2dAt(0));
        }
    }
}
