using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.LemonSqueezy;
using LanvoRo.Support;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    /// <summary>
    /// Opens the licence manager window. The command name does not match this purpose.
    /// </summary>
    public class LicenseCmd: ICadCommand
    {
        [CommandMethod("MsAboutMeMla")]
        public override void  Execute()
        {
            // Reads the host's account into AuthServiceLs, whose user the window shows and saves.
            new AuthServiceLs();
            Application.ShowModelessWindow(Application.MainWindow.Handle, new LicenseManagerLs());
        }
    }
}
