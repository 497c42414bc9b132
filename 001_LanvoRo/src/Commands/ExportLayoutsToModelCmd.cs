/*
 * Creates a LayoutExporter and calls ExportAllLayouts on it, with no arguments and no loading
 * window, for MsExportLayouts.
 */
using Autodesk.AutoCAD.Runtime;
using LanvoRo.MergeToModel;
using LanvoRo.Support;

namespace LanvoRo.Commands
{
    public class ExportLayoutsToModelCmd: ICadCommand
    {
        [CommandMethod("MsExportLayouts")]
        public override void Execute()
        {
           var layoutExporter = new LayoutExporter();
            layoutExporter.ExportAllLayouts();
        }
    }
}
