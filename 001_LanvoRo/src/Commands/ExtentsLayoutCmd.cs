/*
 * Shows a loading window, hands the active document to the ZoomAllLayouts constructor, then closes
 * the window.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;
using LanvoRo.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    /// <summary>
    /// The ZoomAllLayouts constructor sets layout plots to extents.
    /// </summary>
    public class ExtentsLayoutCmd : ICadCommand
    {
        [CommandMethod("MsExtentsLayout")]
        public override void Execute()
        {
            LoadingWpf loading = new LoadingWpf();
            loading.GuideText.Text = "Repairing Layout Plot";
            Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
            // This path uses the document-taking constructor; ZoomLayoutCmd instead passes the
            // document to ExtentsLayouts on a parameterless instance.
            var change = new ZoomAllLayouts(Application.DocumentManager.MdiActiveDocument);
            loading.Close();
        }
    }
}
