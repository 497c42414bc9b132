/*
 * Lets the user pick one block or xref in model space, then plots every model-space instance with
 * the same name to its own page. MsBatchPrint resolves the name and collects the matching
 * instances, skipping unresolved xrefs. It then reads the drawing's named page setups and shows
 * BatchPrintWindow as a modal dialog. If the user confirms, DoBatchPlot runs one publish job with
 * one document per block, each windowed to that block's extents. If the dialog closes with
 * NeedsPageSetup set, the PAGESETUP command is queued instead. BACKGROUNDPLOT is forced to 0 while
 * plotting and restored afterwards.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.LanvoRoMessageBox;
using System;
using System.Collections.Generic;

using System.IO;
using System.Linq;

namespace LanvoRo.BatchPrint
{
    public class BatchPrint
    {
        public void MsBatchPrint()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // 1. Select or identify the block
            PromptEntityOptions peo = new PromptEntityOptions("\n" + LanvoRo.Localization.TranslationManager.Translate("Err_RejectSelect", "Select a Block or X-Ref."));
            peo.SetRejectMessage("\n" + LanvoRo.Localization.TranslationManager.Translate("Err_RejectSelect", "Select a Block or X-Ref."));
            // Passing true requires an exact class match, so objects of types derived from
            // BlockReference are rejected at pick time.
            peo.AddAllowedClass(typeof(BlockReference), true);
            PromptEntityResult per = ed.GetEntity(peo);
            // Escape or any other non-OK result ends the command before a transaction is opened.
            if (per.Status != PromptStatus.OK) return;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference br = tr.GetObject(per.ObjectId, OpenMode.ForRead) as BlockReference;
                string targetName = GetBlockName(br);

                // Scan all blocks in Model Space
                List<ObjectId> allBlockIds = FindAllBlockInstances(db, tr, targetName);

                // Zero is possible when the picked instance sits in a paper space layout or is an
                // unresolved xref, because only resolved model-space inserts are collected; the
                // command then ends without a message.
                if (allBlockIds.Count == 0) return;

                // 2. Setup UI
                Dictionary<string, string> pageSetups = GetPageSetups(db, tr);
                // The view model receives a map from page setup name to plot device name and uses
                // the device name to decide whether an output folder is required.
                BatchPrintViewModel vm = new BatchPrintViewModel(pageSetups);
                BatchPrintWindow window = new BatchPrintWindow { DataContext = vm };

                // ShowModalWindow blocks until the window closes; the result is true only when
                // PrintButton_Click sets DialogResult to true.
                bool? dialogResult = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalWindow(window);

                if (dialogResult == true)
                {
                    // Process printing
                    string selectedSetup = vm.SelectedPageSetup;
                    string saveDirectory = vm.SelectedFolderPath;

                    // Plotting runs while this read transaction is still open, so the transaction
                    // started inside DoBatchPlot is nested in it.
                    DoBatchPlot(doc, allBlockIds, selectedSetup, saveDirectory);
                }
                else if (window.NeedsPageSetup)
                {
                    // Automatic trigger for PageSetup
                    doc.SendStringToExecute("_.PAGESETUP ", true, false, false);
                }
                tr.Commit();
            }
        }

        private string GetBlockName(BlockReference br)
        {
            // Instances of a dynamic block whose properties have been changed point to anonymous
            // definitions, so br.Name would be something like "*U12"; the name of the dynamic base
            // definition is read instead so that all variants compare equal.
            return br.IsDynamicBlock
                ? ((Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)br.DynamicBlockTableRecord.GetObject(OpenMode.ForRead)).Name
                : br.Name;
        }

        /// <summary>
        /// Results follow model-space iteration order, and that order sets the numbering of the
        /// output files.
        /// </summary>
        private List<ObjectId> FindAllBlockInstances(Database db, Transaction tr, string name)
        {
            Autodesk.AutoCAD.DatabaseServices.BlockTableRecord ms = tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.BlockTableRecord;
            List<ObjectId> found = new List<ObjectId>();

            foreach (ObjectId id in ms)
            {
                // Checking the DXF class name filters out non-insert entities without opening each
                // one.
                if (id.ObjectClass.DxfName == "INSERT")
                {
                    BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (GetBlockName(br) == name)
                    {
                        // Check that the external reference is actually loaded and resolved.
                        Autodesk.AutoCAD.DatabaseServices.BlockTableRecord blockDef = tr.GetObject(br.BlockTableRecord, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.BlockTableRecord;
                        // Unresolved xrefs have no loaded geometry, so they are left out of the
                        // plot list.
                        if (blockDef.IsFromExternalReference && !blockDef.IsResolved)
                        {
                            continue; // skip unresolved xrefs
                        }
                        found.Add(id);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Keys are page setup names and values are the device names stored in each setup, such as
        /// a name ending in ".pc3".
        /// </summary>
        private Dictionary<string, string> GetPageSetups(Database db, Transaction tr)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            DBDictionary plotDict = (DBDictionary)tr.GetObject(db.PlotSettingsDictionaryId, OpenMode.ForRead);

            foreach (DBDictionaryEntry entry in plotDict)
            {
                System.Collections.DictionaryEntry dictEntry = (System.Collections.DictionaryEntry)entry;
                string name = (string)dictEntry.Key;
                PlotSettings ps = (PlotSettings)tr.GetObject((ObjectId)dictEntry.Value, OpenMode.ForRead);
                dict.Add(name, ps.PlotConfigurationName);
            }
            return dict;
        }


        /// <summary>
        /// Plots each block id to its own window-scaled page inside one publish job, using a copy
        /// of the named page setup. The flow stops early with an alert when the device name lacks
        /// "PDF", or with a message when another plot is already running. Any exception is reported
        /// in a message box.
        /// </summary>
        private void DoBatchPlot(Document doc, List<ObjectId> blockIds, string setupName, string outputFolder)
        {
            Database db = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;

            // Lấy tên file dwg để đặt tên file pdf
            string drawingName = System.IO.Path.GetFileNameWithoutExtension(doc.Name);
            // Falls back to a fixed base name so that output file names never start with an empty
            // prefix.
            if (string.IsNullOrEmpty(drawingName)) drawingName = "Drawing";

            object originalBgPlot = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("BACKGROUNDPLOT");
            // A value of 0 forces foreground plotting, so the engine calls below run
            // synchronously. The original value is restored in the finally block, including after
            // the early return and after exceptions.
            Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("BACKGROUNDPLOT", 0);

            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Autodesk.AutoCAD.DatabaseServices.DBDictionary pdict = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)db.PlotSettingsDictionaryId.GetObject(OpenMode.ForRead);
                    // GetAt throws when the name is not in the dictionary; that exception reaches
                    // the catch below.
                    PlotSettings ps = (PlotSettings)pdict.GetAt(setupName).GetObject(OpenMode.ForRead);

                    // The check is case-insensitive and only looks for the substring, so "DWG To
                    // PDF.pc3" passes and so does any system printer whose name contains "pdf".
                    if (!ps.PlotConfigurationName.ToUpper().Contains("PDF"))
                    {
                        Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog(LanvoRo.Localization.TranslationManager.Translate("Err_NotPdfFormat", "Error: The printer is not in PDF format."));
                        return;
                    }

                    // Kiểm tra xem là PDF thật (pc3) hay là DWF fake
                    bool isRealPdf = ps.PlotConfigurationName.ToLower().EndsWith(".pc3");

                    bool isBusy = PlotFactory.ProcessPlotState == ProcessPlotState.BackgroundPlotInProgress ||
                                  PlotFactory.ProcessPlotState == ProcessPlotState.ForegroundPlotInProgress;

                    if (!isBusy)
                    {
                        using (PlotEngine engine = PlotFactory.CreatePublishEngine())
                        {
                            // One BeginPlot/EndPlot pair wraps the whole loop, and each block gets
                            // its own BeginDocument/EndDocument pair, so each block becomes a
                            // separate output.
                            engine.BeginPlot(null, null);
                            
                            // Numbering starts at 1, giving names like Plan_1.pdf, Plan_2.pdf for
                            // a drawing named Plan.dwg.
                            int fileCounter = 1;

                            foreach (ObjectId id in blockIds)
                            {
                                BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;

                                // Tính toán kích thước khối.
                                Autodesk.AutoCAD.DatabaseServices.Extents3d ext = br.GeometricExtents;

                                Autodesk.AutoCAD.PlottingServices.PlotInfo plotInfo = new Autodesk.AutoCAD.PlottingServices.PlotInfo();
                                Autodesk.AutoCAD.DatabaseServices.BlockTableRecord owner = tr.GetObject(br.OwnerId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.BlockTableRecord;
                                // The owner is model space, since the ids come from
                                // FindAllBlockInstances, so every page uses the Model layout.
                                plotInfo.Layout = owner.LayoutId;

                                // Use validator
                                PlotSettingsValidator plotValidator = PlotSettingsValidator.Current;
                                using PlotSettings overrideSettings = new PlotSettings(ps.ModelType);
                                // Changes are made to a fresh copy, so the named page setup stored
                                // in the drawing is not modified; the using declaration disposes
                                // the copy at the end of each iteration.
                                overrideSettings.CopyFrom(ps);
                                
                                // Đặt vùng In theo biên của khối
                                Autodesk.AutoCAD.DatabaseServices.Extents2d plotWindow = new Autodesk.AutoCAD.DatabaseServices.Extents2d(ext.MinPoint.X, ext.MinPoint.Y, ext.MaxPoint.X, ext.MaxPoint.Y);
                                
                                plotValidator.SetPlotWindowArea(overrideSettings, plotWindow);
                                // Setting the window area first gives the Window plot type an area
                                // to use. Scale-to-fit with centering then makes the block's
                                // extents fill the paper of the copied setup.
                                plotValidator.SetPlotType(overrideSettings, Autodesk.AutoCAD.DatabaseServices.PlotType.Window);
                                plotValidator.SetUseStandardScale(overrideSettings, true);
                                plotValidator.SetStdScaleType(overrideSettings, Autodesk.AutoCAD.DatabaseServices.StdScaleType.ScaleToFit);
                                plotValidator.SetPlotCentered(overrideSettings, true);

                                plotInfo.OverrideSettings = overrideSettings;
                                PlotInfoValidator infoValidator = new PlotInfoValidator();
                                // Validate merges the override settings with the device;
                                // MatchEnabled lets it choose matching media when the requested
                                // paper does not fit exactly.
                                infoValidator.MediaMatchingPolicy = MatchingPolicy.MatchEnabled;
                                infoValidator.Validate(plotInfo);

                                // Setup output file (Hỗ trợ cả tạo nhiều file PDF)
                                bool isPlotToFile = isRealPdf;
                                // For example, the third block of Plan.dwg is written to
                                // outputFolder\Plan_3.pdf.
                                string explicitFilename = isPlotToFile ? Path.Combine(outputFolder, $"{drawingName}_{fileCounter}.pdf") : null;
                                // An existing file with the same name is deleted first, so reruns
                                // replace earlier output instead of colliding with it.
                                if (isPlotToFile && File.Exists(explicitFilename)) File.Delete(explicitFilename);

                                // Bắt đầu trình gửi lệnh in (Tạo nên 1 lần cho mỗi Page)
                                engine.BeginDocument(plotInfo, doc.Name, null, 1, isPlotToFile, explicitFilename);

                                PlotPageInfo pageInfo = new PlotPageInfo();
                                // true marks this page as the last one of its document, since each
                                // document has a single page.
                                engine.BeginPage(pageInfo, plotInfo, true, null);

                                engine.BeginGenerateGraphics(null);
                                engine.EndGenerateGraphics(null);

                                engine.EndPage(null);

                                engine.EndDocument(null);
                                
                                // Chuyển sang số thứ tự tiếp theo
                                fileCounter++;
                            }

                            engine.EndPlot(null);
                        }
                        // The count reported is the number of ids passed in, not a count of files
                        // confirmed on disk.
                        ed.WriteMessage($"\nSuccessfully exported the {blockIds.Count} drawing to PDF at: {outputFolder}");
                    }
                    else
                    {
                        // When busy, nothing is plotted; the transaction is still committed below.
                        MyMsgBox.Show("\n" + LanvoRo.Localization.TranslationManager.Translate("Err_PrintBusy", "Error: The printing system is busy (Job Already in Progress). Please restart AutoCAD to reset the printing process."), LanvoRo.Localization.TranslationManager.Translate("Common_Error", "Error"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
                    }

                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions from any step, including a missing page setup name or a failed file
                // delete, are shown here; the finally block still runs.
                MyMsgBox.Show(ex.Message ?? "", "LanvoRo Notification!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
            }
            finally
            {
                // Restores the saved value on every exit path of the try block.
                Autodesk.AutoCAD.ApplicationServices.Application.SetSystemVariable("BACKGROUNDPLOT", originalBgPlot);
            }
        }
    }

    public class BatchPrintCmd : Support.ICadCommand
    {
        /// <summary>
        /// Registers the MSBatchPrint command, which creates a new BatchPrint and runs the whole
        /// flow each time.
        /// </summary>
        [CommandMethod("MSBatchPrint")]
        public override void Execute()
        {
            BatchPrint batchPrint = new BatchPrint();
            batchPrint.MsBatchPrint();
        }
    }
}
