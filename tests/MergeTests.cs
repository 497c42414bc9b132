/*
 * Runs the merge services against a live AutoCAD database, checking what they leave in the saved
 * drawing. Each test opens a new drawing from the template, runs a model-space copy, layout copy,
 * block change, quick-merge step, layer naming or paper setup, saves, and reads the stored objects
 * back as JSON. ImportSheets passes one running start point through the model-space copy of each
 * sheet. It hands that copy's offset and emptiness to the layout copy, so layout views follow the
 * moved model. OverrideLayouts reaches the quick merge's private per-layout step through
 * reflection inside one transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LanvoRo.Lib;
using LanvoRo.Main;
using LanvoRo.MergeToModel;
using LanvoRo.MergeToModel.QuickMergeFromRevit;
using LanvoRo.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Tests
{
    /// <summary>
    /// The merge pipeline's drawing work: two sheet drawings as the Revit export writes them
    /// (tests/Data; A102's model space is empty) merged into a new drawing from the host's template.
    /// </summary>
    public class MergeTests
    {
        private readonly AcadDrawing _drawing = new AcadDrawing("acadiso.dwt");
        private readonly Document _document;

        public MergeTests()
        {
            // The document is made active so that the host's current-document calls used below
            // refer to this drawing.
            _document = Application.DocumentManager.Open(_drawing.Path, false);
            Application.DocumentManager.MdiActiveDocument = _document;
        }

        private static Database Sheet(string file)
        {
            // This side database has no document window and is read from the Data folder next to
            // the test assembly; it is never added to the document manager.
            var db = new Database(false, true);
            db.ReadDwgFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", file), FileShare.ReadWrite, true, string.Empty);
            return db;
        }

        /// <summary>What SheetsImportService does with each file of an automatic merge: model space, then the first sheet.</summary>
        private Point2d ImportSheets()
        {
            // maxP is the running start point: each model-space copy places its sheet at maxP and
            // moves maxP on by ref.
            var maxP = Point2d.Origin;
            foreach ((string file, string sheetName) in new[] { ("MergeA101.json", "A101 - Ground Floor Plan"), ("MergeA102.json", "A102 - Roof Plan") })
            {
                Database db = Sheet(file);
                // newOffset and isEmptyModelSpace from this copy go to the layout copy of the same
                // file, so the layout's viewports are shifted by the same amount as the model.
                new CopyModelSpaceService().Copy(db, ref maxP, out Vector3d newOffset, out bool isEmptyModelSpace);
                foreach (DBDictionaryEntry entry in db.LayoutDictionaryId.OpenAs<DBDictionary>())
                {
                    var layout = entry.Value.OpenAs<Layout>();
                    if (!layout.ModelType) new CopyLayoutService().Copy(layout, sheetName, newOffset, isEmptyModelSpace);
                }
            }

            return maxP;
        }

        private JObject Save()
        {
            _document.Database.SaveAs(_drawing.Path, false, DwgVersion.Current, null);
            return _drawing.Json;
        }

        /// <summary>
        /// Owner and Type are compared as strings, and the saved order is kept, which the viewport
        /// index checks below depend on.
        /// </summary>
        private static List<JObject> Owned(JObject json, JToken owner, string type) =>
            json["Objects"].Cast<JObject>().Where(o => (string)o["Owner"] == (string)owner && (string)o["Type"] == type).ToList();

        /// <summary>
        /// Single throws when no object or more than one matches, so each lookup also asserts that
        /// the name is unique.
        /// </summary>
        private static JObject Named(JObject json, string type, string nameKey, string name) =>
            json["Objects"].Cast<JObject>().Single(o => (string)o["Type"] == type && (string)o[nameKey] == name);

        private static double[] Box(JObject entity) =>
            new[] { entity["Extents"]["MinPoint"], entity["Extents"]["MaxPoint"] }.SelectMany(p => new[] { (double)p["X"], (double)p["Y"] }).ToArray();

        [Fact]
        public void ImportedSheetsLieSideBySideAndTheirLayoutsStillShowTheirModel()
        {
            // next starts at the origin and, per the assertion below, ends at 2.3 times A101's
            // 8000 model width, 18400, since A102 adds nothing.
            Point2d next = ImportSheets();
            JObject json = Save();

            // A101's model space lands with its lower-left corner on the start point; the empty A102
            // leaves the next start point where it was.
            Assert.Equal(8000 * 2.3, next.X, 6);
            JObject wall = Owned(json, "20", "Entity").Single();
            Assert.Equal(new[] { 0.0, 500, 8000, 4500 }, Box(wall));
            Assert.Equal("A-WALL", (string)Named(json, "LayerTableRecord", "Handle", (string)wall["LayerId"])["Name"]);

            JObject a101 = Named(json, "Layout", "LayoutName", "A101 - Ground Floor Plan");
            JObject a102 = Named(json, "Layout", "LayoutName", "A102 - Roof Plan");
            // The layout keeps its sheet's paper width of 420 and has exactly one block reference
            // in its paper space.
            Assert.Equal(420.0, (double)a101["PlotPaperSize"]["X"]);
            Assert.Single(Owned(json, a101["BlockTableRecordId"], "BlockReference"));
            // Each layout's own viewport, then the sheet's; A101's view follows its moved model space.
            List<JObject> views101 = Owned(json, a101["BlockTableRecordId"], "Viewport");
            List<JObject> views102 = Owned(json, a102["BlockTableRecordId"], "Viewport");
            Assert.Equal(2, views101.Count);
            // Index 1 is the sheet's viewport: A101's target Y of 500 equals the wall's lower edge
            // after the copy, while A102's stays 0.
            Assert.Equal(500.0, (double)views101[1]["ViewTarget"]["Y"]);
            Assert.Equal(0.0, (double)views102[1]["ViewTarget"]["Y"]);
        }

        [Fact]
        public void AScaledMergeScalesTheModelAboutItsCornerAndGroupsTheDimensions()
        {
            // Starting at X 100 shows that the copy offsets by the start point, and factor 0.5
            // doubles every coordinate.
            var maxP = new Point2d(100, 0);
            new CopyScaleModelSpaceService().Copy(Sheet("MergeA101.json"), 0.5, ref maxP);
            JObject json = Save();

            // Traced: the wall's 0..8000 becomes 0..16000, shifted to 100..16100, so the next
            // start is 100 + 1.3 × 16000 = 20900; Y 500..4500 doubles to 1000..9000 with no shift
            // because the start Y is 0.
            Assert.Equal(100 + 16000 * 1.3, maxP.X, 6);
            Assert.Equal(new[] { 100.0, 1000, 16100, 9000 }, Box(Owned(json, "20", "Entity").Single()));
            JObject dimensions = Owned(json, "20", "BlockReference").Single();
            // The dimensions are moved into their own block, inserted at scale 2.0, the inverse of
            // 0.5, and at the model's new lower Y of 1000; that block holds the single dimension.
            Assert.Equal(2.0, (double)dimensions["Scale"]);
            Assert.Equal(1000.0, (double)dimensions["Position"]["Y"]);
            Assert.Single(Owned(json, dimensions["BlockTableRecord"], "Dimension"));
        }

        [Fact]
        public void TitleBlocksOfOneNumberShareTheFirstOnesRenamedBlockWithoutTextBackground()
        {
            ImportSheets();
            ChangeMTextInBlock.ChangeTextBlockLayout();
            JObject json = Save();

            // Every block reference in the saved drawing, from both sheets, must point to the
            // block named A3 Sheet-34567, and that block's single MText has its background fill
            // turned off.
            JObject block = Named(json, "BlockTableRecord", "Name", "A3 Sheet-34567");
            Assert.All(json["Objects"].Where(o => (string)o["Type"] == "BlockReference"), r => Assert.Equal((string)block["Handle"], (string)r["BlockTableRecord"]));
            Assert.False((bool)Owned(json, block["Handle"], "MText").Single()["BackgroundFill"]);
        }

        private sealed class QuickMerge : CommandSupportQuickMerge
        {
            /// <summary>
            /// The constructor fills the inherited _layoutNames with the sheet names the quick
            /// merge treats as merged; nothing else is overridden.
            /// </summary>
            public QuickMerge(params string[] merged) => _layoutNames.AddRange(merged);
        }

        /// <summary>
        /// Runs the quick merge's ProcessSingleLayout on every layout, as OverrideNewLayouts does, and
        /// tells which were counted. (MSMERGE's own copy reads the printer settings through AppConfig,
        /// which does not load without WPF.)
        /// </summary>
        private Dictionary<string, bool> OverrideLayouts(CommandSupportQuickMerge merge)
        {
            MethodInfo process = typeof(CommandSupportQuickMerge).GetMethod("ProcessSingleLayout", BindingFlags.NonPublic | BindingFlags.Instance);
            var processed = new Dictionary<string, bool>();
            using (Transaction tr = _document.TransactionManager.StartTransaction())
            {
                // The ids are copied into a list before processing, because processing erases
                // layouts from the dictionary being walked.
                var layouts = ((DBDictionary)tr.GetObject(_document.Database.LayoutDictionaryId, OpenMode.ForRead))
                    .Cast<DictionaryEntry>().Select(e => (ObjectId)e.Value).ToList();
                foreach (ObjectId id in layouts)
                {
                    // The layout's name is read before the call, since C# evaluates the indexer
                    // key first and the call may erase the layout; the third argument is passed as
                    // 0.
                    processed[((Layout)tr.GetObject(id, OpenMode.ForRead)).LayoutName] = (bool)process.Invoke(merge, new object[] { tr, id, 0 });
                }

                tr.Commit();
            }

            return processed;
        }

        [Fact]
        public void TheQuickMergeCountsMergedSheetsByTheirWholeNameAndDeletesTheTemplatesTabs()
        {
            ImportSheets();

            Dictionary<string, bool> quick = OverrideLayouts(new QuickMerge("A101 - Ground Floor Plan"));
            // Only the exact name A101 - Ground Floor Plan counts; the other import, both template
            // tabs and Model return false.
            Assert.Equal(new[] { true, false, false, false, false }, new[] { "A101 - Ground Floor Plan", "A102 - Roof Plan", "Layout1", "Layout2", "Model" }.Select(n => quick[n]));
            Assert.Equal(ObjectId.Null, LayoutManager.Current.GetLayoutId("Layout1"));
            Assert.Equal(ObjectId.Null, LayoutManager.Current.GetLayoutId("Layout2"));

        }

        [Fact]
        public void AMergedSheetNamedLikeATemplateTabIsKeptWhenItMovesToTheFirstTabs()
        {
            // After the template's Layout1 and Layout2 go, the sheet is the first tab, and its name
            // ends in 1 as theirs do.
            LayoutManager.Current.CreateLayout("Roof Level 1");

            // The sheet is counted and still present afterwards, so the erasure of the template
            // tabs does not catch a merged sheet.
            Assert.True(OverrideLayouts(new QuickMerge("Roof Level 1"))["Roof Level 1"]);
            Assert.NotEqual(ObjectId.Null, LayoutManager.Current.GetLayoutId("Roof Level 1"));
        }

        [Fact]
        public void ImportedLayersMapOntoTheLayerOfTheirPlainName()
        {
            string[] names = { "$0$A-WALL", "$1$A-WALL", "A-WALL", "Walls$Old", "$0$Area$Net" };

            // Only a leading $digit$ prefix is stripped: $0$ and $1$ both map to A-WALL, while a $
            // later in the name, as in Walls$Old and Area$Net, stays.
            Assert.Equal(new[] { "A-WALL", "A-WALL", "A-WALL", "Walls$Old", "Area$Net" },
                names.Select(n => new LayerInfo(new LayerTableRecord { Name = n }).UniqLayerName));
        }

        [Fact]
        public void SheetsGetTheClosestPaperOfTheNamedPrinterTurnedToFit()
        {
            using (Transaction tr = _document.TransactionManager.StartTransaction())
            {
                Layout Open(string name) => (Layout)tr.GetObject(LayoutManager.Current.GetLayoutId(name), OpenMode.ForWrite);
                var paper = new SetLayoutPaper();
                // 420 by 297 and 297 by 420 both resolve to the same A3 full-bleed media of the
                // PDF configuration, and the portrait request is met with a 90 degree rotation.
                paper.SetPaperSize(PlotSettingsValidator.Current, "PDF", Open("Layout1"), 420, 297, false);
                paper.SetPaperSize(PlotSettingsValidator.Current, "PDF", Open("Layout2"), 297, 420, false);
                // The Model layout is asked for a printer named Plotter and ends up with no plot
                // configuration name.
                paper.SetPaperSize(PlotSettingsValidator.Current, "Plotter", Open("Model"), 297, 420, false);
                tr.Commit();
            }

            JObject json = Save();
            foreach ((string name, string rotation) in new[] { ("Layout1", "Degrees000"), ("Layout2", "Degrees090") })
            {
                JObject layout = Named(json, "Layout", "LayoutName", name);
                Assert.Equal("DWG To PDF.pc3", (string)layout["PlotConfigurationName"]);
                Assert.Equal("ISO_full_bleed_A3_(420.00_x_297.00_MM)", (string)layout["CanonicalMediaName"]);
                Assert.Equal(rotation, (string)layout["PlotRotation"]);
            }

            Assert.Null((string)Named(json, "Layout", "LayoutName", "Model")["PlotConfigurationName"]);
        }
    }
}
