/*
 * Constructs CheckLayouts while a modeless loading window is up, then closes that window.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;
using LanvoRo.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class CheckLayoutsCmd : ICadCommand
    {
        [CommandMethod("MsCheckLayouts")]
        public override void Execute()
        {
            LoadingWpf loading = new LoadingWpf();
            loading.GuideText.Text = "Checking Layouts";
            Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
            // The object is named change but never used; constructing it is the only call made.
            var change = new CheckLayouts();
            loading.Close();
        }
    }
}
