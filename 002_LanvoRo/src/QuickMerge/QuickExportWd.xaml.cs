/*
 * Drives a window that exports the chosen drawing sheets, each as its own DWG file, into a fresh
 * folder named after the project, and then starts the CAD program. The constructor checks the
 * helper add-in, reads stored settings, copies the script file and reads the scale settings, in
 * that order. On OK the flow goes StartRun, then PreRunning, then SelectingViews to check the
 * input. It then prepares the folder and exports each printable sheet through LastStepForExport
 * and RunIfError. After that it writes the settings JSON files and calls RunAcad. All sheets in
 * one run share the dwgExportOptions field, so a fallback switched on for one sheet stays in force
 * for the sheets after it.
 */
#region

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Lib;
using LanvoRo.MultiLayout;
using LanvoRo.Others;
using LanvoRo.SendError;
using LanvoRo.Settings;
using LanvoRo.SheetList;
using LanvoRo.ThisApp;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;

#endregion

namespace LanvoRo.QuickMerge;

public partial class QuickExportWd : Window
{
    #region Fields

    /// <summary>
    /// Characters removed from a sheet number before it becomes a file name: @ &amp; { } ~ ; ` : '
    /// ( ) / &lt; &gt; # and the dot. For example "A-101.1" becomes "A-1011"; the hyphen is kept.
    /// </summary>
    private const string InvalidCharPattern = "[@&{}~;`:'\\()/<>#.]";
    /// <summary>
    /// Number of folder names tried: first the plain project title, then _v1 up to _v9.
    /// </summary>
    private const int MaxDeleteRetries = 10;
    /// <summary>
    /// Shared with the sheet list dialog and the export helper, so selection flags and settings
    /// changed there are seen here.
    /// </summary>
    private readonly PribenexSheetsTo1DwgVm _viewModel;
    private DirectoryInfo _projectDir;
    /// <summary>
    /// Filled by reference in GetAcadTemplates. It runs parallel to CadPaths, so the index of the
    /// chosen CadPath selects the entry passed to the launcher.
    /// </summary>
    private List<string> _realAcadPaths;
    /// <summary>
    /// Set only after the export loop finishes and written into both scale settings files.
    /// </summary>
    private string _fileName;
    private List<int> _verInts;
    /// <summary>
    /// These three strings are shown on the AddinStt button and also act as state: RunAcad compares
    /// the button text with UNAVAILABLE.
    /// </summary>
    private readonly string BUILTIN = "BUILT-IN";
    private readonly string STANDARD = "STANDARD";
    private readonly string UNAVAILABLE = "UNAVAILABLE";
    /// <summary>
    /// Read from the settings file and written back unchanged; nothing in this window edits it.
    /// </summary>
    private string _acadTemp = string.Empty;
    /// <summary>
    /// Starts as default options, is replaced in StartRun by the selected setting, and may be
    /// swapped again by ApplyFallbackDWGOptions during a run.
    /// </summary>
    private DWGExportOptions dwgExportOptions = new DWGExportOptions();
    private bool SelectClick = true;
    /// <summary>
    /// Rebuilt by SelectingViews from the view model's IsSelected flags every time OK is pressed.
    /// </summary>
    public List<ViewSheet> ViewSheets = new List<ViewSheet>();
    /// <summary>
    /// This placeholder is also the error text in PreRunning and the test for "no folder chosen
    /// yet".
    /// </summary>
    private string _pathWn = "Select output folder...";
    private readonly List<string> _sheetFiles = new List<string>();

    #endregion

    #region Constructor

    /// <summary>
    /// ReadExportSettings must follow AcadAddinStt, because it only restores a saved CadPath that
    /// is in the CadPaths list that AcadAddinStt fills.
    /// </summary>
    public QuickExportWd(PribenexSheetsTo1DwgVm viewModel)
    {
        try
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            Icon = AppConfig.Instance.IconWindow;
            MainWindow.Title = @"EXPORT SHEETS TO MODEL SPACE - VER: " + AppConfig.AssemVersion;
            _viewModel.NoAsIndicated = false;
            // Shows the placeholder until ReadExportSettings overwrites it with a saved folder.
            Browse.Text = _pathWn;
            Browse2.Text = GetRelativePath(_pathWn);
            _viewModel.ReadJson();
            AcadAddinStt();
            ReadExportSettings();
            CopyScrFile();
            ReadLayoutScaleInfo();
            // ReadLayoutScaleInfo may have loaded a template path that no longer exists. In that
            // case only the bare name "acadiso.dwt" is kept and the name label is hidden.
            if (File.Exists(txtTemplatePath.Text))
            {
                TempName.Text = Path.GetFileName(txtTemplatePath.Text);
                TempName.Visibility = Visibility.Visible;
            }
            else
            {
                txtTemplatePath.Text = "acadiso.dwt";
                TempName.Visibility = Visibility.Collapsed;
            }
        }
        catch (Exception ex)
        {
            // Any failure during setup closes the window before the error dialog is shown.
            Close();
            new ShowError(ex).Show();
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Installs the add-in and checks again; if the add-in is still missing after the install, the
    /// status becomes UNAVAILABLE.
    /// </summary>
    private void CreateAcadBuitInAddin()
    {
        CreateAcadAddin.Install();
        if (CreateAcadAddin.CheckBuiltInAcadAddinExist()) SetAddinStatus(BUILTIN, Colors.DodgerBlue);
        else WarningAddin();
    }

    /// <summary>
    /// Opens the sheet list as a modal dialog owned by this window and returns true only for a true
    /// dialog result. A false or null result counts as cancelled. Activate and Focus bring this
    /// window back to the front afterwards.
    /// </summary>
    private bool OpenSheetList()
    {
        var chooseSheet = new SheetListWpf(_viewModel, false)
        {
            Owner = this
        };
        var result = chooseSheet.ShowDialog();
        Activate();
        Focus();
        return result == true;
    }

    /// <summary>
    /// If nothing is selected yet, the sheet list opens. The selection is read again afterwards,
    /// because the dialog changes the IsSelected flags in the shared view model.
    /// </summary>
    private bool SelectingViews(object sender, RoutedEventArgs e)
    {
        ViewSheets = _viewModel.AllViewsExtension
            .Where(sheet => sheet.IsSelected)
            .Select(v => v.View)
            .ToList();
        if (!ViewSheets.Any())
            if (!OpenSheetList())
                return false;

        var selectedViews = _viewModel.AllViewsExtension.Where(sheet => sheet.IsSelected).ToList();
        ViewSheets = selectedViews.Select(v => v.View).ToList();
        if (ViewSheets.Count == 0)
        {
            MyMsgBox.Show("Please select any sheet that can be exported!",
                "WARNING!!!", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requires at least one selected sheet and a chosen folder. Any exception is shown and logged,
    /// and the method then returns false.
    /// </summary>
    private bool PreRunning(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!SelectingViews(sender, e)) return false;
            if (Browse.Text == _pathWn || string.IsNullOrEmpty(Browse.Text))
            {
                MyMsgBox.Show(_pathWn, string.Empty, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            MyMsgBox.Show(ex.Message, string.Empty, MessageBoxButton.OK,
                MessageBoxImage.Error);
            Logger.LogError(ex, AppConfig.Instance.Paths.LogPath, "", "");
            return false;
        }
    }

    /// <summary>
    /// DWGSettings and SettingList are matched by index. If SelectedSL is not found, the index is
    /// -1 and the lookup throws. The catch then shows the error and the run stops.
    /// </summary>
    private bool StartRun(object sender, RoutedEventArgs e)
    {
        if (!PreRunning(sender, e)) return false;
        try
        {
            var dwgSetting = _viewModel.DWGSettings[_viewModel.SettingList.IndexOf(_viewModel.SelectedSL)];
            dwgExportOptions = dwgSetting.GetDWGExportOptions();
        }
        catch (Exception ex)
        {
            MyMsgBox.Show(ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The output file name comes only from the sheet number; sheet names are not used.
    /// </summary>
    private string GetExportedName(ViewSheet vs)
    {
        return vs.SheetNumber;
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
        ThreadedProgressBar pb = null;
        try
        {
            if (!StartRun(sender, e)) return;

            // Prepare project directory
            var projectTitle = _viewModel.Doc.Title;
            // Clears or creates the per-project folder before anything is exported.
            if (!TryPrepareProjectDirectory(Browse.Text, projectTitle, out var projectPath))
                return;
            _projectDir = new DirectoryInfo(projectPath);
            // Keeps 50 characters of room for file names under the 260-character path limit; a
            // 215-character folder path gives 265 and is rejected.
            if (_projectDir.FullName.Length + 50 > 260)
            {
                MyMsgBox.Show("Path is too long...", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // No Sheets
            var viewsList = ViewSheets?.ToList() ?? new List<ViewSheet>();
            if (viewsList.Count == 0)
            {
                MyMsgBox.Show("No sheets to export.", "LanvoRo Notification!",
                    MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            // Start Export
            Visibility = Visibility.Hidden;
            Dispatcher.Invoke(() =>
            {
            }, DispatcherPriority.ContextIdle);

            pb = new ThreadedProgressBar(viewsList.Count);
            var skippedSheets = new ConcurrentBag<string>();

            for (var i = 0; i < viewsList.Count; i++)
            {
                // Cancelling is checked only before each sheet, so the sheet already being
                // exported still finishes.
                if (pb.Data.IsCancelled) break;

                var vs = viewsList[i];
                pb.Update(
                    $"Processing {viewsList[i].SheetNumber} ({i + 1}/{viewsList.Count})...",
                    i + 1,
                    viewsList.Count);
                // Sheets that cannot be printed are not exported; their numbers are collected and
                // listed at the end.
                if (vs.CanBePrinted)
                    LastStepForExport(vs, projectPath);
                else
                    skippedSheets.Add(vs.SheetNumber);
            }

            // After a cancel no settings are written and the CAD program is not started; the
            // finally block still closes both windows.
            if (pb.Data.IsCancelled)
            {
                MyMsgBox.Show("Process canceled by user!", "Stopped",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Path.Combine with one argument returns the project title unchanged.
            _fileName = Path.Combine(projectTitle);

            _viewModel.WriteJson();
            // The settings files are written before RunAcad, so they are already on disk when the
            // CAD program starts.
            WriteExportSettings();
            WriteLayoutScaleInfo();
            WriteLayoutScaleSettings();
            RunAcad();

            if (!skippedSheets.IsEmpty)
                MyMsgBox.Show("Some sheets skipped:\n" + string.Join(", ", skippedSheets.ToArray()), "Notice",
                    MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            CatchTotalExceptions(ex);
        }
        finally
        {
            // Runs on every path, including early returns, so the progress bar and this window
            // always close.
            pb?.Close();
            Close();
        }
    }

    /// <summary>
    /// Deletes any existing folder permanently, not to the recycle bin, and then creates it again.
    /// If either step fails, the next name is tried: "Tower" becomes "Tower_v1", then "Tower_v2",
    /// and so on. When the last name also fails, a message is shown and the method returns false.
    /// </summary>
    private bool TryPrepareProjectDirectory(string baseDir, string projectTitle, out string projectPath)
    {
        projectPath = Path.Combine(baseDir, projectTitle);
        for (var i = 0; i < MaxDeleteRetries; i++)
        {
            try
            {
                if (Directory.Exists(projectPath))
                    FileSystem.DeleteDirectory(projectPath, UIOption.OnlyErrorDialogs,
                        RecycleOption.DeletePermanently);
                Directory.CreateDirectory(projectPath);
                return true;
            }
            catch
            {
                projectPath = Path.Combine(baseDir, $"{projectTitle}_v{i + 1}");
            }
        }

        MyMsgBox.Show("Cannot prepare project folder after multiple attempts.", "LanvoRo Notification!",
            MessageBoxButton.OK, MessageBoxImage.None);
        return false;
    }

    /// <summary>
    /// Returns at once when the add-in status is missing or UNAVAILABLE. If the selected CadPath
    /// index is outside _realAcadPaths, null is passed to RunAutoCadBg.
    /// </summary>
    private void RunAcad()
    {
        // Skip launching AutoCAD if required
        if (AddinStt?.Content == null) return;
        if (AddinStt.Content.ToString() == UNAVAILABLE)
            return;
        // Gather versions and template
        string acadPath = null;
        var idx = _viewModel.CadPaths
            .IndexOf(_viewModel.CadPath);
        if (idx >= 0 && idx < _realAcadPaths.Count)
            acadPath = _realAcadPaths[idx];

        try
        {
            var runAc = new RunAutoCadBg(acadPath);
            runAc.Run();
        }
        catch (Exception exAcad)
        {
            // Show error once and exit
            var msgErr = "Error launching AutoCAD: " + exAcad.Message;
            Logger.LogError(exAcad, AppConfig.Instance.Paths.LogPath, "", "");
            MyMsgBox.Show(msgErr, "LanvoRo Notification!",
                MessageBoxButton.OK, MessageBoxImage.None);
        }
    }

    /// <summary>
    /// Closes this window first, then shows the error window.
    /// </summary>
    private void CatchTotalExceptions(Exception ex)
    {
        Close();
        new ShowError(ex).Show();
    }

    /// <summary>
    /// Sets MergedViews on the in-memory options object inside a Revit transaction. It runs again
    /// for every sheet.
    /// </summary>
    private void SetExportSetting()
    {
        using (var transaction = new Transaction(_viewModel.Doc))
        {
            transaction.Start("Set Export Settings");
            dwgExportOptions.MergedViews = true;
            transaction.Commit();
        }
    }

    private void LastStepForExport(ViewSheet vs, string directoryPath)
    {
        SetExportSetting();
        RunIfError(vs, new DirectoryInfo(directoryPath));
    }

    /// <summary>
    /// The target path is recorded before the export is tried, so failed sheets are recorded too.
    /// An ArgumentException triggers a retry with the fallback options, whose failure is shown so
    /// the other sheets still export. An IOException only shows a message, with no retry. Any other
    /// error shows its full text and retries with default DWGExportOptions; an exception thrown
    /// during that retry goes up to the catch in btnOk_Click.
    /// </summary>
    private void RunIfError(ViewSheet vs, DirectoryInfo directory)
    {
        // Clean exported name
        var exp = Regex.Replace(GetExportedName(vs), InvalidCharPattern, "");
        // A sheet number made only of removed characters, such as "..", becomes "Sheet_" followed
        // by the element id value.
        if (string.IsNullOrWhiteSpace(exp)) exp = "Sheet_" + vs.Id.GetIdValue();
        var fullPath = Path.Combine(directory.FullName, exp + ".dwg");
        _sheetFiles.Add(fullPath);

        try
        {
            new ExportDWGoption(dwgExportOptions, _viewModel, vs.Id, directory.FullName, exp);
        }
        catch (Autodesk.Revit.Exceptions.ArgumentException)
        {
            ApplyFallbackDWGOptions();
            try { new ExportDWGoption(dwgExportOptions, _viewModel, vs.Id, directory.FullName, exp); }
            catch (Exception ex) { MyMsgBox.Show("Export failed:\n" + ex.Message, "Export Error", MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        catch (IOException ioEx)
        {
            MyMsgBox.Show("Export failed due to file system error:\n" + ioEx.Message, "Export Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
            MyMsgBox.Show(ex.ToString(), string.Empty,
                MessageBoxButton.OK, MessageBoxImage.Error);
            new ExportDWGoption(new DWGExportOptions(), _viewModel, vs.Id,
                directory.FullName, exp);
        }
    }

    /// <summary>
    /// Builds options from the last stored DWG setting with fixed overrides. When no setting
    /// exists, dwgExportOptions is left as it was, so the retry uses the same options.
    /// </summary>
    private void ApplyFallbackDWGOptions()
    {
        var lastDwgSetting = _viewModel.DWGSettings.LastOrDefault();
        if (lastDwgSetting != null)
        {
            dwgExportOptions = lastDwgSetting.GetDWGExportOptions();
            dwgExportOptions.MergedViews = true;
            dwgExportOptions.FileVersion = ACADVersion.R2018;
            dwgExportOptions.HideReferencePlane = true;
            dwgExportOptions.TextTreatment = TextTreatment.Approximate;
        }
    }

    /// <summary>
    /// Stores the chosen folder in both the text box and the view model's DirPath; Browse2 shows a
    /// shortened form of it.
    /// </summary>
    private void btnBr_Click(object sender, RoutedEventArgs e)
    {
        var selected = new BrownSavePath().BrownFolder();
        if (!selected) return;
        Browse.Text = _viewModel.DirPath = BrownSavePath.FolderPathX;
        Browse2.Text = GetRelativePath(Browse.Text);
    }

    /// <summary>
    /// Warns and stops when the project has no sheets; otherwise it only opens the sheet list.
    /// </summary>
    private void Select_Views(object sender, RoutedEventArgs e)
    {
        if (!_viewModel.AllView.Any())
        {
            MyMsgBox.Show("There are no drawing sheets in the project!" +
                          "\nPlease create at least one!", "WARNING!",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            SelectClick = false;
            return;
        }

        OpenSheetList();
    }

    #region AutoCad part
    /// Initializes and checks AutoCAD add-in status and available templates.
    private void AcadAddinStt()
    {
        // The steps are tried in order: make sure the CAD program is closed, handle a built-in
        // add-in, check for a premium add-in, and otherwise install the built-in one. A failed
        // close check or a failed premium version check closes the window. Any exception marks the
        // add-in UNAVAILABLE.
        try
        {
            // Retrieve template paths
            (_viewModel.CadPaths, _verInts) = CreateAcadAddin.GetAcadTemplates(ref _realAcadPaths);
            // The first template entry is the default; it is null if no templates were found.
            _viewModel.CadPath = _viewModel.CadPaths.FirstOrDefault();

            // Ensure AutoCAD closed
            if (!CreateAcadAddin.EnsureAutoCadClosed())
            {
                Close();
                return;
            }

            // If built-in exists but cannot be removed, treat as built-in
            if (CreateAcadAddin.CheckBuiltInAcadAddinExist())
            {
                if (!CreateAcadAddin.ForceToRemoveBuiltin())
                {
                    // A built-in add-in that could not be removed stays in use.
                    SetAddinStatus(BUILTIN, Colors.DodgerBlue);
                    return;
                }
            }

            // If premium add-in exists, check version
            if (CreateAcadAddin.CheckPremiumAcadAddinExist())
            {
                if (!CreateAcadAddin.CheckPremiumAcadVersion())
                {
                    Close();
                    return;
                }

                SetAddinStatus(STANDARD, Colors.Purple);
                return;
            }

            // Otherwise, install built-in add-in
            CreateAcadBuitInAddin();
        }
        catch (Exception ex)
        {
            MyMsgBox.Show(ex.Message, "LanvoRo Notification!",
                MessageBoxButton.OK, MessageBoxImage.None);
            WarningAddin();
        }
    }

    /// Updates displayed status text and color.
    private void SetAddinStatus(string content, System.Windows.Media.Color color)
    {
        // This does not enable AcadSettings again, so a panel disabled by WarningAddin stays
        // disabled.
        AddinStt.Content = content;
        AddinStt.Foreground = new SolidColorBrush(color);
    }

    /// Marks the add-in as unavailable and disables settings button.
    private void WarningAddin()
    {
        AddinStt.Content = UNAVAILABLE;
        AddinStt.Foreground = new SolidColorBrush(Colors.Red);
        // Disables the CAD version choice; RunAcad then returns without launching anything.
        AcadSettings.IsEnabled = false;
    }

    /// <summary>
    /// Overwrites the script at the configured path with the copy from the settings folder. If the
    /// copy fails, the message is shown and the window closes.
    /// </summary>
    private void CopyScrFile()
    {
        try
        {
            File.Copy(Path.Combine(AppConfig.Instance.SettingFolder,
                    "acadQuickCommand.scr"), AppConfig.Instance.Paths.AcadScriptFile,
                true);
        }
        catch (Exception ex)
        {
            MyMsgBox.Show(ex.Message,
                string.Empty, MessageBoxButton.OK, MessageBoxImage.Question);
            Close();
        }
    }
    #endregion

    #region Events default

    /// <summary>
    /// Only paths of 50 characters or more are shortened, to a path relative to their grandparent
    /// folder. "D:\Projects\HighRiseTower\Documentation\Exports\Sheets" becomes
    /// "...\Exports\Sheets". Shorter text, such as the placeholder, is returned unchanged. Any
    /// exception, including a null argument, also returns the input unchanged.
    /// </summary>
    private string GetRelativePath(string fileSpec)
    {
        try
        {
            if (fileSpec.Length >= 50)
            {
                var baseDir = Path.GetDirectoryName(Path.GetDirectoryName(fileSpec));
                var uriFile = new Uri(fileSpec);
                if (!baseDir!.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDir += Path.DirectorySeparatorChar;
                var uriBase = new Uri(baseDir);
                return @"...\" + Uri.UnescapeDataString(uriBase.MakeRelativeUri(uriFile).ToString()
                    .Replace('/', Path.DirectorySeparatorChar));
            }
        }
        catch (Exception)
        {
        }

        return fileSpec;
    }

    /// <summary>
    /// The status button and the "?" button both use this handler.
    /// </summary>
    private void AddinStt_OnClick(object sender, RoutedEventArgs e)
    {
        ShowPluginInfo();
    }

    private void ShowPluginInfo()
    {
        var pluginInfo = new PluginInfo();
        pluginInfo.ShowDialog();
    }
    #endregion

    #region Read/Write Settings

    /// <summary>
    /// RunAcadSilent is always written as false. Any failure to write the settings is ignored.
    /// </summary>
    private void WriteExportSettings()
    {
        try
        {
            var exportSettings = new ExportSettingsRvtClass();
            exportSettings.RunAcadVisible = _viewModel.RunAcadVisible;
            exportSettings.RunAcadSilent = false;
            exportSettings.NoMerging = _viewModel.NoMerging;
            exportSettings.SaveFolder = Browse.Text;
            exportSettings.AcadPath = _acadTemp;
            exportSettings.CadPath = _viewModel.CadPath;
            exportSettings.ChangeColorEntity = _viewModel.ChangeColorEntity;
            exportSettings.RasterToOle = _viewModel.RasterToOle;
            exportSettings.OpenFile2 = _viewModel.OpenFile2;
            exportSettings.ShowSettings = _viewModel.ShowSettings;
            exportSettings.MergeLayers = _viewModel.MergeLayers;
            exportSettings.AutoAudit = _viewModel.AutoAudit;
            exportSettings.GenSheetSetManager = _viewModel.GenSheetSetManager;

            var json = JsonConvert.SerializeObject(exportSettings, Formatting.Indented);
            File.WriteAllText(AppConfig.Instance.Paths.MultilayoutsSetFile, json);
        }
        catch
        {
        }
    }

    /// <summary>
    /// If the file is missing or cannot be parsed, the catch leaves every value at its default. A
    /// saved SaveFolder replaces the placeholder even if that folder no longer exists.
    /// </summary>
    private void ReadExportSettings()
    {
        try
        {
            var json = File.ReadAllText(AppConfig.Instance.Paths.MultilayoutsSetFile);
            var exportSettings = JsonConvert.DeserializeObject<ExportSettingsRvtClass>(json);
            _acadTemp = exportSettings.AcadPath;
            Browse.Text = exportSettings.SaveFolder;
            if (_viewModel.CadPaths.Contains(exportSettings.CadPath))
            {
                _viewModel.CadPath = exportSettings.CadPath;
            }

            Browse2.Text = GetRelativePath(Browse.Text);

            _viewModel.ChangeColorEntity = exportSettings.ChangeColorEntity;
            _viewModel.RasterToOle = exportSettings.RasterToOle;
            _viewModel.RunAcadVisible = exportSettings.RunAcadVisible;
            _viewModel.NoMerging = exportSettings.NoMerging;
            _viewModel.OpenFile2 = exportSettings.OpenFile2;
            _viewModel.ShowSettings = exportSettings.ShowSettings;
            _viewModel.MergeLayers = exportSettings.MergeLayers;
            _viewModel.AutoAudit = exportSettings.AutoAudit;
            _viewModel.GenSheetSetManager = exportSettings.GenSheetSetManager;
        }
        catch
        {
        }
    }

    #endregion Read/Write Settings

    /// <summary>
    /// Only the template text box changes here; TempName is updated only in the constructor.
    /// </summary>
    private void BtnBrowse_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Filter = "AutoCAD Template (*.dwt)|*.dwt",
            Title = "Select AutoCAD Template File"
        };
        if (dlg.ShowDialog() == true) txtTemplatePath.Text = dlg.FileName;
    }

    /// <summary>
    /// Reads the ScaleSettings file that WriteLayoutScaleSettings wrote, so the template and scale
    /// choices carry over to the next time the window opens.
    /// </summary>
    private void ReadLayoutScaleInfo()
    {
        try
        {
            var fullPath = AppConfig.Instance.Paths.ScaleSettings;
            var jsonPath = Path.Combine(fullPath);
            var json = File.ReadAllText(jsonPath);
            var info = JsonConvert.DeserializeObject<LayoutScaleInfo>(json);
            txtTemplatePath.Text = info.TemplatePath;
            rbScaleAsIndicated1to1.IsChecked = info.GetExactScale;
            rbKeep1to1.IsChecked = info.KeepLayoutScale;
            rbScaleAsIndicatedMin.IsChecked = info.ForceScale;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Writes to the ScaleList path. It needs _projectDir and _fileName, which are set only during
    /// btnOk_Click, so it must run after the folder is prepared.
    /// </summary>
    private void WriteLayoutScaleInfo()
    {
        var info = new LayoutScaleInfo
        {
            GetExactScale = rbScaleAsIndicated1to1.IsChecked!.Value,
            ForceScale = rbScaleAsIndicatedMin.IsChecked!.Value,
            KeepLayoutScale = rbKeep1to1.IsChecked!.Value,
            TemplatePath = txtTemplatePath.Text,
            IsAuto = true,
            ProjectDir = _projectDir.FullName,
            FileName = _fileName
        };

        var json = JsonConvert.SerializeObject(info, Formatting.Indented);
        File.WriteAllText(AppConfig.Instance.Paths.ScaleList, json);
    }

    /// <summary>
    /// Writes the same data as WriteLayoutScaleInfo, but to ScaleSettings, which
    /// ReadLayoutScaleInfo loads on the next open.
    /// </summary>
    private void WriteLayoutScaleSettings()
    {
        var info = new LayoutScaleInfo
        {
            GetExactScale = rbScaleAsIndicated1to1.IsChecked!.Value,
            ForceScale = rbScaleAsIndicatedMin.IsChecked!.Value,
            KeepLayoutScale = rbKeep1to1.IsChecked!.Value,
            TemplatePath = txtTemplatePath.Text,
            IsAuto = true,
            ProjectDir = _projectDir.FullName,
            FileName = _fileName
        };

        var json = JsonConvert.SerializeObject(info, Formatting.Indented);
        File.WriteAllText(AppConfig.Instance.Paths.ScaleSettings, json);
    }

    /// <summary>
    /// Sets DialogResult to close this window, then posts Revit's DWG export settings command. The
    /// monitor calls OnCommandEnded when that command finishes.
    /// </summary>
    private void ExportSetting_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        var cmdMonitor = new RevitCommandEndedMonitor(_viewModel.UiApp);
        cmdMonitor.CommandEnded += OnCommandEnded;
        _viewModel.UiApp.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.ExportSettingsDWG));
    }

    /// <summary>
    /// Posts this add-in's QuickExportDWG command again using its custom control id. Failures are
    /// logged and shown.
    /// </summary>
    private void OnCommandEnded(object sender, EventArgs e)
    {
        try
        {
            const string cmID =
                "CustomCtrl_%CustomCtrl_%LanvoRo%DWG Tools%QuickExportDWG";
            var id = RevitCommandId.LookupCommandId(cmID);
            _viewModel.UiApp.PostCommand(id);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, AppConfig.Instance.Paths.LogPath, "", "");
            MyMsgBox.Show(ex.ToString(), "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
        }
    }

    #endregion
}
