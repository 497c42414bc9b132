/*
 * Shows a loading window, asks ChangeEntityColor to convert entity colors to their layer colors,
 * then closes the window.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using LanvoRo.Support;
using LanvoRo.Windows;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class ChangeColorToLayerColorCmd:ICadCommand
    {
        [CommandMethod("MsChangeColor")]
        public override void Execute()
        {
            LoadingWpf loading = new LoadingWpf();
            loading.GuideText.Text = "Transferring layer color";
            // The window is modeless, so Execute continues straight to the conversion instead of
            // waiting for it to close.
            Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
            var change = new ChangeEntityColor();
            change.ChangeEntityColorToLayerColor();
            loading.Close();
        }
    }
}
