/*
 * Opens the tool's web page in the user's default browser when the MsAboutMe command runs.
 */
using System.Diagnostics;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;

namespace LanvoRo.Commands
{
    public class AboutMeCmd : ICadCommand
    {
        [CommandMethod("MsAboutMe")]
        public override void Execute()
        {
            string url = "https://cad-tools.example/";

            // A URL as FileName needs shell execution, which hands it to the registered browser.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true // Cho phép mở trình duyệt
            };

            Process.Start(psi);
        }
    }
}
