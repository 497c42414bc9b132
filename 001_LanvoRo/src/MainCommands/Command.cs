/*
 * Runs the sheet-merge command in AutoCAD. It loads the export settings and checks a license
 * unless the command is in automatic mode. It then merges drawings: in automatic mode from the
 * project folder's subfolders, or from its top level if there are none; otherwise through a manual
 * choice. Layers are merged if the flag is set, and the new layouts are processed. A progress
 * window covers the merge and is closed in the finally block. In automatic mode the AutoCAD window
 * is hidden meanwhile and shown again at the end.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Acaddb = Autodesk.AutoCAD.DatabaseServices;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Lib;
using Newtonsoft.Json;
using LanvoRo.Windows;
using LanvoRo.SettingWindow;




namespace LanvoRo.MainCommands
{
    public sealed class Command : CommandSupport
    {
        public void SheetsMergingCommand()
        {
            SetPrinterSettings();
            // This fills _projectDir, which the automatic branch scans. If the settings cannot be
            // read, it throws before the progress window is created.
            ReadExportSheets();
            // The license check is skipped in automatic mode. A failed check ends the command
            // before anything is merged.
            if (!AutoRunCmd())
            {
                var license = new AuthServiceLs();
                var result = license.Execute();
                if(!result) { return; }
            }

            var progressWindow = new ProgressWindow();
            try
            {
                var activeDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                if (AutoRunCmd())
                {
                    ThisApp.WindowController.HideAutoCAD();
                    // Subfolders are listed oldest creation time first, and that order is what the
                    // folder merge receives.
                    var sortedFolderPaths = new DirectoryInfo(_projectDir)
                        .GetDirectories()
                        .OrderBy(d => d.CreationTime)
                        .Select(d => d.FullName)
                        .ToList();
                    if (sortedFolderPaths.Count > 0)
                    {
                        MergeDrawingInFolders(activeDoc, sortedFolderPaths, progressWindow);
                    }
                    else
                    {
                        // With no subfolders, the .dwg files directly in _projectDir are merged
                        // instead.
                        MergeDrawingsInOneFolder(activeDoc, progressWindow);
                    }
                }
                else
                {
                    var option = new ManuallyMergeBox();
                    if (option.ShowDialog() == false)
                    {
                        // Like the return below, this leaves through the finally block and skips
                        // WriteExportSheets.
                        return;
                    }

                    if (MergeDrawingsManually(activeDoc, progressWindow) == false)
                    {
                        return;
                    }

                }
                // Layer merging is an optional step and runs only after drawings have been merged
                // by either route.
                if (_mergeLayers)
                {
                    MergeLayers(activeDoc, progressWindow);

                }
                OverrideNewLayouts(progressWindow);
            }
            catch (OperationCanceledException)
            {
            }
            catch (System.Exception ex)
            {
                MyMsgBox.Show(ex.Message, "LanvoRo Notification!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None);
            }
            finally
            {
                progressWindow.Close();
                if (AutoRunCmd())
                {
                    ThisApp.WindowController.ShowAutoCAD();
                }
            }
            // Runs only when the try block finishes or an exception was caught; the early returns
            // after the dialog or the manual merge do not reach it.
            WriteExportSheets();
        }

    }
}
