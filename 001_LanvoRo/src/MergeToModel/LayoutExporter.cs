/*
 * Exports each paper-space layout of the active drawing to its own DWG in a "LayoutToModel"
 * folder, and records one scale factor per layout for a later merge step. ExportAllLayouts reads
 * its options from the scale-list JSON and shows the settings dialog unless that file marks an
 * automatic run. It then moves viewports onto a hidden, non-plotting layer, picks each layout's
 * scale, writes the scales back, and queues a generated AutoCAD script. The script exports one
 * layout at a time and calls back into MsStepProgress and MsCloseProgress. Those commands share
 * the static progress window and counters with ExportAllLayouts, and OnScriptCancelled clears the
 * same state if a command is cancelled or fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Lib;
using LanvoRo.Localization;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Windows;
using Newtonsoft.Json;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.MergeToModel
{
    public class LayoutExporter
    {
        /// <summary>
        /// Static so that the separate MsStepProgress and MsCloseProgress command calls, and the
        /// static cancel handler, reach the window created by ExportAllLayouts; null means no
        /// export is running.
        /// </summary>
        private static ProgressWindow _progWin;
        /// <summary>
        /// Counters shared with StepProgress: the total is the number of paper layouts, and
        /// _currentLayout is reset to 0 before each script is queued.
        /// </summary>
        private static int _totalLayouts;
        private static int _currentLayout;

        // Prevent null reference by initializing list inline
        private List<double> _resultScales = new List<double>();
        /// <summary>
        /// Also written to the scale-list file as ExportedDirectory alongside the scale factors.
        /// </summary>
        private string _exportedDirectory;

        public void ExportAllLayouts()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // This first read decides whether the dialog is needed: _isAuto is true only when the
            // file says so (the dialog writes true, this class writes false after each run), and
            // if the file can't be read it stays false so the dialog is shown.
            ReadLayoutScaleInfo();

            if (!_isAuto)
            {
                // The authorization check runs only on the interactive path; a false result ends
                // the command before anything in the drawing or on disk changes.
                var authService = new AuthServiceLs();
                bool isValid = authService.Execute();

                if (!isValid)
                    return;

                LayoutExporterWd dialog = new LayoutExporterWd();
                bool? result = dialog.ShowDialog();
                if (result == false) return;

                // The dialog has just written the user's choice to the scale-list file.
                ReadLayoutScaleInfo();
            }

            // Determine export directory 
            string dwgFilePath = db.Filename;
            // An unsaved drawing has an empty file name, so the project directory from the
            // settings file is used instead; without one there is no folder to export to.
            if (string.IsNullOrEmpty(dwgFilePath))
            {
                if (string.IsNullOrEmpty(_projectDir))
                {
                    MyMsgBox.Show("Save the drawing first: it has no folder to export the layouts to.",
                        "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                    return;
                }

                // Use the project directory from JSON
                _exportedDirectory = Path.Combine(_projectDir, "LayoutToModel");
            }
            else
            {
                // Use the current DWG file's directory
                _exportedDirectory = Path.Combine(Path.GetDirectoryName(dwgFilePath), "LayoutToModel");
            }

            // The old folder is removed recursively so files from an earlier export can't mix with
            // this run's output; if deletion fails, the command stops before the drawing is
            // touched.
            if (Directory.Exists(_exportedDirectory))
            {
                try
                {
                    Directory.Delete(_exportedDirectory, true);
                }
                catch (System.Exception ex)
                {
                    MyMsgBox.Show(string.Format(
                            TranslationManager.Translate("Msg_DeleteError", "Unable to delete {0} due to: {1}"),
                            _exportedDirectory, ex.Message),
                        "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                    return;
                }
            }

            Directory.CreateDirectory(_exportedDirectory);

            List<string> targetLayouts = new List<string>();
            List<(string Name, int Order)> sortedLayouts = new List<(string Name, int Order)>();
            List<(double Scale, int Order)> sortedScales = new List<(double Scale, int Order)>();
            // Viewports are moved onto this layer so their borders neither show nor plot in the
            // exported drawings.
            string hiddenLayerName = "VP_Hidden_Border";

            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    LayerTable lt = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                    ObjectId hiddenLayerId = ObjectId.Null;

                    // A new layer is created off and non-plottable; an existing layer of this name
                    // is forced back to those two settings.
                    if (!lt.Has(hiddenLayerName))
                    {
                        lt.UpgradeOpen();
                        LayerTableRecord ltr = new LayerTableRecord();
                        ltr.Name = hiddenLayerName;
                        ltr.IsOff = true;
                        ltr.IsPlottable = false;

                        hiddenLayerId = lt.Add(ltr);
                        tr.AddNewlyCreatedDBObject(ltr, true);
                    }
                    else
                    {
                        hiddenLayerId = lt[hiddenLayerName];

                        LayerTableRecord ltr = tr.GetObject(hiddenLayerId, OpenMode.ForWrite) as LayerTableRecord;
                        ltr.IsOff = true;
                        ltr.IsPlottable = false;
                    }

                    DBDictionary layoutDict = tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;

                    // Every layout is visited, but the Model layout is skipped, so only
                    // paper-space tabs are exported and given a scale.
                    foreach (DBDictionaryEntry entry in layoutDict)
                    {
                        Layout layout = tr.GetObject(entry.Value, OpenMode.ForRead) as Layout;

                        if (layout != null && !layout.ModelType)
                        {
                            List<double> layoutScales = new List<double>();

                            // Names and scales are both keyed by TabOrder and later sorted the
                            // same way, so entry i of ScaleFactors belongs to the i-th exported
                            // layout.
                            sortedLayouts.Add((layout.LayoutName, layout.TabOrder));

                            BlockTableRecord btr =
                                tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;

                            foreach (ObjectId id in btr)
                            {
                                // Entities are filtered by DXF class name before opening, so only
                                // viewports are opened for write; those whose Number is not 1 go
                                // onto the hidden layer and contribute their CustomScale.
                                if (id.ObjectClass.DxfName == "VIEWPORT")
                                {
                                    Viewport vp = tr.GetObject(id, OpenMode.ForWrite) as Viewport;

                                    if (vp != null && vp.Number != 1)
                                    {
                                        vp.LayerId = hiddenLayerId;

                                        layoutScales.Add(vp.CustomScale);
                                    }
                                }
                            }

                            // Scale choice per layout: no viewports or the keep-layout-scale
                            // option gives 0; equal scales (within 1e-8) give that scale; mixed
                            // scales give 0 with GetExactScale, else the smallest. Example: 0.02
                            // and 0.02 give 0.02, while 0.02 and 0.01 give 0.01, or 0 with
                            // GetExactScale.
                            if (layoutScales.Count == 0 || _keepLayoutScale)
                            {
                                sortedScales.Add((0, layout.TabOrder));

                                continue;
                            }

                            var firstScale = layoutScales[0];

                            bool allSameScale = layoutScales.All(s => Math.Abs(s - firstScale) < 0.00000001);

                            if (allSameScale)
                            {
                                sortedScales.Add((firstScale, layout.TabOrder));

                                continue;
                            }

                            if (_getExactScale)
                            {
                                sortedScales.Add((0, layout.TabOrder));
                            }
                            else
                            {
                                sortedScales.Add((layoutScales.Min(), layout.TabOrder));
                            }
                        }
                    }

                    _resultScales = sortedScales.OrderBy(lay => lay.Order).Select(lay => lay.Scale)
                        .ToList();
                    
                    // Written inside the transaction before Commit, so a write failure throws out
                    // of the using block and the transaction is disposed uncommitted, undoing the
                    // layer and viewport changes.
                    WriteLayoutScaleInfo();

                    tr.Commit();
                }
            }

            targetLayouts = sortedLayouts.OrderBy(lay => lay.Order).Select(lay => lay.Name).ToList();

            _totalLayouts = targetLayouts.Count;
            _currentLayout = 0;

            if (_progWin == null)
            {
                _progWin = new ProgressWindow();
                Application.ShowModelessWindow(_progWin);
            }

            _progWin.ProgressBar.Maximum = _totalLayouts;
            _progWin.ProgressBar.Value = 0;
            _progWin.TbProgress.Text =
                TranslationManager.Translate("Msg_ExportStart", "The export process is beginning...");

            StringBuilder sb = new StringBuilder();
            foreach (var layout in targetLayouts)
            {
                // Each invalid file-name character splits the name and the pieces are rejoined
                // with underscores, e.g. "Plan:1/2" becomes "Plan_1_2".
                string safeName = string.Join("_", layout.Split(Path.GetInvalidFileNameChars()));
                string exportPath = Path.Combine(_exportedDirectory, safeName + ".dwg");

                // Per layout the script makes the tab current, exports it, then steps the progress
                // bar; the layout name and path are quoted so spaces don't end the argument.
                sb.Append($"_CTAB \"{layout}\"\n");
                sb.Append($"_.EXPORTLAYOUT \"{exportPath}\"\n");
                sb.Append($"_MsStepProgress\n");
            }

            // After the last layout the script sets FILEDIA back to 1 and DYNMODE to 3 (the launch
            // string sets both to 0), closes the progress window, then runs the merge command once
            // all files exist.
            sb.Append("_FILEDIA 1\n");
            sb.Append("_DYNMODE 3\n");
            sb.Append("_MsCloseProgress\n");

            sb.Append("_MsScaleMergeModels\n");

            // A fresh GUID in the temp-folder file name keeps repeated runs from overwriting each
            // other's script.
            string uniqueId = Guid.NewGuid().ToString("N");
            string scriptPath = Path.Combine(Path.GetTempPath(), "AutoBatchExport_" + uniqueId + ".scr");

            // The true argument makes the UTF-8 encoder emit a byte-order mark at the start of the
            // script.
            using (StreamWriter writer = new StreamWriter(scriptPath, false, new UTF8Encoding(true)))
            {
                writer.Write(sb.ToString());
            }

            System.Threading.Thread.Sleep(50);

            string fastPath = scriptPath.Replace("\\", "/");

            // Subscribed before the script is queued so a cancelled or failing command during it
            // closes the progress window; both handlers are removed again by CloseProgress or
            // OnScriptCancelled.
            doc.CommandCancelled += OnScriptCancelled;
            doc.CommandFailed += OnScriptCancelled;

            // FILEDIA 0 makes EXPORTLAYOUT and SCRIPT take file names from the command line
            // instead of opening dialogs, and DYNMODE 0 turns off dynamic input. The string is
            // queued, so it runs only after this method returns.
            doc.SendStringToExecute("_FILEDIA\n0\nDYNMODE\n0\n_.SCRIPT\n\"" + fastPath + "\"\n", true, false, false);

            ed.WriteMessage(
                $"\nThe {targetLayouts.Count} Layout has been included in the export process. All Viewport borders have been permanently hidden.");
        }

        [CommandMethod("MsStepProgress", CommandFlags.NoHistory)]
        public void StepProgress()
        {
            // Invoked by the script once per exported layout; with 3 layouts the text reads 1 / 3,
            // 2 / 3 and 3 / 3 in turn.
            _currentLayout++;

            if (_progWin != null)
            {
                // The update goes through the window's own dispatcher, which owns its controls.
                _progWin.Dispatcher.Invoke(() =>
                {
                    _progWin.ProgressBar.Value = _currentLayout;
                    _progWin.TbProgress.Text =
                        string.Format(
                            TranslationManager.Translate("Prog_ExportingCount", "Exporting: {0} / {1} Layouts..."),
                            _currentLayout, _totalLayouts);
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        [CommandMethod("MsCloseProgress", CommandFlags.NoHistory)]
        public void CloseProgress()
        {
            // The null check makes a second call, or a call after a cancel has already closed the
            // window, do nothing.
            if (_progWin != null)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;

                _progWin.Dispatcher.Invoke(() =>
                {
                    _progWin.Close();
                    _progWin = null;
                });

                doc.Editor.WriteMessage("\n--- COMPLETE EXPORT OF ALL LAYOUTS TO MODEL ---");
                // Handlers are removed from whichever document is active now, the one the script
                // runs in.
                doc.CommandCancelled -= OnScriptCancelled;
                doc.CommandFailed -= OnScriptCancelled;
            }
        }

        /// <summary>
        /// Static so the same delegate can be added and removed from any instance; while
        /// subscribed, it reacts to any cancelled or failed command in the document, not only
        /// script commands. Errors from resetting FILEDIA are ignored so the window still closes.
        /// </summary>
        private static void OnScriptCancelled(object sender, CommandEventArgs e)
        {
            if (_progWin != null)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;

                try
                {
                    Application.SetSystemVariable("FILEDIA", 1);
                }
                catch
                {
                    // ignored
                }

                _progWin.Dispatcher.Invoke(() =>
                {
                    _progWin.Close();
                    _progWin = null;
                });

                doc.Editor.WriteMessage(
                    "\n[WARNING] The Layout Export Process Has Been Cancelled by the User (ESC).");

                doc.CommandCancelled -= OnScriptCancelled;
                doc.CommandFailed -= OnScriptCancelled;
            }
        }

        #region Reading and Writing Layout Scale Settings

        /// <summary>
        /// Options loaded from the scale-list file by ReadLayoutScaleInfo and written back
        /// unchanged by WriteLayoutScaleInfo.
        /// </summary>
        private string _templatePath;

        private string _projectDir;
        private bool _keepLayoutScale = false;
        private bool _getExactScale = false;
        private bool _forceScale = false;
        private bool _isAuto;

        private string _fileName;

        /// <summary>
        /// Any read or parse failure, including a file that deserializes to null, is only logged to
        /// debug output, and the fields keep their previous values.
        /// </summary>
        private void ReadLayoutScaleInfo()
        {
            try
            {
                string jsonString = File.ReadAllText(AcadAppFolder.ScaleList);
                LayoutScaleInfo settings = JsonConvert.DeserializeObject<LayoutScaleInfo>(jsonString);

                _templatePath = settings.TemplatePath;
                _getExactScale = settings.GetExactScale;
                _keepLayoutScale = settings.KeepLayoutScale;
                _forceScale = settings.ForceScale;
                _isAuto = settings.IsAuto;
                _projectDir = settings.ProjectDir;
                _fileName = settings.FileName;
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The loaded options are written back together with the computed scales and folder, and
        /// IsAuto is set to false so the next ExportAllLayouts shows the dialog again.
        /// </summary>
        private void WriteLayoutScaleInfo()
        {
            LayoutScaleInfo settings = new LayoutScaleInfo()
            {
                ScaleFactors = _resultScales,
                ExportedDirectory = _exportedDirectory,
                IsAuto = false,
                GetExactScale = _getExactScale,
                ForceScale = _forceScale,
                KeepLayoutScale = _keepLayoutScale,
                TemplatePath = _templatePath,
                ProjectDir = _projectDir,
                FileName = _fileName
            };

            string jsonString = JsonConvert.SerializeObject(settings, Formatting.Indented);

            File.WriteAllText(AcadAppFolder.ScaleList, jsonString);
        }

        #endregion
    }
}
