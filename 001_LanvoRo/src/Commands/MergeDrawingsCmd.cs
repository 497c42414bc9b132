/*
 * Runs the sheet-merging routine of Command when MSMERGE is entered.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.MainCommands;
using LanvoRo.Support;
using LanvoRo.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class MergeDrawingsCmd : ICadCommand
    {
        /// <summary>
        /// CommandFlags.Session runs it in application context, letting it switch or open
        /// documents.
        /// </summary>
        [CommandMethod("MSMERGE", CommandFlags.Session)]
        public override void Execute()
        {


            var command = new Command();

            
            command.SheetsMergingCommand();
        }
    }
}
