/*
 * Opens the language selector as a modeless window owned by the AutoCAD main window.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Localization;
using LanvoRo.Support;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class ChangeLanguageCmd : ICadCommand
    {
        [CommandMethod("MsLanguage")]
        public override void Execute()
        {
            // Modeless: the command returns at once while the selector stays open.
            Application.ShowModelessWindow(Application.MainWindow.Handle, new LanguageSelectorWd());
        }

    }
}
