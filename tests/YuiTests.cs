/*
 * Checks prompted picks, polygon, window and filter selections, and zoom. In the first fact, the
 * answer string passed to Cad.Open lines up with the prompts in order, as the handles 20 and 50
 * and the point (5,6) asserted there show. Results are compared by handle.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Nameless.Libraries.HoukagoTeaTime.Exceptions;
using Nameless.Libraries.HoukagoTeaTime.Mio.Structures;
using Nameless.Libraries.HoukagoTeaTime.Yui;
using Nameless.Libraries.HoukagoTeaTime.Yui.Structures;
using Xunit;

namespace LANTANIA.Tests
{
    /// <summary>Yui's selections, zoom and filters on a drawing with objects on frozen and off layers.</summary>
    public class YuiTests
    {
        /// <summary>
        /// Handle.ToString gives the handle in hexadecimal, the same form used in the expected
        /// arrays.
        /// </summary>
        private static string[] Handles(IEnumerable<Entity> ents) => ents.Select(e => e.Handle.ToString()).ToArray();
        private static string[] Handles(ObjectIdCollection ids) => ids.Cast<ObjectId>().Select(id => id.Handle.ToString()).ToArray();

        /// <summary>
        /// Four corners in counter-clockwise order from (x0,y0).
        /// </summary>
        private static Point3dCollection Box(double x0, double y0, double x1, double y1) =>
            new Point3dCollection(new[] { new Point3d(x0, y0, 0), new Point3d(x1, y0, 0), new Point3d(x1, y1, 0), new Point3d(x0, y1, 0) });

        [Fact]
        public void PromptsTakeOnlyWhatIsVisibleAndOfTheType()
        {
            Cad.Open("captura.dwg", "54\n20\n30 50 54 40\nALL\n5,6\n1,1\n2,2\n\n");
            Cad.Printed(() =>
            {
                // Handle 54 is given to a prompt for a Line and refused; 20 is then accepted as
                // the Polyline lot.
                Assert.False(Selector.Entity("Linea", out Line line));
                Assert.True(Selector.Entity("Lote", out Polyline lot));
                Assert.Equal("20", lot.Handle.ToString());
                // Of the four handles given, only 50 is kept as a DBText on layer SMB_CUV; the
                // others fail the layer, type or visibility test.
                Assert.True(Selector.Entities("Textos", "SMB_CUV", SelectionType.OnScreen, out List<DBText> texts));
                Assert.Equal(new[] { "50" }, Handles(texts));
                // ALL with a Line filter finds nothing, and the call returns false with an empty
                // list rather than null.
                Assert.True(Selector.Entities("Todo", EntityFilter.CreateFilter<Line>(), out List<Entity> none) == false && none.Count == 0);
                Assert.True(Selector.Point("Punto", out Point3d pt, true));
                Assert.Equal(new Point3d(5, 6, 0), pt);
                // Points 1,1 and 2,2 are collected until the blank answer ends the list; the last
                // Point prompt has no answer left and returns false.
                Assert.True(Selector.Points("Puntos", out Point3dCollection pts, false));
                Assert.Equal(2, pts.Count);
                Assert.False(Selector.Point("Punto", out pt, true));
            });
            // A SelectionType value outside the enum raises GuitaException.
            Assert.Throws<GuitaException>(() => Selector.Entities("x", "", (SelectionType)7, out List<DBText> t));
        }

        [Fact]
        public void PolygonAndWindowSelectionsFollowTheOutlineRules()
        {
            Cad.Open("captura.dwg");
            Assert.True(EntityFilter.TryFilterCreation(new List<EntityType> { EntityType.Polyline, EntityType.Hatch },
                new List<string> { "SMB_CONSTRUCCIONES", "SMB_CONSTRUCCIONES_STATUS" }, out SelectionFilter filter));
            // An empty type list creates no filter and leaves it null.
            Assert.False(EntityFilter.TryFilterCreation(new List<EntityType>(), new List<string> { "SMB_LOTES" }, out SelectionFilter empty));
            Assert.Null(empty);

            // Window selection keeps only what lies fully inside (0,0)–(50,30): handles 40 and 61.
            Assert.True(Selector.SelectByWindowPolygon(Box(0, 0, 50, 30), filter, out ObjectIdCollection inside));
            Assert.Equal(new[] { "40", "61" }, Handles(inside));
            // Crossing selection over (25,0)–(65,30) also takes 41. The window version with the
            // same box finds nothing and reports PromptStatus.Error.
            Assert.True(Selector.SelectByCrossingPolygon(Box(25, 0, 65, 30), filter, out ObjectIdCollection crossing, out PromptSelectionResult res));
            Assert.Equal(new[] { "40", "41", "61" }, Handles(crossing));
            Assert.False(Selector.SelectByWindowPolygon(Box(25, 0, 65, 30), filter, out inside, out res));
            Assert.Equal(PromptStatus.Error, res.Status);
            Assert.True(Selector.SelectByCrossingPolygon<Line>(Box(0, 0, 20, 10), out crossing, out res) == false);
            // A small crossing window around (30,20) catches 40 and 61.
            Assert.True(Selector.SelectByCrossingWindow(new Point3d(29, 19, 0), new Point3d(31, 21, 0), filter, out crossing));
            Assert.Equal(new[] { "40", "61" }, Handles(crossing));
            // Selecting by type alone, without a prompt, returns both hatches, 60 and 61.
            Assert.True(Selector.Entities(EntityFilter.CreateFilter<Hatch>(), out List<Entity> hatches));
            Assert.Equal(new[] { "60", "61" }, Handles(hatches));
        }

        [Fact]
        public void ZoomByWindowCentresTheViewOnTheWindow()
        {
            var doc = Cad.Open("captura.dwg");
            // The window is 100 by 50, centred at (50,25); factor 2 doubles the view to 200 by 100
            // and keeps the centre.
            Zoom.ByWindow(new ZoomWindow(new Point2d(0, 0), new Point2d(100, 50)), 2);
            ViewTableRecord view = doc.Editor.GetCurrentView();
            Assert.Equal(new Point2d(50, 25), view.CenterPoint);
            Assert.Equal(200, view.Width);
            Assert.Equal(100, view.Height);
        }
    }
}
