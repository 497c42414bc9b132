/*
 * Constructs a SheetSetManager for the MSCreateSSM command; the instance is not used afterward.
 */
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;

namespace LanvoRo.Commands
{
    public class CreateSsmCmd : ICadCommand
    {
        [CommandMethod("MSCreateSSM")]
        public override void Execute()
        {
            SheetSetManager ssm = new SheetSetManager();
        }
    }
}
