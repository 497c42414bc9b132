using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Newtonsoft.Json.Linq;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Tests
{
    /// <summary>
    /// The WPF-free rules under raster to OLE, batch print and the sheet set, on a drawing with
    /// rasters, inserts and two sheets. The commands themselves start with windows or name the WPF
    /// message box, so they cannot run here; the rules are reached as the commands reach them.
    /// </summary>
    public class RasterPrintSheetSetTests
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        [Fact]
        public void RasterChainErasesOnlyTheRasterThatAnOleFrameReplaced()
        {
            var drawing = new AcadDrawing("Data/RasterPrint.json");
            string logo = System.IO.Path.ChangeExtension(drawing.Path, ".png");
            using (var bitmap = new System.Drawing.Bitmap(8, 6)) bitmap.Save(logo);
            drawing.Edit(json => json["Objects"].Single(o => (string)o["Handle"] == "63")["SourceFileName"] = logo);
            Document doc = Open(drawing);
            QueueRasters(doc);
            var chain = new RasterToOLE.RasterToOLE();

            // 61 (model space): its file is missing, so nothing is pasted and the chain goes on.
            chain.ProcessNextRaster();
            // 62 (sheet Plan): the host's pasteclip is played here, since the clipboard needs a
            // display: a pasted OLE frame is the sheet's last entity.
            chain.ProcessNextRaster();
            Assert.Equal("Plan", LayoutManager.Current.CurrentLayout);
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                var sheet = (Layout)tr.GetObject(LayoutManager.Current.GetLayoutId("Plan"), OpenMode.ForRead);
                ((BlockTableRecord)tr.GetObject(sheet.BlockTableRecordId, OpenMode.ForWrite)).AppendEntity(new Ole2Frame { WcsWidth = 8, WcsHeight = 6 });
                tr.Commit();
            }
            chain.ResizeBulkOle();
            chain.ProcessNextRaster();
            // The count box comes after the erase and needs a display.
            Record.Exception(() => chain.CleanupRasters());
            doc.Database.SaveAs(drawing.Path, false, DwgVersion.Current, null);

            Assert.NotNull(drawing.Object("61"));
            Assert.Null(drawing.Object("62"));
            JToken ole = drawing.Json["Objects"].Single(o => (string)o["Type"] == "Ole2Frame");
            Assert.Equal("21", (string)ole["Owner"]);
            // Over the raster (20,20 to 100,80): the OLE's location is its upper-left corner.
            Assert.Equal(new[] { 20.0, 80.0, 80, 60 }, new[] { (double)ole["Location"]["X"], (double)ole["Location"]["Y"], (double)ole["WcsWidth"], (double)ole["WcsHeight"] });
        }

        [Fact]
        public void BatchPrintTakesTheResolvedModelSpaceInsertsOfThePickedBlock()
        {
            Document doc = Open(new AcadDrawing("Data/RasterPrint.json"));
            MethodInfo find = typeof(BatchPrint.BatchPrint).GetMethod("FindAllBlockInstances", Hidden);

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                string[] Inserts(string name) =>
                    ((List<ObjectId>)find.Invoke(new BatchPrint.BatchPrint(), new object[] { doc.Database, tr, name })).Select(id => id.ToString()).ToArray();

                // 55 is a variant of the dynamic block Frame; 57 sits on a sheet.
                Assert.Equal(new[] { "(52)", "(54)", "(55)" }, Inserts("Frame"));
                // The xref's drawing is missing.
                Assert.Empty(Inserts("Site"));
            }
        }

        [Fact]
        public void SheetSetTakesThePaperLayoutsLastTabFirst()
        {
            Document doc = Open(new AcadDrawing("Data/RasterPrint.json"));
            // The constructor makes the whole set and names the WPF message box; the layouts are
            // read on their own.
            object manager = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Support.SheetSetManager));

            var layouts = (List<string>)typeof(Support.SheetSetManager).GetMethod("GetLayoutName", Hidden).Invoke(manager, new object[] { doc });

            Assert.Equal(new[] { "Section", "Plan" }, layouts);
        }

        private static Document Open(AcadDrawing drawing)
        {
            Document doc = Application.DocumentManager.Open(drawing.Path, false);
            Application.DocumentManager.MdiActiveDocument = doc;
            return doc;
        }

        /// <summary>Queues the drawing's rasters as BindRaster does (its error path names the WPF message box).</summary>
        private static void QueueRasters(Document doc)
        {
            Type chain = typeof(RasterToOLE.RasterToOLE);
            Type data = chain.GetNestedType("ImageData", BindingFlags.NonPublic);
            object queue = chain.GetField("_pendingImages", Hidden).GetValue(null);
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in doc.Editor.SelectAll(new SelectionFilter(new[] { new TypedValue(0, "IMAGE") })).Value.GetObjectIds())
                {
                    var raster = (RasterImage)tr.GetObject(id, OpenMode.ForRead);
                    var space = (BlockTableRecord)tr.GetObject(raster.OwnerId, OpenMode.ForRead);
                    object image = Activator.CreateInstance(data);
                    foreach ((string name, object value) in new (string, object)[]
                             {
                                 ("ImageId", id), ("Path", raster.Path), ("Position", raster.Position), ("Width", raster.Width),
                                 ("Height", raster.Height), ("LayoutName", ((Layout)tr.GetObject(space.LayoutId, OpenMode.ForRead)).LayoutName)
                             })
                    {
                        data.GetProperty(name).SetValue(image, value);
                    }

                    queue.GetType().GetMethod("Enqueue").Invoke(queue, new[] { image });
                }
            }
        }
    }
}
