/*
 * Tests drawing tools by building a sample drawing with extra objects, opening it as the active
 * document, running one tool and reading the result back as JSON. The constructor edits the
 * drawing file before opening it, so every added object is in the document each tool sees. Saved
 * writes the active database over the same path, so later reads through _drawing see what the tool
 * changed.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using LanvoRo.Support;
using Newtonsoft.Json.Linq;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Tests
{
    /// <summary>
    /// The drawing tools behind the commands that show a window first (which Mono cannot show):
    /// each runs on the sample drawing, made the active document, grown by MText 50 (model space)
    /// and 51 (Layout1) and the block "Tag" holding entity 61.
    /// </summary>
    public class ToolTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this field and the constructor run again
        /// before every fact.
        /// </summary>
        private readonly AcadDrawing _drawing = new AcadDrawing();

        public ToolTests()
        {
            // The JSON edit has to come before Open, or the added objects would not be in the
            // opened document.
            _drawing.Edit(json =>
            {
                var objects = (JArray)json["Objects"];
                // Object 50 starts with colour 1, so the colour test can see it change to 256.
                objects.Add(JObject.Parse("{ 'Type': 'MText', 'Handle': '50', 'Owner': '20', 'LayerId': '11', 'ColorIndex': 1, 'Width': 120, 'BackgroundFill': true }"));
                objects.Add(JObject.Parse("{ 'Type': 'MText', 'Handle': '51', 'Owner': '21', 'LayerId': '10', 'Width': 80, 'BackgroundFill': true }"));
                objects.Add(JObject.Parse("{ 'Type': 'BlockTableRecord', 'Handle': '60', 'Owner': '1', 'Name': 'Tag' }"));
                objects.Add(JObject.Parse("{ 'Type': 'Entity', 'Handle': '61', 'Owner': '60', 'LayerId': '10', 'ColorIndex': 2 }"));
                json["Objects"].Single(o => (string)o["Handle"] == "11")["ColorIndex"] = 1;
                // Starting the layout at Window lets the layout test show that it was changed to
                // Extents.
                json["Objects"].Single(o => (string)o["Handle"] == "31")["PlotType"] = "Window";
            });
            Application.DocumentManager.MdiActiveDocument = Application.DocumentManager.Open(_drawing.Path, false);
        }

        private static Document Active => Application.DocumentManager.MdiActiveDocument;

        /// <summary>
        /// Call this before any other _drawing read in a test, because those reads see only what
        /// has been saved.
        /// </summary>
        private JObject Saved(string handle)
        {
            Active.Database.SaveAs(_drawing.Path, false, DwgVersion.Current, null);
            return _drawing.Object(handle);
        }

        [Fact]
        public void ChangeColorMakesEveryEntityFollowItsLayer()
        {
            new ChangeEntityColor().ChangeEntityColorToLayerColor();

            Assert.Equal(256, (int)Saved("50")["ColorIndex"]);
            // 256 is the AutoCAD colour index for ByLayer, and every object with a LayerId must
            // have it.
            Assert.All(_drawing.Json["Objects"].Where(o => o["LayerId"] != null), o => Assert.Equal(256, (int)o["ColorIndex"]));
        }

        [Fact]
        public void CheckLayoutsPlotsEachLayoutToExtentsAndRebuildsItsViewports()
        {
            // The constructor does all the work, and the instance is not kept.
            new CheckLayouts();

            JObject layout = Saved("31");
            Assert.Equal("Extents", (string)layout["PlotType"]);
            Assert.True((bool)layout["PlotCentered"]);
            Assert.Null(_drawing.Object("41"));
            Assert.NotNull(_drawing.Object("42"));
            // The rebuilt viewport is found by its width of 200, because its handle is not fixed.
            JObject rebuilt = _drawing.Json["Objects"].Cast<JObject>().Single(o => (string)o["Type"] == "Viewport" && (double)o["Width"] == 200);
            Assert.True((bool)rebuilt["Locked"]);
            Assert.Equal(100.0, (double)rebuilt["ViewHeight"]);
        }

        [Fact]
        public void CombineTextUnwrapsAllMTextAndClearsBackgroundsOnLayoutsOnly()
        {
            GetAllMText.ChangeTxtWidth();
            GetAllMText.RemoveMtextBackgroundLayout();

            JObject model = Saved("50");
            JObject sheet = _drawing.Object("51");
            Assert.Equal(0.0, (double)model["Width"]);
            Assert.Equal(0.0, (double)sheet["Width"]);
            Assert.True((bool)model["BackgroundFill"]);
            Assert.False((bool)sheet["BackgroundFill"]);
        }

        [Fact]
        public void ExportLayersWritesEachLayerWithItsColourNumber()
        {
            string file = Path.ChangeExtension(_drawing.Path, ".txt");

            ExportLayers.Write(Active.Database, file);

            // Lines starting with # are skipped before the layer rows are compared.
            string[] rows = File.ReadAllLines(file).Where(l => !l.StartsWith("#")).ToArray();
            // Rows are compared in order, each holding a layer name, a tab and a colour number.
            Assert.Equal(new[] { "0\t7", "Walls\t1", "Unused\t7" }, rows);
        }
    }
}
