/*
 * Runs the inherited read, merge and layout steps in that order with AutoCAD hidden, then queues
 * the layout export command; cancellation ends silently, while other errors show a message box.
 */
using Autodesk.AutoCAD.ApplicationServices;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.ThisApp;
using LanvoRo.Windows;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.MergeToModel.QuickMergeFromRevit
{
    public sealed class CommandQuickMerge : CommandSupportQuickMerge
    {
        public void SheetsMergingCommand()
        {
            // Local vào controlled window builder
            var progressWindow = new ProgressWindow();
            try
            {
                // A failed read is shown by the catch below.
                ReadExportSheets();
                var doc = Application.DocumentManager.MdiActiveDocument;
                // Hidden before the merge steps, so every failure path must reach the finally
                // block to restore it.
                WindowController.HideAutoCAD();

                // Pre processing resolved filename
                MergeDrawingsInOneFolder(doc, progressWindow);
                OverrideNewLayouts(progressWindow);

                // Exporting Sheets but not with Sheet Exporter
                doc.SendStringToExecute("_MsExportLayouts ", true, false, false);
            }
            catch (System.OperationCanceledException) { }
            catch (System.Exception ex)
            {
                MyMsgBox.Show(ex.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
            }
            finally
            {
                progressWindow.Close();
                // Runs before the queued export starts, because SendStringToExecute only queues
                // the command until this one returns.
                WindowController.ShowAutoCAD();
            }
        }
    }
}
