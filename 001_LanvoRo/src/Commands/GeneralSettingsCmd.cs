/*
 * Opens the general settings window modelessly, parented to the AutoCAD main window, for the
 * MsSettingsMla command.
 */
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.SettingWindow;
using LanvoRo.Support;
using LanvoRo.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class GeneralSettingsCmd : ICadCommand
    {
        [CommandMethod("MsSettingsMla")]
        public override void Execute()
        {
            var setting = new GeneralSettingWd();
            // A new settings window is created on each run, even if one is already open.
            Application.ShowModelessWindow(Application.MainWindow.Handle, setting);
        }
    }
}
