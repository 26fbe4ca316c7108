/*
 * Runs each plug-in command through the host with Cad.Run, which opens a test drawing, loads the
 * plug-in, feeds the command string as the command line, and returns the printed text along with
 * the saved drawing's lines. Assertions pick single lines by their leading words: an OD line gives
 * the table, the entity handle and the field values in quotes, and a HATCH line ends with its
 * layer and colour. The last two tests call the host's Open, Load, Instance and Execute, and the
 * public helpers, directly.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Host;
using LanvoTro.LANTANIA;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Xunit;

namespace LANTANIA.Tests
{
    /// <summary>The plug-in's commands, run through the host on a drawing with a command file.</summary>
    public class CommandsTests
    {
        /// <summary>
        /// These are the layer states captura.dwg starts with, and commands run on it must leave
        /// them as they were. Cad.Line uses SingleOrDefault, so a duplicated LAYER line would throw
        /// instead of comparing.
        /// </summary>
        private static void LayersAsBefore(string[] drawing)
        {
            Assert.Equal("LAYER CALLES FROZEN LOCKED COLOR 7", Cad.Line(drawing, "LAYER CALLES"));
            Assert.Equal("LAYER COTAS OFF COLOR 7", Cad.Line(drawing, "LAYER COTAS"));
            Assert.Equal("LAYER SMB_CUV COLOR 7", Cad.Line(drawing, "LAYER SMB_CUV"));
            Assert.Equal("CURRENT 0", Cad.Line(drawing, "CURRENT"));
        }

        [Fact]
        public void ActualizaCuvManualWritesThePickedTexts()
        {
            // The command runs three times. Picking 20 fails because it is not on
            // SMB_CONSTRUCCIONES. Picking 40 with texts 30 and 50 fills its first two fields.
            // Picking 41 with 11 and 51 leaves its record empty.
            string printed = Cad.Run("captura.dwg", "ACTUALIZA_CUV_MANUAL\n20\nACTUALIZA_CUV_MANUAL\n40\n30 50\nACTUALIZA_CUV_MANUAL\n41\n11 51\n", out string[] drawing);
            Assert.Contains("Error: Esa polilinea no es de la capa SMB_CONSTRUCCIONES", printed);
            Assert.Contains("Campo: CUV -> Valor: CUV-001", printed);
            Assert.Equal("OD SMB_CONSTRUCCIONES 40 \"CUV-001\" \"1\" \"\"", Cad.Line(drawing, "OD SMB_CONSTRUCCIONES 40"));
            Assert.Equal("OD SMB_CONSTRUCCIONES 41 \"\" \"\" \"\"", Cad.Line(drawing, "OD SMB_CONSTRUCCIONES 41"));
        }

        [Fact]
        public void ActualizaCuvWritesTheCrossingTextsAndShowsTheStatus()
        {
            // Entity 41 gets CUV-002 and a status hatch with colour 1. Entity 43 has no OD table
            // attached, so only the error is printed.
            string printed = Cad.Run("captura.dwg", "ACTUALIZA_CUV\n41\nACTUALIZA_CUV\n43\n", out string[] drawing);
            Assert.Equal("OD SMB_CONSTRUCCIONES 41 \"CUV-002\" \"\" \"\"", Cad.Line(drawing, "OD SMB_CONSTRUCCIONES 41"));
            Assert.Contains(drawing, l => l.StartsWith("HATCH") && l.EndsWith("SMB_CONSTRUCCIONES_STATUS 120 41 color=1"));
            Assert.Contains("Error: Object Data Table is not attached to Element: SMB_CONSTRUCCIONES.", printed);
        }

        [Fact]
        public void CrearLotesTracesEachLabelAndCrossesOutTheOutsideOne()
        {
            // Two of the three labels succeed. The XRECORD stores handle|flag for each label, and
            // 50|0 is the failed one, crossed out by two LINEs on SMB_LOTES_ERROR.
            string printed = Cad.Run("lotes.dwg", "CREAR_LOTES\n", out string[] drawing);
            Assert.Contains("Total de elementos procesados exitosamente : 2, de un total de 3.", printed);
            Assert.Contains("PLINE 20 SMB_LOTES_DESARROLLADOR CLOSED 0,0 50,0 50,30 0,30", drawing);
            Assert.Equal(2, drawing.Count(l => l.StartsWith("PLINE") && l.Contains(" SMB_LOTES CLOSED")));
            Assert.Equal(2, drawing.Count(l => l.StartsWith("LINE") && l.Contains(" SMB_LOTES_ERROR 120,")));
            Assert.Contains("XRECORD HandleDbTextLotes \"48|1\" \"49|1\" \"50|0\"", drawing);
            Assert.Contains("LAYER CALLES FROZEN COLOR 7", drawing);
        }

        [Fact]
        public void CapturaNumsManzanasNumbersTheBlockAndItsLots()
        {
            // ALL answers the selection. Block 10 gets number 7, and block 12 stays empty and gets
            // a colour 202 status hatch. Lot 21 receives 7 in its second field. The hatch with
            // handle 60 is no longer written, so Cad.Line returns null.
            string printed = Cad.Run("captura.dwg", "CAPTURA_NUMS_MANZANAS\nALL\n", out string[] drawing);
            Assert.Contains("Total de elementos procesados exitosamente : 1, de un total de 2.", printed);
            Assert.Equal("OD SMB_MANZANAS 10 \"7\"", Cad.Line(drawing, "OD SMB_MANZANAS 10"));
            Assert.Equal("OD SMB_MANZANAS 12 \"\"", Cad.Line(drawing, "OD SMB_MANZANAS 12"));
            Assert.Equal("OD SMB_LOTES 21 \"\" \"7\"", Cad.Line(drawing, "OD SMB_LOTES 21"));
            Assert.Null(Cad.Line(drawing, "HATCH 60"));
            Assert.Contains(drawing, l => l.StartsWith("HATCH") && l.EndsWith("SMB_MANZANAS_STATUS 120 12 color=202"));
            LayersAsBefore(drawing);
        }

        [Fact]
        public void CapturaNumsLotesNumbersTheLotsAndTheirBuildings()
        {
            // Buildings 40 and 41 get 1 and 2 with block 7, while 42 is left empty. Hatch 61 is
            // gone. Polyline 21 is saved with its vertices in the same reversed order that
            // FlipPolyline produces.
            string printed = Cad.Run("captura.dwg", "CAPTURA_NUMS_LOTES\n20 21\n", out string[] drawing);
            Assert.Contains("Total de elementos procesados exitosamente : 2, de un total de 2.", printed);
            Assert.Equal("OD SMB_LOTES 21 \"2\" \"7\"", Cad.Line(drawing, "OD SMB_LOTES 21"));
            Assert.Equal("OD SMB_CONSTRUCCIONES 40 \"\" \"1\" \"7\"", Cad.Line(drawing, "OD SMB_CONSTRUCCIONES 40"));
            Assert.Equal("OD SMB_CONSTRUCCIONES 41 \"\" \"2\" \"7\"", Cad.Line(drawing, "OD SMB_CONSTRUCCIONES 41"));
            Assert.Equal("OD SMB_CONSTRUCCIONES 42 \"\" \"\" \"\"", Cad.Line(drawing, "OD SMB_CONSTRUCCIONES 42"));
            Assert.Null(Cad.Line(drawing, "HATCH 61"));
            Assert.Equal("PLINE 21 SMB_LOTES CLOSED 100,0 100,30 50,30 50,0", Cad.Line(drawing, "PLINE 21"));
            LayersAsBefore(drawing);
        }

        [Fact]
        public void CapturaNumsLotesVvNumbersTheBuildingsOnLevelLayers()
        {
            // The VV variant numbers building 42 and leaves 40 empty, the reverse of the previous
            // test.
            Cad.Run("captura.dwg", "CAPTURA_NUMS_LOTES_VV\n20\n", out string[] drawing);
            Assert.Equal("OD SMB_CONSTRUCCIONES 42 \"\" \"1\" \"7\"", Cad.Line(drawing, "OD SMB_CONSTRUCCIONES 42"));
            Assert.Equal("OD SMB_CONSTRUCCIONES 40 \"\" \"\" \"\"", Cad.Line(drawing, "OD SMB_CONSTRUCCIONES 40"));
            LayersAsBefore(drawing);
        }

        [Fact]
        public void ActualizaLoteNumbersTheSelectedLots()
        {
            // Lot 20 gets 1 and block 7 plus a status hatch with colour 3, and the current layer
            // is 0 again afterwards.
            string printed = Cad.Run("captura.dwg", "ACTUALIZA_LOTE\n20\n", out string[] drawing);
            Assert.Equal("OD SMB_LOTES 20 \"1\" \"7\"", Cad.Line(drawing, "OD SMB_LOTES 20"));
            Assert.Contains(drawing, l => l.StartsWith("HATCH") && l.EndsWith("SMB_LOTES_STATUS 120 20 color=3"));
            Assert.Equal("CURRENT 0", Cad.Line(drawing, "CURRENT"));
        }

        [Fact]
        public void CapturaCuvsReadsTheCuvOfEachBuilding()
        {
            // Of three buildings, 43 has no OD table, so 2 of 3 succeed. Building 40 gets CUV-001,
            // and 41 gets a colour 3 hatch.
            string printed = Cad.Run("captura.dwg", "CAPTURA_CUVS\nALL\n", out string[] drawing);
            Assert.Contains("Error: Object Data Table is not attached to Element: SMB_CONSTRUCCIONES.", printed);
            Assert.Contains("Total de elementos procesados exitosamente : 2, de un total de 3.", printed);
            Assert.Equal("OD SMB_CONSTRUCCIONES 40 \"CUV-001\" \"\" \"\"", Cad.Line(drawing, "OD SMB_CONSTRUCCIONES 40"));
            Assert.Contains(drawing, l => l.StartsWith("HATCH") && l.EndsWith("SMB_CONSTRUCCIONES_STATUS 120 41 color=3"));
            LayersAsBefore(drawing);
        }

        [Fact]
        public void CapturaCuvsVvReadsTheCuvOnLevelLayers()
        {
            // Only building 42 is counted, and its hatch goes on the _PB status layer.
            string printed = Cad.Run("captura.dwg", "CAPTURA_CUVS_VV\nALL\n", out string[] drawing);
            Assert.Contains("Total de elementos procesados exitosamente : 1, de un total de 1.", printed);
            Assert.Equal("OD SMB_CONSTRUCCIONES 42 \"CUV-9\" \"\" \"\"", Cad.Line(drawing, "OD SMB_CONSTRUCCIONES 42"));
            Assert.Contains(drawing, l => l.StartsWith("HATCH") && l.EndsWith("SMB_CONSTRUCCIONES_STATUS_PB 120 42 color=3"));
            LayersAsBefore(drawing);
        }

        [Fact]
        public void ChainedCommandsReachEveryOutlineThroughZoom()
        {
            // The chained commands leave the same OD values as the single-command tests above.
            string printed = Cad.Run("captura.dwg", "4MANZANAS\n4LOTES\n4CUVS\n", out string[] drawing);
            Assert.Equal("OD SMB_MANZANAS 10 \"7\"", Cad.Line(drawing, "OD SMB_MANZANAS 10"));
            Assert.Equal("OD SMB_LOTES 20 \"1\" \"7\"", Cad.Line(drawing, "OD SMB_LOTES 20"));
            Assert.Equal("OD SMB_CONSTRUCCIONES 41 \"CUV-002\" \"\" \"\"", Cad.Line(drawing, "OD SMB_CONSTRUCCIONES 41"));

            Document doc = Program.Open(Cad.Drawing("captura.dwg"));
            Program.Load(new[] { Cad.PlugIn });
            // Program.Instance returns the document's single Commands object, the same one the
            // host invokes instance commands on.
            var commands = (Commands)Program.Instance(typeof(Commands));
            commands.DetectaMANZANAS();
            // Each Detecta call queues text on the document. Execute with empty input then runs
            // only what was queued, and it drains doc.Pending again after each command, so
            // anything a command queues runs next.
            printed = Cad.Printed(() => Program.Execute(new System.IO.StringReader("")));
            commands.DetectaLOTES();
            printed += Cad.Printed(() => Program.Execute(new System.IO.StringReader("")));
            commands.DetectaCUVS();
            printed += Cad.Printed(() => Program.Execute(new System.IO.StringReader("REGEN\n")));
            // Each step prints ZOOM, then the command, then ZOOM again. REGEN comes from the input
            // and is last because queued lines are read first. Substring(9) removes "Command: ".
            Assert.Equal(new[] { "ZOOM", "4MANZANAS", "ZOOM", "ZOOM", "4LOTES", "ZOOM", "ZOOM", "4CUVS", "ZOOM", "REGEN" },
                printed.Split('\n').Where(l => l.StartsWith("Command: ")).Select(l => l.Substring(9).Trim()).ToArray());
            var odTables = Autodesk.Gis.Map.HostMapApplicationServices.Application.Projects.GetProject(doc).ODTables;
            // Handle 0x40 is the entity whose saved lines read 40, since handles print in hex. Its
            // first OD field is read through the Map API, not from a saved file.
            using (var records = odTables["SMB_CONSTRUCCIONES"].GetObjectTableRecords(0, doc.Database.GetObjectId(false, new Handle(0x40), 0), Autodesk.Gis.Map.Constants.OpenMode.OpenForRead, false))
                Assert.Equal("CUV-001", records.First()[0].StrValue);
        }

        [Fact]
        public void FlipPolylineReversesTheVertices()
        {
            string printed = Cad.Run("captura.dwg", "FlipPolyline\n21\n", out string[] drawing);
            // Polyline 21 starts at 50,0 and 50,30. After the flip its order is CCW and starts at
            // 100,0, and the saved vertices run 100,0 100,30 50,30 50,0.
            Assert.Contains("Puntos en orden inicial:\n( 50, 0, 0 )\n( 50, 30, 0 )", printed);
            Assert.Contains("Sentido: CCW, Nuevo orden de puntos:\n( 100, 0, 0 )\n( 100, 30, 0 )", printed);
            Assert.Equal("PLINE 21 SMB_LOTES CLOSED 100,0 100,30 50,30 50,0", Cad.Line(drawing, "PLINE 21"));
        }

        [Fact]
        public void PublicHelpersSaveAndRestoreLayersRecolourAndSelect()
        {
            Document doc = Cad.Open("captura.dwg");
            var layers = new List<string> { "CALLES", "COTAS" };
            var state = new Dictionary<string, LayerStatus>();
            // ReadStatus records the layers' states, AutoCADLayer.UpdateStatus switches them to
            // Functional, and Commands.UpdateStatus restores what was recorded. CALLES ends up
            // frozen and locked again but not off.
            Commands.ReadStatus(layers, state);
            Nameless.Libraries.HoukagoTeaTime.Mio.Entities.AutoCADLayer.UpdateStatus(layers, LayerStatus.Functional());
            Commands.UpdateStatus(layers, state);
            Assert.True(state["CALLES"].IsFrozen && state["CALLES"].IsLocked && state["COTAS"].IsOff);
            var calles = (LayerTableRecord)((LayerTable)doc.Database.LayerTableId.GetObject(OpenMode.ForRead))["CALLES"].GetObject(OpenMode.ForRead);
            Assert.True(calles.IsFrozen && calles.IsLocked && !calles.IsOff);

            ObjectId hatch = doc.Database.GetObjectId(false, new Handle(0x60), 0);
            // Handle 0x60 is a Hatch in captura.dwg, and UpdateColor sets it to ACI colour 3.
            Commands.UpdateColor(hatch, Color.FromColorIndex(ColorMethod.ByAci, 3));
            Assert.Equal(3, ((Hatch)hatch.GetObject(OpenMode.ForRead)).ColorIndex);

            // The square from 5,5 to 40,26 crosses texts 30, 50 and 52, which come back as hex
            // handle strings in that order. With no circle crossing it, the method returns false
            // and an empty collection.
            var square = new Point3dCollection(new[] { new Point3d(5, 5, 0), new Point3d(40, 5, 0), new Point3d(40, 26, 0), new Point3d(5, 26, 0) });
            Assert.True(Commands.MySelectByCrossingPolygon<DBText>(square, out ObjectIdCollection ids));
            Assert.Equal(new[] { "30", "50", "52" }, ids.Cast<ObjectId>().Select(id => id.Handle.ToString()).ToArray());
            Assert.False(Commands.MySelectByCrossingPolygon<Circle>(square, out ids));
            Assert.Empty(ids);
        }
    }
}
