/*
 * Runs Audit on the active drawing through the MsAuditProject command, without a loading window.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class AuditCmd:ICadCommand
    {
        [CommandMethod("MsAuditProject")]
        public override void Execute()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Only the constructor is called; the instance is kept in a local and never used.
            var audit = new Audit(doc);
        }
    }
}
