/*
 * Exercises the Revit-side exports against a sample project that the constructor loads as the
 * active document. A single sheet is exported to DWG and reopened with the AutoCAD database API.
 * Several sheets are combined into one layout inside a transaction group that is then rolled back.
 * The remaining tests cover the colors, paper names, sort parameters, sheet-number comparison and
 * the end of a posted command. Each test gets a new temporary folder for its output, which Dispose
 * deletes with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.MultiLayout;
using LanvoRo.OneLayout;
using LanvoRo.Settings;
using LanvoRo.SheetList;
using LanvoRo.SheetList.SortSheetWd;
using LanvoRo.ThisApp;
using Xunit;
using Acad = Autodesk.AutoCAD.DatabaseServices;

namespace LanvoRo.Tests
{
    /// <summary>
    /// The Revit exports' rules that need no window: a sheet's export and what AutoCAD reads of it,
    /// the single layout, paper sizes, sort parameters and comparers, the hand-over files, the end
    /// of a posted command and the color index list. The sample project
    /// (stubs/RevitHost/Sample.json) is the active document.
    /// </summary>
    public class RevitExportTests : IDisposable
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"lanvoro-{Guid.NewGuid():N}")).FullName;
        private readonly UIApplication _uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());

        public RevitExportTests()
        {
            string project = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RevitSample.json");
            // The sample project is read from beside the test assembly, and opening it gives the
            // UIDocument that every test's Doc reads.
            _uiApp.ActiveUIDocument = new UIDocument(_uiApp, _uiApp.Application.OpenDocumentFile(project));
        }

        private Document Doc => _uiApp.ActiveUIDocument.Document;

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void ASheetExportsToADrawingThatAutoCadReadsWithItsLayoutAndViewports()
        {
            // The app's own setup is made by ExportDWGoption.CreateAppExportSettings, which reads
            // AppConfig (WPF): here the project's last setup serves, as it does in the windows.
            DWGExportOptions options = DWGExportOptions.GetPredefinedOptions(Doc, "Consultants");
            var vm = new PribenexSheetsTo1DwgVm(_uiApp);

            ViewSheet sheet = vm.AllView.Single(s => s.SheetNumber == "A201");
            // The sheet's name holds / and :, which cannot appear in a file name, so each becomes
            // an underscore in A201 - Sections_East_ West.dwg, while the layout inside is looked
            // up as A201 - Sections.
            new ExportDWGoption(options, vm, sheet.Id, _folder, "A201 - Sections/East: West");
            var db = new Acad.Database(false, true);
            db.ReadDwgFile(Path.Combine(_folder, "A201 - Sections_East_ West.dwg"), FileShare.Read, true, "");
            using (Acad.Transaction tr = db.TransactionManager.StartTransaction())
            {
                var layouts = (Acad.DBDictionary)tr.GetObject(db.LayoutDictionaryId, Acad.OpenMode.ForRead);
                var layout = (Acad.Layout)tr.GetObject(layouts.GetAt("A201 - Sections"), Acad.OpenMode.ForRead);
                // The sheet is 594 by 420 once rounded, and its layout has three viewports, the
                // first numbered 1 as AutoCAD numbers a layout's own paper viewport.
                Assert.Equal((594, 420), (Math.Round(layout.PlotPaperSize.X), Math.Round(layout.PlotPaperSize.Y)));
                Acad.ObjectId[] viewports = layout.GetViewports().ToArray();
                Assert.Equal(3, viewports.Length);
                Assert.Equal(1, ((Acad.Viewport)tr.GetObject(viewports[0], Acad.OpenMode.ForRead)).Number);
                Assert.True(((Acad.Layout)tr.GetObject(layouts.GetAt("Model"), Acad.OpenMode.ForRead)).ModelType);
            }

            // A sheet that cannot be printed makes the export throw Revit's ArgumentException.
            ViewSheet placeholder = vm.AllView.Single(s => !s.CanBePrinted);
            Assert.Throws<Autodesk.Revit.Exceptions.ArgumentException>(() => new ExportDWGoption(options, vm, placeholder.Id, _folder, "X001"));
        }

        [Fact]
        public void SingleLayoutExportsTheChosenSheetsSideBySideInOneLayoutAndLeavesTheProjectAsItWas()
        {
            var vm = new PribenexSheetsTo1DwgVm(_uiApp);
            // Elements are counted before the group so that the rollback can be checked to leave
            // the project's element count unchanged.
            int elements = new FilteredElementCollector(Doc).ToElements().Count;
            using (var group = new TransactionGroup(Doc))
            {
                group.Start("Export DWG file");
                SingleLayoutSheet layout;
                using (var transaction = new Transaction(Doc))
                {
                    transaction.Start("Single layout");
                    layout = new SingleLayoutSheet(Doc);
                    layout.Add(vm.AllView.Single(s => s.SheetNumber == "A101"));
                    layout.Add(vm.AllView.Single(s => s.SheetNumber == "A201"));
                    transaction.Commit();
                }
                // The export runs inside the group, after the transaction that built the combined
                // sheet commits and before the rollback, so the DWG is written while that sheet
                // still exists.
                new ExportDWGoption(DWGExportOptions.GetPredefinedOptions(Doc, "Consultants"), vm, layout.Sheet.Id, _folder, "Tower_single");
                group.RollBack();
            }
            Assert.Equal(elements, new FilteredElementCollector(Doc).ToElements().Count);

            var db = new Acad.Database(false, true);
            db.ReadDwgFile(Path.Combine(_folder, "Tower_single.dwg"), FileShare.Read, true, "");
            using (Acad.Transaction tr = db.TransactionManager.StartTransaction())
            {
                var layouts = new List<Acad.Layout>();
                foreach (Acad.DBDictionaryEntry entry in (Acad.DBDictionary)tr.GetObject(db.LayoutDictionaryId, Acad.OpenMode.ForRead))
                {
                    var layout = (Acad.Layout)tr.GetObject(entry.Value, Acad.OpenMode.ForRead);
                    if (!layout.ModelType) layouts.Add(layout);
                }
                // An A3 and an A2 sheet side by side; the sheet's own viewport and one for each view.
                Assert.Single(layouts);
                // The two widths, 420 and 594, add to 1014; the height is 420.
                Assert.Equal((420 + 594, 420), (Math.Round(layouts[0].PlotPaperSize.X), Math.Round(layouts[0].PlotPaperSize.Y)));
                Assert.Equal(1 + 3, layouts[0].GetViewports().Count);
            }
        }

        [Fact]
        public void TheColorIndexListShowsAutoCadsPalette()
        {
            int[] indexes = { 1, 5, 7, 8, 10, 11, 13, 30, 250, 255 };
            // Index 10 gives the same red as index 1, 250 gives a dark gray and 255 white; the
            // strings are uppercase hex with a leading #.
            Assert.Equal(new[] { "#FF0000", "#0000FF", "#FFFFFF", "#808080", "#FF0000", "#FF7F7F", "#CC6666", "#FF7F00", "#333333", "#FFFFFF" },
                indexes.Select(i => new AciColor(i).Rgb));
        }

        [Fact]
        public void PaperSizesNameTheIsoSheet()
        {
            // The sizes come from each sheet's title block in ViewTools.GetPaperSizeEachSheet, whose
            // cache lives under AppConfig (WPF), so only the naming runs here.
            Assert.Equal("420x297 (A3)", ViewTools.GetPaperSize("420x297"));
            // The two sides are ordered larger first, so 210x297 is named 297x210, and a size with
            // no ISO match comes back unchanged.
            Assert.Equal("297x210 (A4)", ViewTools.GetPaperSize("210x297"));
            Assert.Equal("1190x840 (A0)", ViewTools.GetPaperSize("1190x840"));
            Assert.Equal("500x300", ViewTools.GetPaperSize("500x300"));
        }

        [Fact]
        public void SortParametersAreTheFirstSheetsOnesByNameBuiltInOnesByTheirId()
        {
            var vm = new PribenexSheetsTo1DwgVm(_uiApp);
            List<SortParameter> parameters = InitParametersClass.InitParameters(vm.AllView);

            // <None> comes first and the first sheet's parameters follow. Sheet Number is flagged
            // as built in and carries its BuiltInParameter id, while Drawn By is not built in and
            // carries INVALID. An empty sheet list yields only <None>.
            Assert.Equal(new[] { "<None>", "Drawn By", "Sheet Name", "Sheet Number" }, parameters.Select(p => p.ParamName));
            Assert.Equal((true, BuiltInParameter.SHEET_NUMBER), (parameters[3].IsBuiltIn, parameters[3].Bip));
            Assert.Equal((false, BuiltInParameter.INVALID), (parameters[1].IsBuiltIn, parameters[1].Bip));
            Assert.Equal(new[] { "<None>" }, InitParametersClass.InitParameters(new List<ViewSheet>()).Select(p => p.ParamName));
        }

        [Fact]
        public void SheetNumbersCompareNaturally()
        {
            string[] numbers = { "A10", "a2", "A2.1", "_A1", "A02", "", null, "A-1" };
            // Traced: null before empty, _A1 before the names led by A, A02 before a2, A2.1 after
            // a2, A10 after those since 10 exceeds 2, and A-1 last.
            Array.Sort(numbers, StringLogicalComparer.Compare);
            // Digits come before any other character at the same place, and with equal numbers
            // more leading zeros come first.
            Assert.Equal(new[] { null, "", "_A1", "A02", "a2", "A2.1", "A10", "A-1" }, numbers);

            // AlphanumericComparer hands two strings to the Windows shell; null sorts first.
            var comparer = new AlphanumericComparer();
            // Two nulls compare equal, and a null on either side sorts before A1.
            Assert.Equal((0, -1, 1), (comparer.Compare(null, null), comparer.Compare(null, "A1"), comparer.Compare("A1", null)));
        }

        [Fact]
        public void APostedCommandEndsWhenRevitIsIdleAgainOnce()
        {
            int ended = 0;
            // Two idle events after one posted command raise CommandEnded once, so a later idle
            // does not report the same command again.
            new RevitCommandEndedMonitor(_uiApp).CommandEnded += (s, e) => ended++;
            _uiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.DWGExportSettings));

            _uiApp.RaiseIdling();
            _uiApp.RaiseIdling();
            Assert.Equal(1, ended);
        }
    }
}
