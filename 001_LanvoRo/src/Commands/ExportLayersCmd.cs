/*
 * Constructs ExportLayers for the MsExportLayers command and keeps no further reference to it.
 */
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;

namespace LanvoRo.Commands
{
    public class ExportLayersCmd : ICadCommand
    {
        [CommandMethod("MsExportLayers")]
        public override void Execute()
        {
            var exp = new ExportLayers();
        }
    }
}
