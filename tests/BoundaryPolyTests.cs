/*
 * Calls BoundaryPoly methods directly on a drawing opened by Cad.Open, whose input string answers
 * each prompt one line at a time. Each test then checks what was printed and the lines of the
 * saved drawing.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Host;
using LanvoTro.LANTANIA.Libraries.AutoCAD;
using Xunit;

namespace LANTANIA.Tests
{
    /// <summary>BoundaryPoly's calls, the drawing open in the stand-in and prompts answered on its command line.</summary>
    public class BoundaryPolyTests
    {
        private static string[] Saved(Autodesk.AutoCAD.ApplicationServices.Document doc)
        {
            // The saved drawing reads back as text lines, which the tests match by their leading
            // word, such as PLINE, LINE, CIRCLE or XRECORD.
            string path = Path.GetTempFileName();
            doc.Database.SaveAs(path, DwgVersion.Current);
            return File.ReadAllLines(path);
        }

        [Fact]
        public void BPolyCmdTestTracesTheSelectedLabels()
        {
            var doc = Cad.Open("lotes.dwg", "30 32\n");
            Assert.DoesNotContain("Error", Cad.Printed(() => new BoundaryPoly().BPolyCMD_Test()));
            string[] drawing = Saved(doc);
            // Only one red closed polyline covers the 0,0 to 50,30 rectangle. There are three
            // PLINE lines in all, and two lines on SMB_LOTES_ERROR that start at x 120.
            Assert.Contains(drawing, l => l.StartsWith("PLINE") && l.EndsWith(" SMB_LOTES CLOSED 0,0 50,0 50,30 0,30 color=1"));
            Assert.Equal(3, drawing.Count(l => l.StartsWith("PLINE")));
            Assert.Equal(2, drawing.Count(l => l.StartsWith("LINE") && l.Contains(" SMB_LOTES_ERROR 120,")));
            Assert.Contains("LAYER SMB_LOTES_ERROR COLOR 255,0,0", drawing);
        }

        [Fact]
        public void ChecarColisionTellsWhetherThePointIsInside()
        {
            // Point 5,8 lies inside the square 0,0 to 20,20, and the blank line ends the vertex
            // prompt. The square and a circle at its centre 10,10, which is (0+20)/2 on each axis,
            // are expected in the drawing.
            var doc = Cad.Open("lotes.dwg", "5,8\n0,0\n20,0\n20,20\n0,20\n\n");
            string printed = Cad.Printed(() => new BoundaryPoly().ChecarColision());
            Assert.EndsWith("Si lo contiene.", printed);
            string[] drawing = Saved(doc);
            Assert.Contains(drawing, l => l.StartsWith("PLINE") && l.Contains(" CLOSED 0,0 20,0 20,20 0,20"));
            Assert.Contains(drawing, l => l.StartsWith("CIRCLE") && l.Contains(" 10,10 "));

            // Reopening the drawing starts fresh, and 30,5 fails because its x of 30 is greater
            // than 20.
            Cad.Open("lotes.dwg", "30,5\n0,0\n20,0\n20,20\n0,20\n\n");
            Assert.EndsWith("No lo contiene.", Cad.Printed(() => new BoundaryPoly().ChecarColision()));
        }

        [Fact]
        public void ValidationFlagIsKeptInTheDrawing()
        {
            var doc = Cad.Open("lotes.dwg");
            var boundary = new BoundaryPoly();
            Assert.False(boundary.EnableValidation);
            Assert.EndsWith("True", Cad.Printed(() => boundary.AddFlag()));
            // A new BoundaryPoly reads True, so the flag is held in the drawing's XRECORD and not
            // in the object.
            Assert.True(new BoundaryPoly().EnableValidation);
            Assert.Contains("XRECORD Validation \"True\"", Saved(doc));
        }

        [Fact]
        public void NewBPolyCmdAddsTheBoundaryThroughTheHost()
        {
            var doc = Cad.Open("lotes.dwg");
            new BoundaryPoly().NewBPolyCMD(new Point3d(70, 15, 0));
            // NewBPolyCMD only queues the command. Execute with empty input still runs -BOUNDARY
            // because it drains doc.Pending before it reads input. Point 70,15 lies within the
            // 50..100 by 0..30 lot, which becomes a closed polyline on layer 0.
            string printed = Cad.Printed(() => Program.Execute(new StringReader("")));
            Assert.Contains("Command: -BOUNDARY", printed);
            Assert.Contains(Saved(doc), l => l.StartsWith("PLINE") && l.EndsWith(" 0 CLOSED 50,0 100,0 100,30 50,30"));
        }
    }
}
