/*
 * Each test runs AutoCAD add-in commands by name through AcadDrawing on its own copy of the sample
 * drawing, with typed lines answering prompts, then reads the saved JSON to check what changed.
 */
using System.Linq;
using Xunit;

namespace LanvoRo.Tests
{
    /// <summary>The AutoCAD add-in's commands, run by name on the sample drawing.</summary>
    public class AcadCommandTests
    {
        [Fact]
        public void PurgeLayersErasesOnlyUnusedLayers()
        {
            var drawing = new AcadDrawing();

            // Run returns the host's exit code, so 0 means the command finished without failing.
            Assert.Equal(0, drawing.Run("", "MsPurgeLayers"));

            // Only layers "0" and "Walls" survive, in file order, so every other layer was unused.
            Assert.Equal(new[] { "0", "Walls" }, drawing.LayerNames);
        }

        [Fact]
        public void AuditProjectMovesEntitiesOffALostLayer()
        {
            var drawing = new AcadDrawing();
            // The layer "Walls" (11) goes missing while the entity 40 still names it.
            drawing.Edit(json => json["Objects"].Single(o => (string)o["Handle"] == "11").Remove());

            Assert.Equal(0, drawing.Run("", "MsAuditProject"));

            Assert.Contains("Total errors found 1 fixed 1", drawing.Output);
            // Entity 40 is moved to layer 10.
            Assert.Equal("10", (string)drawing.Object("40")["LayerId"]);
        }

        [Fact]
        public void MoveViewportFramesThePickedWindow()
        {
            var drawing = new AcadDrawing();

            // Each typed line answers one prompt: the viewport handle 41, then the window's two
            // corners.
            Assert.Equal(0, drawing.Run("41\n10,10\n110,60\n", "MsMoveVp"));

            var viewport = drawing.Object("41");
            Assert.False((bool)viewport["Locked"]);
            // The view centre is the corners' midpoint, ((10+110)/2, (10+60)/2) = (60, 35), and
            // the height is 60 - 10 = 50.
            Assert.Equal(60.0, (double)viewport["ViewCenter"]["X"]);
            Assert.Equal(35.0, (double)viewport["ViewCenter"]["Y"]);
            Assert.Equal(50.0, (double)viewport["ViewHeight"]);
            Assert.Equal("Layout1", (string)drawing.Json["Header"]["CTAB"]);
        }

        [Fact]
        public void MoveViewportCancelledAtTheSecondPointLeavesTheViewportAsItWas()
        {
            var drawing = new AcadDrawing();

            // Input ends after the first corner, so the second-point prompt gets nothing, yet the
            // exit code is still 0.
            Assert.Equal(0, drawing.Run("41\n10,10\n", "MsMoveVp"));

            var viewport = drawing.Object("41");
            // Locked and ViewHeight keep the sample drawing's values.
            Assert.True((bool)viewport["Locked"]);
            Assert.Equal(100.0, (double)viewport["ViewHeight"]);
        }
    }
}
