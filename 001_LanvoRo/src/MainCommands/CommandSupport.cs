/*
 * Merges DWG files into the active drawing, folds the layers those files bring in into matching
 * layers, then sets paper sizes on the layouts and either saves the drawing or zooms it. The mode
 * comes from a JSON command file read by ReadExportSheets: when its visible-run flag is set,
 * AutoRunCmd is true, files come from the project folder with no prompts, layouts are sized from
 * the exported sheet lists, and the drawing is saved to the given path. The merge methods record
 * each merged file's name in _layoutNames, and the layout pass then uses that list to choose which
 * layouts to configure, delete or zoom. ReadExportSheets has to run before the other steps because
 * every mode check reads the flag it sets; until then the code takes the manual path.
 */
using Autodesk.AutoCAD.ApplicationServices;

using Autodesk.AutoCAD.DatabaseServices;

using Autodesk.AutoCAD.EditorInput;

using Autodesk.AutoCAD.Geometry;

using Autodesk.AutoCAD.Runtime;

using Autodesk.AutoCAD.Windows;

using LanvoRo.Lib;

using LanvoRo.Localization;

using LanvoRo.LanvoRoMessageBox;

using LanvoRo.Support;

using LanvoRo.Windows;

using Newtonsoft.Json;

using System;

using System.Collections.Generic;

using System.IO;

using System.Linq;

using System.Text.RegularExpressions;


using static LanvoRo.LanvoRoMessageBox.MyMsgBox;

namespace LanvoRo.MainCommands

{
    public class CommandSupport
    {
        /// <summary>
        /// Holds the stem of every file passed to a merge, added before its import is tried, so a
        /// file that failed still appears here. The layout pass matches whole layout names against
        /// this list to pick the layouts to configure in manual mode, to spare from deletion in
        /// auto mode and to zoom at the end.
        /// </summary>
        protected readonly List<string> _layoutNames = new List<string>();
        /// <summary>
        /// Overwritten with the current file's stem on each merge step, so after a merge it holds
        /// the last file's name.
        /// </summary>
        protected string _mlapps = "LanvoRo";

        // Printer & Layout Configuration
        protected List<string> _printerList = new List<string>();
        /// <summary>
        /// Sheet file paths from the command file. A file's position in this list is the index used
        /// into the paper width and height lists.
        /// </summary>
        protected List<string> _sheetFiles = new List<string>();
        protected List<string> _sheetFolders = new List<string>();

        private List<string> _orientationList;

        // Command Options
        private bool _changeColorEntity;

        /// <summary>
        /// Save target from the command file. In auto mode a non-empty path sends the drawing
        /// through the final save.
        /// </summary>
        protected string _filePath;
        private bool _genSheetSetManager;
        protected bool _mergeLayers;
        /// <summary>
        /// Total file count of the most recent merge, taken from the file list or from the
        /// per-folder counts.
        /// </summary>
        protected double _numberDwgs;

        // Merging & Import Options
        protected bool _autoAudit;

        // Printer Configuration
        protected string _printerName;
        /// <summary>
        /// Folder that a merge reads in auto mode in place of the file dialog.
        /// </summary>
        protected string _projectDir;
        protected List<double> _paperHeightList;
        protected List<double> _paperWidthList;
        private bool _rasterToOle;
        private bool _runAcadVisible;
        protected string _seMedia;
        /// <summary>
        /// Printer chosen in the saved printer settings. It replaces _printerName only when it
        /// differs from the first listed printer and a media name is set.
        /// </summary>
        protected string _sePrinter;
        private string _seSize;
        private bool _turnonPrinterSettings;


        private readonly string _hiddenLayerName = "Defpoints";
        /// <summary>
        /// With a total of 12 layouts, progress refreshes at processed counts 1, 5, 10 and 12. The
        /// check runs after every layout, so a count that does not change because a layout was
        /// skipped can be reported again.
        /// </summary>
        private const int ProgressUpdateInterval = 5;

        #region Progress & File Handling

        /// <summary>
        /// Shows the progress bar and positions it at the top if needed
        /// </summary>
        /// <param name="progressWindow">The progress window instance</param>
        private void ShowProgressBar(ProgressWindow progressWindow)
        {
            // The window is shown in both modes, and in auto mode it is then moved near the top of
            // the screen.
            progressWindow.Show();
            if (AutoRunCmd())
            {
                progressWindow.Top = 20;
            }
        }

        /// <summary>
        /// Retrieves DWG files from a folder, sorted by last write time
        /// </summary>
        /// <param name="folderPath">Path to search in</param>
        /// <returns>List of file paths</returns>
        private List<string> GetDwgFiles(string folderPath)
        {
            // Only the folder itself is searched, not its subfolders, and files come oldest first
            // by last write time. The merge order therefore follows when the sheets were written
            // rather than their names.
            return Directory.GetFiles(folderPath, "*.dwg", SearchOption.TopDirectoryOnly)
                            .Select(f => new FileInfo(f))
                            .OrderBy(fi => fi.LastWriteTime)
                            .Select(fi => fi.FullName)
                            .ToList();
        }

        /// <summary>
        /// Gets the next insertion point (Extra Point) based on the current database extents
        /// </summary>
        private Point2d GetExtraPoint(Database db, Point2d currentMaxPoint)
        {
            // Extents of the entire database
            Point3d min = db.Extmin;
            // The extents cover everything already in the drawing, including the sheets merged
            // from earlier folders.
            Point3d max = db.Extmax;

            // Height of the current content
            double height = max.Y - min.Y;

            // Y offset: content height plus the distance from the current point to the top
            double totalExtentHeight = height + (max.Y - currentMaxPoint.Y);

            // X is reset to 0. Example: extents from Y 0 to Y 100 and a current point at Y 40 give
            // 100 + (100 − 40) = 160, so the next folder starts at (0, 160).
            return new Point2d(0, totalExtentHeight); // Stack vertically (Y axis offset)
        }

        /// <summary>
        /// Merge drawings located in one selected folder
        /// </summary>
        protected void MergeDrawingsInOneFolder(Document activeDoc, ProgressWindow progressWindow)
        {
            // A cancelled dialog throws OperationCanceledException here, which leaves the method
            // before the progress bar appears. In auto mode the files keep their write-time order.
            var dwgFiles = SelectMergingFiles();

            ShowProgressBar(progressWindow);
            MergeProcess(activeDoc, dwgFiles, progressWindow);
        }

        /// <summary>
        /// Merge drawings manually selected by the user
        /// </summary>
        protected bool MergeDrawingsManually(Document activeDoc, ProgressWindow progressWindow)
        {
            // Files are sorted by name with numbers in natural order, which in auto mode replaces
            // the write-time order from GetDwgFiles. An empty list returns false without touching
            // the drawing, while a cancelled dialog throws instead of returning false.
            var dwgFiles = SortDwgFiles(SelectMergingFiles());

            if (dwgFiles.Any())
            {
                MergeProcess(activeDoc, dwgFiles, progressWindow);
                return true;
            }
            return false;
        }

        // --- Helper Methods ---

        private Point2d GetUserPoint(Document acDoc)
        {
            var acEditor = acDoc.Editor;
            var promptOptions = new PromptPointOptions("")
            {
                Message = TranslationManager.Translate("Prompt_PickPoint", "PICK A START POINT\nPress ESC = (0 0 0)")
            };

            // Any status other than OK, such as Escape, falls through to the origin below, as the
            // prompt text says.
            var promptResult = acEditor.GetPoint(promptOptions);

            if (promptResult.Status == PromptStatus.OK)
            {
                var pt = promptResult.Value;
                // Only X and Y of the picked point are kept; Z is dropped.
                return new Point2d(pt.X, pt.Y);
            }

            return Point2d.Origin; // Default if cancelled
        }
        /// <summary>
        /// Handles file selection, whether automatically from a folder or manually via user dialog
        /// </summary>
        private List<string> SelectMergingFiles()
        {
            if (AutoRunCmd())
            {
                // Auto mode reads every DWG in the project folder without showing a dialog.
                return GetDwgFiles(_projectDir);
            }
            else
            {
                var openFiles = new OpenFileDialog("Select DWG files", string.Empty, "dwg", string.Empty,
                    OpenFileDialog.OpenFileDialogFlags.AllowMultiple);

                // Before comparing, each run of digits in the full path is padded to ten places.
                // 'Sheet2' compares as 'Sheet0000000002' and so comes before 'Sheet10', whereas
                // plain string order would put 'Sheet10' first.
                if (openFiles.ShowModal() == true)
                {
                    // Sort based on filename alphanumeric
                    return openFiles.GetFilenames().ToList()
                        .OrderBy(s => Regex.Replace(s, @"(\d+)", match => match.Value.PadLeft(10, '0')))
                        .ToList();
                }
                else
                {
                    // Cancelling aborts the caller's whole command through this exception rather
                    // than returning an empty list.
                    throw new OperationCanceledException();
                }
            }
        }

        /// <summary>
        /// Executes the merge process for the selected list of files
        /// </summary>
        private void MergeProcess(Document activeDoc, List<string> dwgFiles, ProgressWindow progressWindow)
        {
            var acPoint2d = Point2d.Origin; // Default start point (0,0)

            // Only ask for point if not in auto mode
            if (!AutoRunCmd())
            {
                // In manual mode the user picks where the first sheet goes; auto mode always
                // starts at the origin.
                acPoint2d = GetUserPoint(activeDoc);
            }

            ShowProgressBar(progressWindow);
            // The file count becomes both the bar's maximum and _numberDwgs.
            _numberDwgs = progressWindow.ProgressBar.Maximum = dwgFiles.Count;

            // One import service handles every file and the retry, so whatever state it keeps
            // carries across all of them.
            SheetsImportService sheetsImport = new();

            // The lock covers every import, including the retry prompt and the second attempts.
            using (activeDoc.LockDocument())
            {
                // 1. First attempt
                var failedList = new List<string>();

                for (int i = 0; i < dwgFiles.Count; i++)
                {
                    var dwgPath = dwgFiles[i];
                    // The stem is recorded before the import is tried, so a failed file's name is
                    // still in _layoutNames and its layout stays eligible later.
                    _mlapps = Path.GetFileNameWithoutExtension(dwgPath);
                    _layoutNames.Add(_mlapps);
                    try
                    {
                        // ImportSheets receives the point by reference and may move it. Whatever
                        // value it leaves becomes the start for the next file and, later, for the
                        // retry.
                        sheetsImport.ImportSheets(dwgPath, ref acPoint2d, AutoRunCmd());
                    }
                    catch
                    {
                        // Any exception marks the file for the retry step instead of stopping the
                        // loop.
                        failedList.Add(dwgPath);
                    }

                    // Progress counts attempts whether they succeeded or not, e.g. 3/7 after the
                    // third of seven files.
                    UpdateProgress(progressWindow, TranslationManager.Translate("Prog_MergeDwg", "MERGE DRAWINGS"), i + 1, dwgFiles.Count);
                }

                // 2. Retry Loop
                RetryMerge(failedList, sheetsImport, ref acPoint2d);
            }
        }

        private void RetryMerge(List<string> failedFiles, SheetsImportService importService, ref Point2d maxPoint)
        {
            // Nothing is shown when every file imported on the first pass.
            if (failedFiles.Any())
            {
                var fileNames = failedFiles.Select(Path.GetFileName).ToList();
                var listString = string.Join("\n- ", fileNames);

                string MsgBoxMessage = string.Format(
                    TranslationManager.Translate("Msg_MergeRetry", "{0} drawing(s) could not be merged.\n- {1}\n" +
                    "---------------------------\n" +
                    "Do you want to merge the drawing(s) again?"),
                    failedFiles.Count, listString);

                const string MsgBoxTitle = "";
                // The question box is shown in auto mode too, so an automated run stops here for
                // an answer whenever a file failed.
                var result = Show(MsgBoxMessage, MsgBoxTitle, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

                if (result == System.Windows.MessageBoxResult.Yes)
                {
                    // Answering No ends the merge with the failed files left out.
                    List<string> failedFilesAgain = [];

                    foreach (var path in failedFiles)
                    {
                        try
                        {
                            // Retried files continue from the point where the first pass stopped.
                            importService.ImportSheets(path, ref maxPoint, AutoRunCmd());
                        }
                        catch
                        {
                            failedFilesAgain.Add(path);
                        }
                    }
                    // A file that fails twice is reported once and not tried again.
                    if (failedFilesAgain.Any())
                    {
                        var fileNamesAgain = failedFilesAgain.Select(Path.GetFileName).ToList();
                        var listStringAgain = string.Join("\n- ", fileNamesAgain);
                        string MsgBoxMessageAgain = string.Format(
                            TranslationManager.Translate("Msg_MergeFailedFinal", "We tried but the following drawings could not be merged!\n- {0}\n---------------------------\nYou can use the 'Merge Drawings' command (AutoCAD -> LanvoRo tab)."), listStringAgain);

                        Show(
                            MsgBoxMessageAgain,
                            string.Empty,
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Error);
                    }
                }
            }
        }
        /// <summary>
        /// Merge drawings located in multiple folders
        /// </summary>
        protected void MergeDrawingInFolders(Document activeDoc, List<string> folders, ProgressWindow progressWindow)
        {
            var acDb = activeDoc.Database;
            ShowProgressBar(progressWindow);
            // Counters
            progressWindow.ProgressBar.Maximum = folders.Count;
            // Per-folder file counts; their running sum becomes the bar's total as folders are
            // scanned.
            var numberDwgsList = new List<int>();

            // The first folder starts at the origin. This method asks for no point in either mode.
            var acPoint2d = Point2d.Origin;
            int counter = 0;

            using (activeDoc.LockDocument())
            {
                for (int h = 0; h < folders.Count; h++)
                {
                    // Folders are scanned one at a time, so the progress total grows as each is
                    // reached. For folders of 3 and 2 files the bar shows 1/3 to 3/3, then 4/5 and
                    // 5/5.
                    var dwgFiles = GetDwgFiles(folders[h]);
                    numberDwgsList.Add(dwgFiles.Count);

                    // If not the first folder, calculate offset based on existing extents
                    if (h > 0)
                    {
                        // Each later folder starts above the current extents, computed from the
                        // point where the previous folder ended.
                        acPoint2d = GetExtraPoint(acDb, acPoint2d);
                    }
                    // Each folder gets its own import service.
                    var sheetsImport = new SheetsImportService();

                    foreach (var dwgPath in dwgFiles)
                    {
                        _mlapps = Path.GetFileNameWithoutExtension(dwgPath);
                        _layoutNames.Add(_mlapps);
                        // No handler here: an import exception skips the remaining files and
                        // folders and leaves the method, with no retry.
                        sheetsImport.ImportSheets(dwgPath, ref acPoint2d, AutoRunCmd());
                        counter++;
                        UpdateProgress(progressWindow, TranslationManager.Translate("Prog_MergeDwg", "MERGE DRAWINGS"), counter, numberDwgsList.Sum());
                    }

                }
                // Set only after all folders are done, from the same counts that drove the bar.
                _numberDwgs = numberDwgsList.Sum();
            }
        }
        private void UpdateProgress(ProgressWindow progressWindow, string message, int current, int total)
        {
            // A null window turns progress reporting into a no-op, so callers may pass null.
            if (progressWindow == null)
                return;

            // Invoke runs the update on the window's UI thread and waits for it to finish.
            // Background priority lets pending input and rendering go first.
            progressWindow.Dispatcher.Invoke(() =>
            {
                progressWindow.ProgressBar.Value = current;
                // The maximum is reset on every call, overriding any maximum set earlier.
                progressWindow.ProgressBar.Maximum = total;

                // A total of 0 shows only the message, as the layer cleanup step uses it.
                if (total != 0)
                {
                    progressWindow.TbProgress.Text = $"{message} -> {current}/{total}";
                }
                else
                {
                    progressWindow.TbProgress.Text = message ?? "";
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }
        private List<string> SortDwgFiles(List<string> files)
        {
            // Same natural order as the dialog sort: digit runs are padded to ten places, so 'A9'
            // sorts before 'A10'.
            return files.OrderBy(f => Regex.Replace(f, @"(\d+)",
                m => m.Value.PadLeft(10, '0'))).ToList();
        }
        #endregion


        #region Merge Layers

        /// <summary>
        /// Merge Layers
        /// </summary>
        protected void MergeLayers(Document doc, ProgressWindow progressWindow)
        {
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Mapping: imported layer ID -> keeper layer ID
            var layerMapping = new Dictionary<ObjectId, ObjectId>();
            // Layers whose entities move to a keeper and which are erased in the cleanup step.
            var layersToDelete = new List<ObjectId>();
            // Imported layers chosen as keepers, with the names they take.
            var layersToRename = new Dictionary<ObjectId, string>();

            // All changes run in one transaction. The early return below disposes it without a
            // commit, and a failure in any step aborts it, so the layers are never left half
            // merged.
            using (doc.LockDocument())
            {
                using Transaction tr = db.TransactionManager.StartTransaction();
                try
                {
                    // 1. Collect Data
                    var importedLayers = new List<LayerInfo>();
                    var existingLayers = new Dictionary<string, ObjectId>();

                    CollectLayers(db, importedLayers, existingLayers, tr);


                    // Nothing to merge when no layer matches the imported pattern.
                    if (importedLayers.Count == 0) return;

                    // 2. Build Mapping & Logic
                    BuildMergeMapping(importedLayers, existingLayers, layerMapping, layersToDelete, layersToRename, progressWindow);

                    // 3. Apply Mapping (Heavy Operation)
                    if (layerMapping.Count > 0)
                    {
                        // Entities are moved to their keepers before the cleanup step erases the
                        // layers they used to sit on.
                        ApplyLayerMappingToEntities(db, layerMapping, tr, progressWindow);
                    }

                    // Progress for this step shows only the message.
                    UpdateProgress(progressWindow, TranslationManager.Translate("Prog_CleanupLayers", "CLEANUP LAYERS..."), 0, 0);
                    // 4. Cleanup (Rename & Delete)
                    ProcessLayerCleanup(tr, layersToDelete, layersToRename);

                    tr.Commit();
                    ed.WriteMessage($"\nMerged {layerMapping.Count} layers successfully.");
                }
                catch (System.Exception ex)
                {
                    // The abort undoes every mapping, rename and erase made so far.
                    ed.WriteMessage("\nLỗi Merge Layers: " + ex.Message);
                    tr.Abort();
                }
            }
        }
        private void CollectLayers(Database db, List<LayerInfo> importedLayers, Dictionary<string, ObjectId> existingLayers, Transaction tr)
        {
            var layerTable = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            foreach (ObjectId layerId in layerTable)
            {
                // Layer 0 is skipped by name, so it is neither merged nor a merge target.
                var layer = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForRead);

                // Skip Layer 0
                if (layer.Name == "0") continue;

                // Condition for identifying "Imported" layers
                bool isImported = !layer.IsLocked &&
                                  db.Clayer != layer.Id &&
                                  layer.Name.StartsWith("$") &&
                                  layer.Name.Count(c => c == '$') >= 2;

                // A layer counts as imported only if all four tests pass: unlocked, not current,
                // name starting with '$', and at least two '$' in the name. For example an
                // unlocked, non-current '$1$WALL' is imported, while 'WALL' or '$WALL' goes to the
                // existing set.
                var info = new LayerInfo(layer);

                // Existing layers are keyed by UniqLayerName, and on a duplicate key the first
                // layer met keeps the entry.
                if (isImported)
                {
                    importedLayers.Add(info);
                }
                else
                {
                    // Add to existing if not present
                    if (!existingLayers.ContainsKey(info.UniqLayerName))
                        existingLayers.Add(info.UniqLayerName, layer.Id);
                }
            }
        }

        /// <summary>
        /// Each UniqLayerName group ends with exactly one keeper: the existing layer of that name
        /// if there is one, or else the group's first member in natural name order, which is then
        /// renamed to the group name. Every other member is mapped to the keeper and scheduled for
        /// deletion. For example, an unmatched group of three gives one rename, two mappings and
        /// two deletions.
        /// </summary>
        private void BuildMergeMapping(
            List<LayerInfo> importedLayers,
            Dictionary<string, ObjectId> existingLayers,
            Dictionary<ObjectId, ObjectId> layerMapping,
            List<ObjectId> layersToDelete,
            Dictionary<ObjectId, string> layersToRename,
            ProgressWindow progressWindow)
        {
            // Group by name to merge duplicates within the imported set itself
            var groupedImported = importedLayers.GroupBy(l => l.UniqLayerName);
            // The group count is the progress total, and each group advances the bar by one.
            int totalGroups = groupedImported.Count();
            int processedGroups = 0;
            foreach (var group in groupedImported)
            {
                string uniqName = group.Key;
                processedGroups++;

                UpdateProgress(progressWindow, string.Format(TranslationManager.Translate("Msg_Analyzing", "ANALYZING... {0}"), uniqName), processedGroups, totalGroups);
                // Sort by full name with natural number order
                var layers = group.OrderBy(l => Regex.Replace(l.FullName, @"(\d+)",
                    m => m.Value.PadLeft(10, '0'))).ToList();

                ObjectId keeperId;

                if (existingLayers.TryGetValue(uniqName, out var existingId))
                {
                    // CASE A: Exists in current doc. All imported layers merge into THIS one.
                    keeperId = existingId;
                    // Every imported member, the first included, is mapped and erased, so only the
                    // layer that was already there keeps that name.
                    foreach (var l in layers)
                    {
                        layerMapping[l.Layer.Id] = keeperId;
                        layersToDelete.Add(l.Layer.Id);
                    }
                }
                else
                {
                    // CASE B: Does not exist in current doc. 
                    // We need to pick one imported layer to "Clean Name" and become the keeper.

                    // Take the first one
                    var primaryLayer = layers[0];
                    // The keeper keeps its own entities, so it gets no mapping entry and is not
                    // deleted.
                    keeperId = primaryLayer.Layer.Id;

                    // Schedule rename
                    if (!layersToRename.ContainsKey(keeperId))
                    {
                        // The rename is only queued here; it runs during cleanup, after the
                        // entities have moved.
                        layersToRename.Add(keeperId, uniqName);
                    }

                    // Merge the rest into this new keeper
                    for (int i = 1; i < layers.Count; i++)
                    {
                        layerMapping[layers[i].Layer.Id] = keeperId;
                        layersToDelete.Add(layers[i].Layer.Id);
                    }
                }
            }
        }

        private void ApplyLayerMappingToEntities(Database db, Dictionary<ObjectId, ObjectId> layerMapping, Transaction tr, ProgressWindow progressWindow)
        {
            var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);

            // Iterate all blocks (Paperspace layouts and Block definitions)
            foreach (ObjectId btrId in bt)
            {
                // The test admits every layout and every block that is not an external reference.
                // Xref blocks are left as they are, while ordinary block definitions are remapped
                // too.
                var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);

                // Only Layouts or non-XRef blocks
                if (btr.IsLayout || !btr.IsFromExternalReference)
                {
                    foreach (ObjectId entId in btr)
                    {
                        // Entities are opened for read and upgraded only when their layer is
                        // mapped, so untouched entities are never opened for write.
                        var ent = (Entity)tr.GetObject(entId, OpenMode.ForRead);

                        if (layerMapping.ContainsKey(ent.LayerId))
                        {
                            ent.UpgradeOpen();
                            ent.LayerId = layerMapping[ent.LayerId];
                        }

                        // A block reference's attributes are owned by it, not by the block.
                        if (ent is BlockReference br)
                        {
                            // Attributes are checked whether or not the reference itself moved.
                            foreach (ObjectId attId in br.AttributeCollection)
                            {
                                var att = (Entity)tr.GetObject(attId, OpenMode.ForRead);
                                if (!layerMapping.ContainsKey(att.LayerId)) continue;
                                att.UpgradeOpen();
                                att.LayerId = layerMapping[att.LayerId];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each loop catches errors per layer, so one failing layer does not stop the rest of the
        /// cleanup or the transaction. A keeper whose rename fails keeps its imported name but
        /// still holds the merged entities.
        /// </summary>
        private void ProcessLayerCleanup(
            Transaction tr,
            List<ObjectId> layersToDelete,
            Dictionary<ObjectId, string> layersToRename)
        {
            // 1. Rename Keepers
            foreach (var kvp in layersToRename)
            {
                try
                {
                    var layer = (LayerTableRecord)tr.GetObject(kvp.Key, OpenMode.ForWrite);
                    layer.Name = kvp.Value;
                }
                catch { /* Ignore rename errors, name collision might occur */ }
            }

            // 2. Delete Old Layers
            foreach (var id in layersToDelete)
            {
                try
                {
                    var layer = (LayerTableRecord)tr.GetObject(id, OpenMode.ForWrite);
                    // The erase is made inside the caller's transaction and takes effect when that
                    // transaction commits.
                    if (!layer.IsErased)
                        layer.Erase(true);
                }
                catch { /* Ignore if layer cannot be deleted (e.g., system layer) */ }
            }
        }

        #endregion

        #region Override New Layouts

        /// <summary>
        /// Update layouts: plot size, printer, settings
        /// </summary>
        protected void OverrideNewLayouts(ProgressWindow progressWindow)
        {
            // Works on whichever document is active, not on one passed in.
            var acDoc = Application.DocumentManager.MdiActiveDocument;
            var acDb = acDoc.Database;
            var acEd = acDoc.Editor;

            try
            {
                using (acDoc.LockDocument())
                {
                    using (var tr = acDoc.TransactionManager.StartTransaction())
                    {
                        var layoutDict = (DBDictionary)tr.GetObject(acDb.LayoutDictionaryId, OpenMode.ForRead);
                        // Ids are copied into a list first, so deleting a layout inside the loop
                        // does not disturb the dictionary being read.
                        var layoutIds = layoutDict.Cast<System.Collections.DictionaryEntry>()
                            .Select(e => (ObjectId)e.Value).ToList();

                        // total counts every dictionary entry, including Model and any layout
                        // deleted below, while processed counts only configured layouts.
                        int total = layoutIds.Count;
                        int processed = 0;

                        foreach (var layoutId in layoutIds)
                        {
                            // A failing layout is logged and the loop goes on; the changes to the
                            // other layouts are still committed.
                            try
                            {
                                bool wasProcessed = ProcessSingleLayout(tr, layoutId);

                                if (wasProcessed)
                                    processed++;

                                // Update progress less frequently to avoid UI lag
                                if (processed == 1 || processed % ProgressUpdateInterval == 0 || processed == total)
                                {
                                    string msg = TranslationManager.Translate("Prog_RegenLayout", "REGENERATING LAYOUT");
                                    UpdateProgress(progressWindow, msg, processed, total);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                acEd.WriteMessage($"\nError processing layout {layoutId}: {ex.Message}");
                            }
                        }

                        tr.Commit();
                    }
                }

                // Runs after the commit and outside the document lock.
                HandlePostProcessing(progressWindow, acDoc, acDb);
            }
            catch (System.Exception ex)
            {
                acEd.WriteMessage("\nCritical Error in OverrideNewLayouts: " + ex.Message);
            }
        }

        private bool ProcessSingleLayout(Transaction tr, ObjectId layoutId)
        {
            // The using statement disposes the opened layout when the method returns. The method
            // returns true only for a layout that was configured.
            using var layout = tr.GetObject(layoutId, OpenMode.ForWrite) as Layout;
            if (layout == null) return false;

            // 1. Check for Deletion criteria
            if (ShouldDeleteLayoutLogic(layout))
            {
                // Deleted through LayoutManager by name. Returning false keeps it out of the
                // processed count.
                LayoutManager.Current.DeleteLayout(layout.LayoutName);
                return false;
            }

            // 2. Skip Model Space
            if (layout.ModelType) return false;

            // 3. Filter by allowed names (if not in auto mode)
            // The whole layout name is looked up in _layoutNames, the names of the merged files.
            if (!AutoRunCmd() && !_layoutNames.Contains(layout.LayoutName))
            {
                // In manual mode, only layouts named after a merged file are configured.
                return false;
            }

            // 4. Configure the Layout
            ApplyLayoutConfiguration(layout);

            return true;
        }

        private bool ShouldDeleteLayoutLogic(Layout layout)
        {
            // Only delete automatically if in Auto Mode
            if (!AutoRunCmd()) return false;

            // Only the first two tabs ending in 1 or 2 are removed; a merged sheet is never one
            if (layout.TabOrder > 2 || _layoutNames.Contains(layout.LayoutName)) return false;

            // Examples: 'Layout1' yields '1' and 'Layout2' yields '2', so both are deleted when
            // their tab order is at most 2. 'Layout10' yields '10' and stays, and 'Model' yields
            // '' so the parse fails and it stays. The digits need a non-digit before them, so '12'
            // yields nothing.
            var sNums = ExtractLastNumbers(layout.LayoutName);
            return int.TryParse(sNums, out int num) && num > 0 && num <= 2;
        }

        private void ApplyLayoutConfiguration(Layout layout)
        {
            if (LayoutManager.Current.CurrentLayout != layout.LayoutName)
            {
                LayoutManager.Current.CurrentLayout = layout.LayoutName;
            }

            var psv = PlotSettingsValidator.Current;
            // Printer settings are read from disk again for every layout, so the latest saved file
            // is used each time.
            ReadPrinterSettings();

            // Paper sizes are applied only in auto mode. The layout is named after its sheet file,
            // so it takes the paper listed at that file's place in the export; a layout of no
            // listed file keeps its current settings. The height list is as long as the width list.
            if (AutoRunCmd())
            {
                // Matching is by file stem, so 'sheets\A-101.dwg' matches a layout named 'A-101'.
                int index = _sheetFiles.FindIndex(f => Path.GetFileNameWithoutExtension(f) == layout.LayoutName);
                if (index >= 0 && index < _paperWidthList.Count) ConfigurePaperSize(psv, layout, index);
            }
        }

        private void ConfigurePaperSize(PlotSettingsValidator psv, Layout layout, int index)
        {
            double width = _paperWidthList[index];
            double height = _paperHeightList[index];

            var setPaper = new SetLayoutPaper();

            // With printers ['P1', 'P2'], a chosen 'P2' and a media name set, the custom printer
            // path is used. A chosen 'P1', an empty media name or an empty list falls back to
            // _printerName.
            bool useCustomPrinter = _printerList.Any() &&
                                    _sePrinter != _printerList.First() &&
                                    !string.IsNullOrEmpty(_seMedia);
            if (useCustomPrinter)
            {
                setPaper.SetPaperSize(psv, _sePrinter, layout, width, height, _seMedia);
            }
            else
            {
                setPaper.SetPaperSize(psv, _printerName, layout, width, height, false);
            }
        }

        // --- Helper & Static Methods ---

        private void HandlePostProcessing(ProgressWindow progressWindow, Document doc, Database db)
        {
            // Runs in both modes, before saving or zooming.
            ChangeMTextInBlock.ChangeTextBlockLayout();

            // Auto mode with an empty path takes the same branch as manual mode.
            if (AutoRunCmd() && !string.IsNullOrEmpty(_filePath))
            {
                FinalStep(doc, _filePath);
            }
            else
            {
                HandleReopenOrZoom(doc, db, progressWindow);
            }
        }

        private void FinalStep(Document document, string filePath)
        {

            // Ensure file doesn't exist before saving
            if (File.Exists(filePath))
            {
                // A failed delete is ignored, and SaveAs then meets the existing file.
                try { File.Delete(filePath); } catch (System.Exception) { }
            }

            document.Database.SaveAs(filePath, true, DwgVersion.Current, null);
            // Both command strings are queued to the command line in this order, and the trailing
            // space submits each one.
            document.SendStringToExecute("_MsZoomLayouts ", true, false, false);
            document.SendStringToExecute("_MsSuccessDialog ", true, false, false);

            // Only constructed; the instance is not kept.
            if (_genSheetSetManager) new SheetSetManager();
        }

        private void HandleReopenOrZoom(Document doc, Database db, ProgressWindow progressWindow)
        {
            var docPath = db.Filename;
            var docName = doc.Name;

            // A drawing that was never saved has an empty Filename. That case, or a filename that
            // does not contain the document's name, sends the drawing through FinalStep to a copy
            // in the temp folder, replacing any file already there.
            if (string.IsNullOrEmpty(docPath) || !docPath.Contains(docName))
            {
                string newPath = Path.Combine(Path.GetTempPath(), doc.Name);
                if (File.Exists(newPath)) File.Delete(newPath);
                FinalStep(doc, newPath);
            }
            else
            {
                // Otherwise the drawing is not saved; only the merged layouts are zoomed.
                new ZoomAllLayouts().ZoomLayoutsCheck(_layoutNames);
            }
        }

        private static string ExtractLastNumbers(string input)
        {
            Match match = Regex.Match(input, @"\D+(\d+)$");
            return match.Success ? match.Groups[1].Value : "";
        }

        #endregion

        #region Support

        /// <summary>
        /// Auto run acad
        /// </summary>
        /// <returns></returns>
        protected bool AutoRunCmd()
        {
            // The mode flag comes only from the command file. Before ReadExportSheets runs it is
            // false, so every mode check takes the manual path.
            return _runAcadVisible;
        }
        /// <summary>
        /// Write Json for running command
        /// </summary>
        protected void WriteExportSheets()
        {
            if (AutoRunCmd())
            {
                // The written command has every run flag false, so a later ReadExportSheets of
                // this file switches to manual mode. The three merge options are carried over, and
                // properties not set here are written with their default values.
                var exportSheets = new ExportSheetsClassForAcad
                {
                    ChangeColorEntity = false,
                    RasterToOle = false,
                    RunAcadSilent = false,
                    RunAcadVisible = false,
                    MergeLayers = _mergeLayers,
                    AutoAudit = _autoAudit,
                    GenSheetSetManager = _genSheetSetManager,
                };
                string jsonString = JsonConvert.SerializeObject(exportSheets, Formatting.Indented);
                File.WriteAllText(AcadAppFolder.AcadCmd, jsonString);
            }
        }
        /// <summary>
        /// Read Json sended from LanvoRo for acad task
        /// </summary>
        protected void ReadExportSheets()
        {
            try
            {
                // A missing, unreadable or invalid file, or one that deserializes to null, is
                // swallowed and every field keeps its previous value.
                var jsonString = File.ReadAllText(AcadAppFolder.AcadCmd);
                var exportSheets = JsonConvert.DeserializeObject<ExportSheetsClassForAcad>(jsonString);
                _runAcadVisible = exportSheets.RunAcadVisible;
                // The lists are taken as deserialized and can be null when the JSON lacks them.
                _sheetFiles = exportSheets.SheetFiles;
                _sheetFolders = exportSheets.SheetFolder;
                _paperWidthList = exportSheets.PaperWidthList;
                _paperHeightList = exportSheets.PaperHeightList;
                _printerName = exportSheets.PrinterName;
                _orientationList = exportSheets.OrientationList;
                _changeColorEntity = exportSheets.ChangeColorEntity;
                _rasterToOle = exportSheets.RasterToOle;
                _filePath = exportSheets.FilePath;
                _projectDir = exportSheets.ProjectDir;
                _mergeLayers = exportSheets.MergeLayers;
                _autoAudit = exportSheets.AutoAudit;
                _genSheetSetManager = exportSheets.GenSheetSetManager;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Read saved printer settings
        /// </summary>
        protected void ReadPrinterSettings()
        {
            try
            {
                // Without a settings file the printer fields keep their previous values.
                // _printerList stays empty at first, and a file without a printer list leaves it
                // empty, which turns off the custom printer path.
                if (!File.Exists(AcadAppFolder.PrinterSettings))
                {
                    return;
                }

                var jsonString = File.ReadAllText(AcadAppFolder.PrinterSettings);
                AcadPrinters aPrinter = JsonConvert.DeserializeObject<AcadPrinters>(jsonString);
                // A settings file without a printer list gives an empty list rather than null,
                // which turns off the custom printer path.
                _printerList = aPrinter.Printers ?? new List<string>();
                _sePrinter = aPrinter.SePrinter;
                _seSize = aPrinter.SeSize;
                _seMedia = aPrinter.SeMedia;
                _turnonPrinterSettings = aPrinter.TurnOnPrinterSettings;

            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Read printer settings and show the settings window if turned on
        /// </summary>
        protected void SetPrinterSettings()
        {
            ReadPrinterSettings();
            // The window is built on every call but shown modally only when the saved settings
            // turn it on.
            var prnSetting = new SettingWindow.PrinterSettingsWd();
            if (_turnonPrinterSettings)
            {
                prnSetting.ShowDialog();
            }
        }

        #endregion

    }
}
