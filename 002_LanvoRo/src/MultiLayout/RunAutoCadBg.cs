/*
 * Starts AutoCAD for the merge after an export: the chosen acad.exe runs the script that the export
 * window copied to the MergeSheets folder (AppPaths.AcadScriptFile), which types the merge command.
 * AutoCAD runs on its own; Revit does not wait for it. The merge reads its job from the JSON files
 * the window wrote beside the script.
 */
using System.Diagnostics;
using System.IO;

namespace LanvoRo.MultiLayout
{
    public class RunAutoCadBg
    {
        private readonly string _acadExePath;

        /// <param name="acadExePath">The acad.exe of the AutoCAD chosen in the window; null when none was found.</param>
        public RunAutoCadBg(string acadExePath)
        {
            _acadExePath = acadExePath;
        }

        /// <summary>
        /// "/nologo /b script" starts AutoCAD without its splash screen and runs the script once
        /// the drawing is open. Fails when no AutoCAD is given or it cannot be started.
        /// </summary>
        public void Run()
        {
            var startInfo = new ProcessStartInfo(_acadExePath, $"/nologo /b \"{AppConfig.Instance.Paths.AcadScriptFile}\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(_acadExePath) ?? ""
            };
            Process.Start(startInfo)?.Dispose();
        }
    }
}
