/*
 * Constructs MoveViewport for the MsMoveVp command; no method is called on the resulting instance.
 */
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;

namespace LanvoRo.Commands
{
    public class MoveViewportCmd:ICadCommand
    {
        [CommandMethod("MsMoveVp")]
        public override void Execute()
        {
            var mf = new MoveViewport();
        }
    }
}
