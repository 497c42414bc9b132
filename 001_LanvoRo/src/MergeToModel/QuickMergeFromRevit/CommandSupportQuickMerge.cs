/*
 * Merges each .dwg file found directly in the project folder into the active drawing, then walks
 * the resulting layout tabs. ReadExportSheets takes the folder from a JSON settings file.
 * MergeDrawingsInOneFolder lists the files oldest-modified first and passes them to MergeProcess.
 * MergeProcess imports each file under a document lock, records its base name, and offers one
 * retry for failures. OverrideNewLayouts then deletes early tabs numbered 1 or 2 and checks the
 * other layouts against the recorded names, pushing progress to a window through its dispatcher.
 */
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using LanvoRo.MainCommands;
using LanvoRo.Windows;
using LanvoRo.Localization;
using System.Collections;
using System.Collections.Generic;
using LanvoRo.Lib;
using LanvoRo.LanvoRoMessageBox;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Windows.Controls;
namespace LanvoRo.MergeToModel.QuickMergeFromRevit
{
    /// <summary>
    /// State is shared across calls: _projectDir must be set by ReadExportSheets before a merge,
    /// and _layoutNames is filled by MergeProcess and read by OverrideNewLayouts, so the calls must
    /// run in that order.
    /// </summary>
    public class CommandSupportQuickMerge
    {

        private readonly string _hiddenLayerName = "Defpoints";

        private void ShowProgressBar(ProgressWindow progressWindow)
        {
            progressWindow.Show();
            // Top is set after Show, which places the window 20 units from the top of the screen.
            progressWindow.Top = 20;
        }


        /// <summary>
        /// Set to the file count at the start of each MergeProcess run.
        /// </summary>
        protected double NumberDwgs;

        private List<string> GetDwgFiles(string folderPath)
        {
            // Subfolders are not searched, and an empty folder gives an empty list. Files are
            // ordered by last write time, oldest first.
            return Directory.GetFiles(folderPath, "*.dwg", SearchOption.TopDirectoryOnly)
                .Select(f => new FileInfo(f))
                .OrderBy(fi => fi.LastWriteTime) // 🔥 Sort by Modified Date
                .Select(fi => fi.FullName) // Convert back to string paths
                .ToList();
        }

        protected void MergeDrawingsInOneFolder(Document activeDoc, ProgressWindow progressWindow)
        {
            var mergingDwgFile = SelectMergingFiles();
            ShowProgressBar(progressWindow);
            MergeProcess(activeDoc, mergingDwgFile, progressWindow);
        }
        protected string _projectDir;

        private List<string> SelectMergingFiles()
        {
            return GetDwgFiles(_projectDir).ToList();
        }
        /// <summary>
        /// Holds each merged file's name without extension. Names are only added here, never
        /// removed.
        /// </summary>
        protected readonly List<string> _layoutNames = new List<string>();
        /// <summary>
        /// Overwritten with each file's base name during a merge, so it ends up holding the last
        /// file's name.
        /// </summary>
        protected string _mlapps = "LanvoRo";
        private void MergeProcess(Document activeDoc, List<string> dwgFiles, ProgressWindow progressWindow)
        {
            // The same maxPoint is passed by ref to every import and retry, so any change one
            // ImportSheets call makes is seen by the next.
            var maxPoint = new Point2d(0, 0);
            ShowProgressBar(progressWindow);
            // For 12 files, both the bar maximum and NumberDwgs become 12.
            NumberDwgs = progressWindow.ProgressBar.Maximum = dwgFiles.Count;
            SheetsImportService  importService = new SheetsImportService();
            // The lock stays held for all imports and for the retry, including its message boxes.
            using (activeDoc.LockDocument())
            {
                var failedFiles = new List<string>();
                int index = 0;
                for (var iFile = 0; iFile < dwgFiles.Count; iFile++)
                {
                    var file = dwgFiles[iFile];
                    _mlapps = Path.GetFileNameWithoutExtension(file);
                    // The name is recorded before the import, so a file that fails to import still
                    // counts as an expected layout name.
                    _layoutNames.Add(_mlapps);
                    try
                    {
                        importService.ImportSheets(file, ref maxPoint, true);
                    }
                    catch
                    {
                        // Any exception only queues the file for retry, and the loop moves on to
                        // the next file.
                        failedFiles.Add(file);
                    }

                    index++;
                    // index counts attempted files, not successful ones, so the bar reaches the
                    // total even with failures. For example, the third of 12 files shows "->
                    // 3/12".
                    UpdateProgress(progressWindow, TranslationManager.Translate("Prog_MergeDwg", "MERGE DRAWINGS"), index, dwgFiles.Count);

                }
                RetryMerge(failedFiles,importService, ref maxPoint);
            }
        }
        private const int ProgressUpdateInterval = 5;
        private void RetryMerge(List<string> failedFiles, SheetsImportService importService, ref Point2d maxPoint)
        {
            // With no failures there is no prompt at all.
            if (!failedFiles.Any()) return;
            var failedFileNames = failedFiles.Select(Path.GetFileName).ToList();
            string message = $"{failedFiles.Count} drawing(s) could not be merged.\n" +
                             $"- {string.Join("\n- ", failedFileNames)}\n" +
                             "---------------------------\nDo you want to merge the drawing(s) again?";
            // Any answer other than Yes ends without a retry.
            if (MyMsgBox.Show(message, string.Empty, System.Windows.MessageBoxButton.YesNo,System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes) return;
            var stillFailed = new List<string>();
            // Each failed file gets exactly one more attempt, without progress updates.
            foreach (var file in failedFiles)
            {
                try
                {
                    importService.ImportSheets(file, ref maxPoint, true);
                }
                catch
                {
                    stillFailed.Add(file);
                }
            }

            // Files that fail the second time are only reported; they are not tried again.
            if (stillFailed.Any())
            {
                MyMsgBox.Show($"We are sorry! We tried but the following drawings could not be merged!\n- " +
                              string.Join("\n- ", stillFailed.Select(Path.GetFileName)) + "\n" +
                              "---------------------------\nYou can use the 'Merge Drawings' command to merge separate files (AutoCAD -> LanvoRo tab).",
                              string.Empty, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void UpdateProgress(ProgressWindow progressWindow, string message, int current, int total)
        {
            if (progressWindow == null) return;
            // Dispatcher.Invoke is synchronous, so the caller waits until the window's thread has
            // applied the update.
            progressWindow.Dispatcher.Invoke(() =>
            {
                // Update the value properly
                progressWindow.ProgressBar.Value = current;

                // Dynamically adjust the maximum value
                progressWindow.ProgressBar.Maximum = total;

                // Set the text content
                if (total != 0)
                    progressWindow.TbProgress.Text = $"{message} -> {current}/{total}";
                else
                    progressWindow.TbProgress.Text = message ?? "";
            }, DispatcherPriority.Background);
        }
        /// <summary>
        /// For example, "S2" becomes "S0000000002", which sorts before "S0000000010" instead of
        /// after "S10".
        /// </summary>
        private List<string> SortDwgFiles(List<string> files)
        {
            // Pad every number with zeros so that numbers sort in natural order
            return files.OrderBy(f => Regex.Replace(f, @"(\d+)", m => m.Value.PadLeft(10, '0'))).ToList();
        }
        /// <summary>
        /// Works on whichever document is active, not on a document passed in.
        /// </summary>
        protected void OverrideNewLayouts(ProgressWindow progressWindow)
        {
            Document doc =
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database database = doc.Database;
            Editor ed = doc.Editor;

            // A failure in one layout is written to the command line and the loop continues. A
            // failure outside the loop, including in ChangeMTextInBlock, is caught below and never
            // rethrown.
            try
            {
                using (doc.LockDocument())
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        var layoutDict = (DBDictionary)tr.GetObject(database.LayoutDictionaryId, OpenMode.ForRead);
                        // Ids are copied to a list first, so the loop does not enumerate the
                        // layout dictionary while DeleteLayout removes entries from it.
                        List<ObjectId> layoutIds = layoutDict.Cast<DictionaryEntry>().Select(e => (ObjectId)e.Value).ToList();

                        // 1. Initialize Progress UI
                        int totalLayouts = layoutIds.Count;
                        int position = 0; // The layouts gone through, processed or not
                        int validLayoutIndex = 0; // The counter for your formatted layout names

                        foreach (ObjectId layoutId in layoutIds)
                        {
                            try
                            {
                                position++;
                                // Helper returns true if the layout belongs to a merged drawing
                                // We pass 'validLayoutIndex' by ref to increment it inside the helper
                                ProcessSingleLayout(tr, layoutId, ref validLayoutIndex);

                                //2. Update Progress EVERY 5 ITEMS (or on 1st and last)
                                // This drastically reduces Dispatcher overhead. The count is of
                                // the layouts gone through, so it ends at the total.
                                if (position == 1 ||
                                    position % ProgressUpdateInterval == 0 ||
                                    position == totalLayouts)
                                {
                                    // With 12 layouts, updates are shown at positions 1, 5, 10 and
                                    // 12.
                                    UpdateProgress(progressWindow, "REGENERATING LAYOUT", position, totalLayouts);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                ed.WriteMessage($"\nError processing layout {layoutId}: {ex.Message}");
                            }
                        }


                        tr.Commit();
                    }
                }
                // Runs after the transaction is committed and the document lock is released.
                ChangeMTextInBlock.ChangeTextBlockLayout();
            }
            catch (System.Exception ex)
            {
                ed.WriteMessage("\nCritical Error in OverrideNewLayouts: " + ex.Message);
            }
        }
        /// <summary>
        /// Returns true, and increments validLayoutIndex, only for a layout whose whole name equals
        /// a recorded file name. The deletion check runs before the Model check, but "Model" yields
        /// no trailing number and is therefore kept.
        /// </summary>
        private bool ProcessSingleLayout(Transaction tr, ObjectId layoutId, ref int validLayoutIndex)
        {
            using (Layout layout = tr.GetObject(layoutId, OpenMode.ForWrite) as Layout)
            {
                // An id that does not open as a Layout is skipped.
                if (layout == null) return false;

                // Logic: Delete 'Layout1' or 'Layout2'
                if (ShouldDeleteLayoutLogic(layout))
                {
                    // Deletion goes through the LayoutManager of the current document, by name.
                    LayoutManager.Current.DeleteLayout(layout.LayoutName);
                    return false; // Deleted, not processed
                }

                if (layout.ModelType) return false; // Skip original 'Model' tab

                // The whole name is matched against the stored file names.
                if (!_layoutNames.Contains(layout.LayoutName))
                {
                    return false;
                }
                validLayoutIndex++;
                return true;
            }
        }

        /// <summary>
        /// For example, "Layout1" at tab order 1 yields "1" and is deleted, while "Layout3" yields
        /// 3 and is kept. "Sheet 02" parses to 2 and is deleted.
        /// </summary>
        private bool ShouldDeleteLayoutLogic(Layout layout)
        {
            // Only tabs at order 0 to 2 are candidates, so a later tab called "Layout1" is kept,
            // and so is a merged sheet, whatever its name ends in.
            if (layout.TabOrder > 2 || _layoutNames.Contains(layout.LayoutName)) return false; // Only the first tabs can be default layouts

            string numStr = ExtractLastNumbers(layout.LayoutName);
            // If the number is 1 or 2, it is a default layout we want to delete
            return int.TryParse(numStr, out int num) && num > 0 && num <= 2;
        }
        private static string ExtractLastNumbers(string input)
        {
            // The match needs at least one non-digit before the trailing digits. An all-digit name
            // such as "12" gives no match and returns "", which TryParse rejects.
            Match match = Regex.Match(input, @"\D+(\d+)$");
            return match.Success ? match.Groups[1].Value : "";
        }
        protected void ReadExportSheets()
        {
            try
            {
                // A read or parse failure is passed on with its cause, since the merge has no
                // folder without it.
                string json = File.ReadAllText(AcadAppFolder.ScaleList);
                var layoutScaleInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<LayoutScaleInfo>(json);
                _projectDir = layoutScaleInfo.ProjectDir;
            }
            catch (Exception ex) {
                // The original exception is kept as InnerException. A file holding only null
                // deserializes to null, and the resulting exception is wrapped here as well.
                throw new InvalidOperationException("The export settings could not be read: " + ex.Message, ex);
            }
        }
    }

}
