/*
 * Checks authorization through AuthServiceLs and opens the toolbox window modelessly only when
 * Execute returns true.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;
using LanvoRo.SettingWindow;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

using LanvoRo.LemonSqueezy;
using LanvoRo.Windows;
using System.Windows;


namespace LanvoRo.Commands
{
    public class ToolBoxCmd : ICadCommand
    {
        [CommandMethod("MsToolBox")]
        public override void Execute()
        {
            var auth = new AuthServiceLs();
            var isAuthorized = auth.Execute();
            if (!isAuthorized)
            {
                // Unauthorized: returns with no window and no message from here.
                return;
            }
            else {
                // isAuthorized is always true on this branch, so the toolbox is constructed with
                // true.
                Application.ShowModelessWindow(Application.MainWindow.Handle, new MsToolBox(isAuthorized));

            }
        }
    }
}
