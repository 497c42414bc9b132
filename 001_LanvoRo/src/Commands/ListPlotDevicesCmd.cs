/*
 * Opens the printer settings window as a modal dialog behind a modeless loading window.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.SettingWindow;
using LanvoRo.Support;
using LanvoRo.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class ListPlotDevicesCmd: ICadCommand
    {
        [CommandMethod("MsPlotDevices")]
        public override void Execute()
        {
            LoadingWpf loading = new LoadingWpf();
            loading.GuideText.Text = "Setup Printer/Plotter";
            Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
            var printerSettings = new PrinterSettingsWd();
            // ShowDialog blocks until the dialog closes, so the loading window stays up the whole
            // time the user edits settings.
            printerSettings.ShowDialog();
            loading.Close();
        }
    }
}
