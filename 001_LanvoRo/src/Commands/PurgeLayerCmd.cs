/*
 * Constructs PurgeLayer with the active document for MsPurgeLayers; unlike MsAuditPurge, no Audit
 * runs first.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class PurgeLayerCmd : ICadCommand
    {
        [CommandMethod("MsPurgeLayers")]
        public override void Execute()
        {
            var pgl = new PurgeLayer(Application.DocumentManager.MdiActiveDocument);
        }
    }
}
