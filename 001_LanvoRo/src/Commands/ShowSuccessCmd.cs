/*
 * Shows the success dialog modally, but only when a document is active.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.SettingWindow;
using LanvoRo.Support;
using LanvoRo.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class ShowSuccessCmd : ICadCommand
    {
        [CommandMethod("MsSuccessDialog")]
        public override void Execute()
        {
            // Returns without any message when no drawing is open.
            if (Application.DocumentManager.MdiActiveDocument == null) return;
            var setting = new SuccessDialog();
            // Modal: AutoCAD input waits until the dialog is closed.
            Application.ShowModalWindow(setting);
        }
    }
}
