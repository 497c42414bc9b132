/*
 * Calls ExtentsLayouts on a ZoomAllLayouts instance, passing the active document, for
 * MsZoomLayouts.
 */
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;

namespace LanvoRo.Commands
{
    public class ZoomLayoutCmd:ICadCommand
    {
        [CommandMethod("MsZoomLayouts")]
        public override void  Execute()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The parameterless constructor is used here; the document goes to the method, not the
            // constructor.
            var zoom = new ZoomAllLayouts();
            zoom.ExtentsLayouts(doc);
        }
    }
}
