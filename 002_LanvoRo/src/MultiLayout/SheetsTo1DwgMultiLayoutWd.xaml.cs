/*
 * Exports the selected Revit sheets one by one to DWG files under a fresh per-project folder, then
 * hands the file list and merge options to an AutoCAD run that combines them. The constructor
 * detects the AutoCAD installs and add-in state, then restores saved settings and copies the
 * script file. OK runs StartRun → PreRunning → SelectingViews, then exports each sheet through
 * LastStepForExport and RunIfError, writes two JSON files and calls RunAcad. The shared
 * dwgExportOptions, the parallel paper/orientation lists and _sheetFiles carry state between these
 * steps. Printer choices are saved to and read from their own JSON file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Lib;
using LanvoRo.Others;
using LanvoRo.SendError;
using LanvoRo.SheetList;
using LanvoRo.Settings;
using LanvoRo.ThisApp;
using Microsoft.VisualBasic.FileIO;
using Color = System.Windows.Media.Color;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Visibility = System.Windows.Visibility;

namespace LanvoRo.MultiLayout
{
    public partial class SheetsTo1DwgMultiLayoutWd : Window
    {
        public SheetsTo1DwgMultiLayoutWd(PribenexSheetsTo1DwgVm viewModel)
        {
            // AcadAddinStt must run before ReadExportSettings, because it fills CadPaths, which
            // ReadExportSettings checks before restoring the saved CAD path. Any exception closes
            // the window and shows the error.
            try
            {
                InitializeComponent();
                _viewModel = viewModel;
                DataContext = viewModel;
                Icon = AppConfig.Instance.IconWindow;
                MainWindow.Title = "SHEETS TO MULTI-LAYOUTS - VER: " + AppConfig.AssemVersion;
                _viewModel.NoAsIndicated = false;
                // Starts with the placeholder text; ReadExportSettings below replaces it with the
                // saved folder when a settings file is readable.
                Browse.Text = _pathWn;
                Browse2.Text = GetRelativePath(_pathWn);
                Filename.ItemsSource = new List<string>
                {
                    "Sheet number - Sheet name",
                    "Only Sheet number"
                };
                Filename.SelectedIndex = 0;
                _viewModel.ReadJson();
                AcadAddinStt();
                ReadExportSettings();
                CopyScrFile();
                ReadPrinterSettings();
            }
            catch (Exception ex)
            {
                Close();
                new ShowError(ex).Show();
            }
        }
        private void CreateAcadBuitInAddin()
        {
            CreateAcadAddin.Install();
            if (CreateAcadAddin.CheckBuiltInAcadAddinExist())
            {
                SetAddinStatus(BUILTIN, Colors.DodgerBlue);
            }
            else
            {
                WarningAddin();
            }
        }
        private bool OpenSheetList()
        {
            // The sheet list edits the IsSelected flags on _viewModel.AllViewsExtension, and
            // callers read those flags afterwards.
            var sheetListWpf = new SheetListWpf(_viewModel, true)
            {
                Owner = this
            };
            var dialogResult = sheetListWpf.ShowDialog();
            // Brings this window back to the front once the modal list closes.
            Activate();
            Focus();
            // ShowDialog returns a nullable bool, so a closed or cancelled dialog (false or null)
            // gives false.
            return dialogResult == true;
        }
        private bool SelectingViews(object sender, RoutedEventArgs e)
        {
            // Uses sheets that are already selected; the list dialog opens only when none are, and
            // cancelling it aborts the run.
            ViewSheets = _viewModel.AllViewsExtension.Where(sheet =>
                sheet.IsSelected).Select(v => v.View).ToList();
            if (!ViewSheets.Any())
            {
                if (!OpenSheetList())
                {
                    return false;
                }
            }
            // Read the selection again, since the dialog may have changed it. The paper width,
            // height and orientation lists hold the printable sheets only, the ones exported, so
            // entry i belongs to the i-th sheet file that AutoCAD merges.
            var selectedViews = (from sheet in _viewModel.AllViewsExtension
                        where sheet.IsSelected
                        select sheet).ToList();
            ViewSheets = selectedViews.Select(v => v.View).ToList();
            var printable = selectedViews.Where(s => s.View.CanBePrinted).ToList();
            _paperWidthList = printable.Select(s => s.PaperWidth).ToList();
            _paperHeightList = printable.Select(s => s.PaperHeight).ToList();
            _orientationList = printable.Select(s => s.OrientationStt).ToList();
            // The printer name comes from the document's current print manager setting, not from
            // the saved AutoCAD printer settings.
            _printerName = _viewModel.Doc.PrintManager.PrinterName;
            if (ViewSheets.Count == 0)
            {
                MyMsgBox.Show("Please select any sheet that can be exported!", "WARNING!!!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            else
            {
                return true;
            }
        }
        private bool PreRunning(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!SelectingViews(sender, e))
                {
                    return false;
                }
                // An empty folder box, or one still holding the placeholder, stops the run, and
                // the placeholder text itself is shown as the message.
                if (Browse.Text == _pathWn || string.IsNullOrEmpty(Browse.Text))
                {
                    MyMsgBox.Show(_pathWn, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                MyMsgBox.Show(ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.LogError(ex, AppConfig.Instance.Paths.LogPath);
                return false;
            }
        }
        private bool StartRun(object sender, RoutedEventArgs e)
        {
            if (!PreRunning(sender, e))
            {
                return false;
            }
            else
            {
                try
                {
                    // SettingList and DWGSettings are read as parallel lists: if SelectedSL is at
                    // index 2, DWGSettings[2] supplies the options. If the lookup throws, for
                    // example when IndexOf returns -1, the error is shown and the run stops.
                    ExportDWGSettings source = _viewModel.DWGSettings[_viewModel.SettingList.IndexOf(_viewModel.SelectedSL)];
                    dwgExportOptions = source.GetDWGExportOptions();
                }
                catch (Exception ex)
                {
                    MyMsgBox.Show(ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                return true;
            }
        }
        private string GetExportedName(ViewSheet vs)
        {
            if (Filename.SelectedIndex == 0)
            {
                return vs.SheetNumber + " - " + vs.Name;
            }
            else
            {
                return vs.SheetNumber;
            }
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ThreadedProgressBar? threadedProgressBar = null;
            try
            {
                // The finally block closes this window on every path, including this early return
                // and each later return.
                if (!StartRun(sender, e)) return;
                var DirPath = Browse.Text;
                var ProjectName = _viewModel.Doc.Title;
                // Sheets go into a subfolder named after the document title, while the merged file
                // (_filePath below) goes into the chosen folder itself.
                if (!TryPrepareProjectDirectory(DirPath, ProjectName, out string batchDirAtt)) return;
                _projectDir = new DirectoryInfo(batchDirAtt);
                // Leaves 50 characters of headroom for file names under a 260-character limit; for
                // example, a 215-character folder gives 265 and the run stops.
                if (_projectDir.FullName.Length + 50 > 260)
                {
                    MyMsgBox.Show("Path is too long...", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                var viewSheetsSafe = ViewSheets?.ToList() ?? new List<ViewSheet>();
                int totalCount = viewSheetsSafe.Count;
                if (totalCount == 0)
                {
                    MyMsgBox.Show("No sheets to export.", "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                    return;
                }
                Visibility = Visibility.Hidden;
                // An empty delegate at ContextIdle priority lets the dispatcher process the
                // pending hide before the synchronous export loop blocks the UI thread.
                Dispatcher.Invoke(delegate { }, DispatcherPriority.ContextIdle);
                threadedProgressBar = new ThreadedProgressBar(totalCount);
                var skippedSheets = new ConcurrentBag<string>();
                for (int i = 0; i < totalCount; i++)
                {
                    if (threadedProgressBar.Data.IsCancelled) break;
                    var vs = viewSheetsSafe[i];
                    threadedProgressBar.Update($"Processing {viewSheetsSafe[i].SheetNumber} ({i + 1}/{totalCount})...", i + 1, totalCount);
                    // Sheets that cannot be printed are not exported; their numbers are collected
                    // and reported only after a merge run.
                    if (vs.CanBePrinted) LastStepForExport(vs, batchDirAtt);
                    else skippedSheets.Add(vs.SheetNumber);
                }
                if (threadedProgressBar.Data.IsCancelled)
                {
                    MyMsgBox.Show("Process canceled by user!", "Stopped", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // For example, folder D:\Out and title Tower put the sheet files under
                // D:\Out\Tower and give the merged path D:\Out\Tower.dwg.
                _filePath = Path.Combine(DirPath, ProjectName + ".dwg");
                _viewModel.WriteJson();
                // With NoMerging set, the run ends here, so no JSON files are written, AutoCAD is
                // not started and the skipped-sheet notice is not shown.
                if (_viewModel.NoMerging) return;
                // Both JSON files are written before RunAcad, so they are on disk when AutoCAD is
                // started.
                WriteExportSheets();
                WriteExportSettings();
                RunAcad();
                if (!skippedSheets.IsEmpty)
                {
                    string[] skippedArray = skippedSheets.ToArray();
                    string skippedMsg = $"Some sheets skipped:\n{string.Join(", ", skippedArray)}";
                    MyMsgBox.Show(skippedMsg, "Notice", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex) { CatchTotalExceptions(ex); }
            finally { threadedProgressBar?.Close(); Close(); }
        }
        private bool TryPrepareProjectDirectory(string baseDir, string projectTitle, out string projectPath)
        {
            // Tries the plain title first. Each failure of the delete or create moves on to a
            // suffixed name: Tower, Tower_v1, Tower_v2 … up to Tower_v9 across the 10 attempts.
            projectPath = Path.Combine(baseDir, projectTitle);
            int attempt = 0;
            while (attempt < MaxDeleteRetries)
            {
                try
                {
                    // An existing folder with this name is deleted permanently, not sent to the
                    // recycle bin, so earlier exports there are lost.
                    if (Directory.Exists(projectPath))
                        FileSystem.DeleteDirectory(projectPath, UIOption.OnlyErrorDialogs, RecycleOption.DeletePermanently);
                    Directory.CreateDirectory(projectPath);
                    return true;
                }
                catch
                {
                    projectPath = Path.Combine(baseDir, $"{projectTitle}_v{attempt + 1}");
                }
                attempt++;
            }
            // After the last failure, projectPath holds a name that was never created, and callers
            // must use the false return.
            MyMsgBox.Show(@"Cannot prepare project folder after multiple attempts.", "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
            return false;
        }
        private void RunAcad()
        {
            // The add-in status label doubles as the flag: WarningAddin sets UNAVAILABLE, and then
            // AutoCAD is never launched.
            if (AddinStt?.Content == null) return;
            if (AddinStt.Content.ToString() == UNAVAILABLE) return;
            string acadPath = null;
            // CadPaths holds the display names and _realAcadPaths the matching executable paths,
            // both filled by GetAcadTemplates in the same order. If the selected name is not
            // found, acadPath stays null.
            int selectedIndex = _viewModel.CadPaths.IndexOf(_viewModel.CadPath);
            if (selectedIndex >= 0 && selectedIndex < _realAcadPaths.Count)
            {
                acadPath = _realAcadPaths[selectedIndex];
            }
            // A launch failure is shown but not rethrown, so btnOk_Click still goes on to the
            // skipped-sheet notice.
            try { new RunAutoCadBg(acadPath).Run(); }
            catch (Exception ex) { new ShowError(ex).Show(); }
        }
        private void CatchTotalExceptions(Exception ex)
        {
            base.Close();
            new ShowError(ex).Show();
        }
        private void SetExportSetting()
        {
            using (Transaction transaction = new Transaction(_viewModel.Doc))
            {
                transaction.Start("Set Export Settings");
                // Runs before every sheet because StartRun or ApplyFallbackDWGOptions may have
                // replaced dwgExportOptions with an object from a stored setup.
                dwgExportOptions.MergedViews = true;
                transaction.Commit();
            }
        }
        private void LastStepForExport(ViewSheet vs, string directoryPath)
        {
            SetExportSetting();
            // With AlignVertical on, each sheet gets its own subfolder named after its sheet
            // number inside the project folder.
            if (_viewModel.AlignVertical)
            {
                string folderName = GetFolderName(vs);
                directoryPath = Path.Combine(directoryPath, folderName);
                Directory.CreateDirectory(directoryPath);
            }
            RunIfError(vs, new DirectoryInfo(directoryPath));
        }
        private string GetFolderName(ViewSheet vs)
        {
            string folderN = vs.get_Parameter(BuiltInParameter.SHEET_NUMBER)?.AsValueString();
            if (string.IsNullOrEmpty(folderN))
            {
                folderN = vs.get_Parameter(BuiltInParameter.SHEET_NUMBER)?.AsValueString();
            }
            // Strips the characters in the set, so "A-101.1" becomes "A-1011"; a missing sheet
            // number gives "Sheet".
            return Regex.Replace(folderN ?? "Sheet", InvalidCharPattern, "");
        }
        private void RunIfError(ViewSheet vs, DirectoryInfo directory)
        {
            var eName = GetExportedName(vs);
            // Applies the same character set as the folder names: with the first naming option,
            // sheet "A.01" named "Plan/Level 1" becomes "A01 - PlanLevel 1".
            var exName = Regex.Replace(eName, InvalidCharPattern, "");
            if (string.IsNullOrWhiteSpace(exName))
            {
                // A name stripped to nothing falls back to the element id, so every sheet still
                // gets a file name.
                exName = "Sheet_" + vs.Id.GetIdValue();
            }
            var dwgFileName = Path.Combine(directory.FullName, exName + ".dwg");
            // The path is recorded before the export is tried, so it stays in the list whatever
            // the outcome below.
            _sheetFiles.Add(dwgFileName);
            try
            {
                new ExportDWGoption(dwgExportOptions, _viewModel, vs.Id, directory.FullName, exName);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // Retried once with the fallback options; if that fails too, the error is shown
                // and the remaining sheets are still exported.
                ApplyFallbackDWGOptions();
                try { new ExportDWGoption(dwgExportOptions, _viewModel, vs.Id, directory.FullName, exName); }
                catch (Exception ex) { MyMsgBox.Show($"Export failed:\n{ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Hand); }
            }
            catch (IOException ex)
            {
                MyMsgBox.Show($"Export failed due to file system error:\n{ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                MyMsgBox.Show(ex.ToString(), string.Empty, MessageBoxButton.OK, MessageBoxImage.Hand);
                new ExportDWGoption(new DWGExportOptions(), _viewModel, vs.Id, directory.FullName, exName);
            }
        }
        private void ApplyFallbackDWGOptions()
        {
            // Takes the last stored export setup. If there is none, dwgExportOptions is left as it
            // was, so the retry uses the same options.
            ExportDWGSettings fallbackSetting = _viewModel.DWGSettings.LastOrDefault();
            if (fallbackSetting != null)
            {
                dwgExportOptions = fallbackSetting.GetDWGExportOptions();
                dwgExportOptions.MergedViews = true;
                // The fallback also forces merged views, the R2018 DWG format, hidden reference
                // planes and approximate text treatment.
                dwgExportOptions.FileVersion = ACADVersion.R2018;
                dwgExportOptions.HideReferencePlane = true;
                dwgExportOptions.TextTreatment = TextTreatment.Approximate;
            }
        }
        private void btnBr_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled folder dialog leaves both the folder box and the view model unchanged.
            if (new BrownSavePath().BrownFolder())
            {
                Browse.Text = _viewModel.DirPath = BrownSavePath.FolderPathX;
                // The short display box is always derived from the full path box.
                Browse2.Text = GetRelativePath(Browse.Text);
            }
        }
        private void Select_Views(object sender, RoutedEventArgs e)
        {
            // The warning appears only when the project has no sheets at all; otherwise the list
            // dialog opens and its result is ignored here.
            if (!_viewModel.AllView.Any())
            {
                MyMsgBox.Show("There are no drawing sheets in the project!" + "\nPlease create at least one!", "WARNING!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                SelectClick = false;
            }
            else
            {
                OpenSheetList();
            }
        }
        private void AcadAddinStt()
        {
            try
            {

                // Get the list of available AutoCAD templates
                (_viewModel.CadPaths, _verInts) = CreateAcadAddin.GetAcadTemplates(ref _realAcadPaths);
                // Defaults to the first detected install; ReadExportSettings may replace it with
                // the saved choice.
                _viewModel.CadPath = _viewModel.CadPaths.FirstOrDefault();
                // If AutoCAD cannot be confirmed closed, the window closes and the add-in checks
                // are skipped.
                if (!CreateAcadAddin.EnsureAutoCadClosed())
                {
                    base.Close();
                    return;
                }
                // When the built-in add-in exists and ForceToRemoveBuiltin returns false, the
                // status stays BUILT-IN and the premium check is skipped.
                if (CreateAcadAddin.CheckBuiltInAcadAddinExist())
                {
                    if (!CreateAcadAddin.ForceToRemoveBuiltin())
                    {
                        // Yes, builtin is used. Don't do anything and stop checking process
                        SetAddinStatus(BUILTIN, Colors.DodgerBlue);
                        return;
                    }
                }
                if (CreateAcadAddin.CheckPremiumAcadAddinExist())
                {
                    // A failed premium version check closes the window.
                    if (!CreateAcadAddin.CheckPremiumAcadVersion())
                    {
                        this.Close();
                        return;
                    }
                    SetAddinStatus(STANDARD, Colors.Purple);
                }
                else
                {
                    // With no premium add-in, the built-in one is installed and checked again.
                    CreateAcadBuitInAddin();
                }
                return;
            }
            catch (Exception ex)
            {
                // Any failure during detection disables merging through WarningAddin, so exporting
                // sheets still works.
                MyMsgBox.Show(ex.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                WarningAddin();
            }
        }
        private void SetAddinStatus(string content, Color color)
        {
            AddinStt.Content = content;
            AddinStt.Foreground = new SolidColorBrush(color);
        }
        private void WarningAddin()
        {
            // Sets NoMerging on both the radio button and the view model so they agree, and
            // disables the AutoCAD panel to keep it that way.
            NoMerging.IsChecked = (_viewModel.NoMerging = true);
            AddinStt.Content = UNAVAILABLE;
            AddinStt.Foreground = new SolidColorBrush(Colors.Red);
            AcadSettings.IsEnabled = false;
        }
        private void CopyScrFile()
        {
            try
            {
                // Overwrites the working script file on every opening; a copy failure shows the
                // message and closes the window.
                File.Copy(Path.Combine(AppConfig.Instance.SettingFolder, "acadCommand.scr"), AppConfig.Instance.Paths.AcadScriptFile, true);
            }
            catch (Exception ex)
            {
                MyMsgBox.Show(ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Question);
                base.Close();
            }
        }
        private string GetRelativePath(string fileSpec)
        {
            try
            {
                // Paths under 50 characters, including the placeholder, are returned unchanged.
                // Longer ones are cut to the last two segments relative to the grandparent folder:
                // "D:\Projects\Client\Tower\Exports\Sheets\FinalOutput" (51 characters) becomes
                // "...\Sheets\FinalOutput".
                if (fileSpec.Length >= 50)
                {
                    string directoryName = Path.GetDirectoryName(Path.GetDirectoryName(fileSpec));
                    Uri from = new Uri(fileSpec);
                    // Without a trailing separator, MakeRelativeUri would treat the last folder as
                    // a file and drop it from the base.
                    if (!directoryName.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        directoryName += Path.DirectorySeparatorChar;
                    }
                    Uri to = new Uri(directoryName);
                    return "...\\" + Uri.UnescapeDataString(to.MakeRelativeUri(from).ToString().Replace('/', Path.DirectorySeparatorChar));
                }
            }
            catch (Exception)
            {
            }
            // A relative path, or anything else Uri rejects, falls through here and is returned as
            // is.
            return fileSpec;
        }
        private void ExportSetting_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes this dialog before Revit's DWG export setup command is posted. When that
            // command ends, OnCommandEnded posts the custom ribbon command below.
            DialogResult = true;
            var commandEndedMonitor = new RevitCommandEndedMonitor(_viewModel.UiApp);
            commandEndedMonitor.CommandEnded += OnCommandEnded;
            _viewModel.UiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.DWGExportSettings));
        }
        private void OnCommandEnded(object? sender, EventArgs e)
        {
            try
            {
                // The posted command is looked up by this custom ribbon id; if the lookup or post
                // fails, the error is logged and shown.
                string commandId = "CustomCtrl_%CustomCtrl_%LanvoRo%DWG Tools%ExportDWG";
                RevitCommandId revitCommandId = RevitCommandId.LookupCommandId(commandId);
                _viewModel.UiApp.PostCommand(revitCommandId);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, AppConfig.Instance.Paths.LogPath);
                MyMsgBox.Show($"{ex}", "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
            }
        }
        private void AddinStt_OnClick(object sender, RoutedEventArgs e)
        {
            ShowPluginInfo();
        }
        private void ShowPluginInfo()
        {
            PluginInfo pluginInfo = new PluginInfo();
            pluginInfo.ShowDialog();
        }
        private void PrinterSettings_OnClick(object sender, RoutedEventArgs e)
        {
            // The check box is expected to have already toggled TurnOnPrinterSettings. Turning it
            // off saves at once. Turning it on asks for confirmation, and Cancel resets it to
            // false before saving.
            if (!_viewModel.TurnOnPrinterSettings)
            {
                WritePrinterSettings();
            }
            else
            {
                var mbox = MyMsgBox.Show("You will set the AutoCAD printer settings while the plugin is running!" +
                                         "\nYou need to turn on this button to open the settings.", string.Empty,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Information);
                if (mbox == MessageBoxResult.OK) _viewModel.TurnOnPrinterSettings = true;
                else _viewModel.TurnOnPrinterSettings = false;
                WritePrinterSettings();
            }
        }
        private void OpenFlyOut_OnClick(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked, so the options panel collapses.
            FlyOutNa.Visibility = (OpenFlyOut.IsChecked == true ? Visibility.Visible : Visibility.Collapsed);
        }
        private void WriteExportSheets()
        {
            try
            {
                // Holds the AutoCAD side of the run: the sheet file paths in export order, the
                // paper size and orientation lists, the merged file path and the merge options.
                // RunAcadSilent is always written as false.
                ExportSheetsClassForAcad exportSheetsVm = new ExportSheetsClassForAcad
                {
                    RunAcadVisible = _viewModel.RunAcadVisible,
                    RunAcadSilent = false,
                    NoMerging = _viewModel.NoMerging,
                    SheetFiles = _sheetFiles,
                    PaperWidthList = _paperWidthList,
                    PaperHeightList = _paperHeightList,
                    OrientationList = _orientationList,
                    PrinterName = _printerName,
                    ChangeColorEntity = _viewModel.ChangeColorEntity,
                    RasterToOle = _viewModel.RasterToOle,
                    OpenFile2 = _viewModel.OpenFile2,
                    ShowSettings = _viewModel.ShowSettings,
                    FilePath = _filePath,
                    ProjectDir = _projectDir.FullName,
                    MergeLayers = _viewModel.MergeLayers,
                    AutoAudit = _viewModel.AutoAudit,
                    GenSheetSetManager = _viewModel.GenSheetSetManager
                };
                string s = Newtonsoft.Json.JsonConvert.SerializeObject(exportSheetsVm, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(AppConfig.Instance.Paths.AcadCmdFile, s);
            }
            catch (Exception ex)
            {
                // A failed write stops the run before AutoCAD starts on an older file; btnOk_Click
                // shows it.
                throw new IOException("The AutoCAD command file could not be written: " + ex.Message, ex);
            }
        }
        private void ReadExportSheets()
        {
            try
            {
                string s = File.ReadAllText(AppConfig.Instance.Paths.AcadCmdFile);
                ExportSheetsClassForAcad exportSheetsVm = Newtonsoft.Json.JsonConvert.DeserializeObject<ExportSheetsClassForAcad>(s);
                // Only the silent-run flag is read back; an unreadable file leaves
                // _checkAcadSilentRunning unchanged.
                _checkAcadSilentRunning = exportSheetsVm.RunAcadSilent;
            }
            catch
            {
            }
        }
        private void WriteExportSettings()
        {
            try
            {
                // Saves the user's choices for the next opening. AcadPath writes back the
                // _acadTemp value exactly as it was read.
                ExportSettingsRvtClass exportSettingsRvtVm = new ExportSettingsRvtClass
                {
                    RunAcadVisible = _viewModel.RunAcadVisible,
                    RunAcadSilent = false,
                    NoMerging = _viewModel.NoMerging,
                    SaveFolder = Browse.Text,
                    AcadPath = _acadTemp,
                    CadPath = _viewModel.CadPath,
                    ChangeColorEntity = _viewModel.ChangeColorEntity,
                    RasterToOle = _viewModel.RasterToOle,
                    OpenFile2 = _viewModel.OpenFile2,
                    ShowSettings = _viewModel.ShowSettings,
                    MergeLayers = _viewModel.MergeLayers,
                    AutoAudit = _viewModel.AutoAudit,
                    GenSheetSetManager = _viewModel.GenSheetSetManager
                };
                string s = Newtonsoft.Json.JsonConvert.SerializeObject(exportSettingsRvtVm, Newtonsoft.Json.Formatting.Indented);
                // Failures here are silently ignored, so the next opening may show older settings.
                File.WriteAllText(AppConfig.Instance.Paths.MultilayoutsSetFile, s);
            }
            catch
            {
            }
        }
        private void ReadExportSettings()
        {
            try
            {
                // A missing or malformed file leaves the defaults in place, because the first
                // exception skips all later assignments.
                string text = File.ReadAllText(AppConfig.Instance.Paths.MultilayoutsSetFile);
                ExportSettingsRvtClass exportSettingsRvtClass = Newtonsoft.Json.JsonConvert.DeserializeObject<ExportSettingsRvtClass>(text);
                _acadTemp = exportSettingsRvtClass.AcadPath;
                Browse.Text = exportSettingsRvtClass.SaveFolder;
                // The saved CAD choice is restored only if that install is still among the
                // detected paths.
                if (_viewModel.CadPaths.Contains(exportSettingsRvtClass.CadPath))
                {
                    _viewModel.CadPath = exportSettingsRvtClass.CadPath;
                }
                Browse2.Text = GetRelativePath(Browse.Text);
                _viewModel.ChangeColorEntity = exportSettingsRvtClass.ChangeColorEntity;
                _viewModel.RasterToOle = exportSettingsRvtClass.RasterToOle;
                _viewModel.RunAcadVisible = exportSettingsRvtClass.RunAcadVisible;
                // Merging stays off while the AutoCAD add-in is unavailable.
                _viewModel.NoMerging = exportSettingsRvtClass.NoMerging || AddinStt.Content?.ToString() == UNAVAILABLE;
                _viewModel.OpenFile2 = exportSettingsRvtClass.OpenFile2;
                _viewModel.ShowSettings = exportSettingsRvtClass.ShowSettings;
                _viewModel.MergeLayers = exportSettingsRvtClass.MergeLayers;
                _viewModel.AutoAudit = exportSettingsRvtClass.AutoAudit;
                _viewModel.GenSheetSetManager = exportSettingsRvtClass.GenSheetSetManager;
            }
            catch
            {
            }
        }
        private void WritePrinterSettings()
        {
            // Not wrapped in try, so a write failure propagates to the check box handler.
            AcadPrinters acadPrinters = new AcadPrinters();
            acadPrinters.SePrinter = SePrinter.Text;
            acadPrinters.SeSize = SeSize.Text;
            acadPrinters.TurnOnPrinterSettings = _viewModel.TurnOnPrinterSettings;
            string s = Newtonsoft.Json.JsonConvert.SerializeObject(acadPrinters, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(AppConfig.Instance.Paths.PrinterSettingsFile, s);
        }
        private void ReadPrinterSettings()
        {
            try
            {
                string text = File.ReadAllText(AppConfig.Instance.Paths.PrinterSettingsFile);
                AcadPrinters acadPrinters = Newtonsoft.Json.JsonConvert.DeserializeObject<AcadPrinters>(text);
                SePrinter.Text = acadPrinters.SePrinter;
                SeSize.Text = acadPrinters.SeSize;
            }
            catch (Exception)
            {
                // When the file cannot be read, both labels show "By Default".
                SePrinter.Text = SeSize.Text = "By Default";
            }
            // If either saved value is empty, both labels are reset together so they never show a
            // half-saved pair.
            if (string.IsNullOrEmpty(SePrinter.Text) || string.IsNullOrEmpty(SeSize.Text))
            {
                SePrinter.Text = SeSize.Text = "By Default";
            }
        }
        /// <summary>
        /// The same character set is stripped from sheet folder names in GetFolderName.
        /// </summary>
        private const string InvalidCharPattern = @"[@&{}~;`:'\(\)/<>#.]";
        /// <summary>
        /// Caps the folder name attempts in TryPrepareProjectDirectory, including the first one
        /// with no suffix.
        /// </summary>
        private const int MaxDeleteRetries = 10;
        private readonly PribenexSheetsTo1DwgVm _viewModel;
        private readonly Element eType;
        private string _filePath;
        /// <summary>
        /// The paper and orientation lists are filled together in SelectingViews, one entry per
        /// selected printable sheet, in the order of the exported sheet files.
        /// </summary>
        private List<string> _orientationList;
        private List<double> _paperHeightList;
        private List<double> _paperWidthList;
        private string _printerName;
        private DirectoryInfo _projectDir;
        private List<int> _verInts;
        private Element oldTb;
        private ProgressBarWd progressBarWd;
        private FamilyInstance tbInstance;
        private bool _checkAcadSilentRunning;
        private readonly string BUILTIN = "BUILT-IN";
        private readonly string STANDARD = "STANDARD";
        private readonly string UNAVAILABLE = "UNAVAILABLE";
        private string _acadTemp = string.Empty;
        /// <summary>
        /// Serves as the folder box's starting text, as the "no folder chosen" value checked in
        /// PreRunning and as that warning's message.
        /// </summary>
        private readonly string _pathWn = "Select output folder...";
        /// <summary>
        /// Filled by GetAcadTemplates through ref, index-aligned with _viewModel.CadPaths.
        /// </summary>
        private List<string> _realAcadPaths = new List<string>();
        /// <summary>
        /// Shared by every sheet export. StartRun, ApplyFallbackDWGOptions and SetExportSetting
        /// each change or replace it.
        /// </summary>
        private DWGExportOptions dwgExportOptions = new DWGExportOptions();
        private bool SelectClick = true;
        public List<ViewSheet> ViewSheets = new List<ViewSheet>();
        /// <summary>
        /// Grows across the export loop and is handed to AutoCAD through WriteExportSheets.
        /// </summary>
        private readonly List<string> _sheetFiles = new List<string>();
    }
}
