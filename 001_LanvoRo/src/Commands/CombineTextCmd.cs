/*
 * Runs two static MText passes from GetAllMText, width first and then layout background removal,
 * behind a loading window.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;
using LanvoRo.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class CombineTextCmd:ICadCommand
    {
        [CommandMethod("MsCombineText")]
        public override void Execute()
        {
            LoadingWpf loading = new LoadingWpf();
            loading.GuideText.Text = "Repairing MText";
            Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
            // The two passes run in this order; the loading window closes only after both return.
            GetAllMText.ChangeTxtWidth();
            GetAllMText.RemoveMtextBackgroundLayout();
            loading.Close();
        }
    }
}
