/*
 * Runs Audit and then PurgeLayer on the active drawing while a modeless loading window shows
 * progress text.
 */
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;
using LanvoRo.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class AuditAndPurgeCmd:ICadCommand
    {
        [CommandMethod("MsAuditPurge")]
        public override void Execute()
        {
            LoadingWpf loading = new LoadingWpf();
            loading.GuideText.Text = "Audit and Purge the drawing...";
            // Modeless, so Execute goes straight on; the window is closed once both constructors
            // have returned.
            Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
            var doc = Application.DocumentManager.MdiActiveDocument;

            // Neither instance is used afterward; constructing each with the document is the whole
            // call, Audit before PurgeLayer.
            var audit = new Audit(doc);
            var purgeLayer  = new PurgeLayer(doc);
            loading.Close();
        }
    }
}
