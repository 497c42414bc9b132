/*
 * Registers the MSQUICKMERGE AutoCAD command with the Session flag, and runs the sheet merge
 * through a new CommandQuickMerge on each call.
 */
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;

namespace LanvoRo.MergeToModel.QuickMergeFromRevit
{
    public class QuickMergeDrawingsCmd : ICadCommand
    {

        [CommandMethod("MSQUICKMERGE", CommandFlags.Session)]
        public override void Execute()
        {
            CommandQuickMerge command = new CommandQuickMerge();
            command.SheetsMergingCommand();
        }
    }
}
