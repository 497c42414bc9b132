/*
 * Shows a loading window during an authorization check, and when authorized prompts for a single
 * selection of visible objects and hands the result to a modeless ConvertEntitiesWd.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Support;
using LanvoRo.Windows;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.ConvertEntity
{
    public class QuickConvertEntityCmd: ICadCommand
    {
        [CommandMethod("MsQuickConvertEntities")]
        public override void Execute()
        {
            LoadingWpf loading = new LoadingWpf();
            Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
            var auth = new AuthServiceLs();
            var isAuthorized = auth.Execute();
            // The loading window is closed on both branches before the prompt or the return.
            if (!isAuthorized)
            {
                loading.Close();
                return;
            }
            else
            {
                loading.Close();
                Document doc = Application.DocumentManager.MdiActiveDocument;
                // DXF group 60 (Visibility) equal to 0 restricts the selection to visible
                // entities.
                var filter = new SelectionFilter(
                    new[]
                    {
                        new TypedValue((int)DxfCode.Visibility, 0)
                    });

                var options = new PromptSelectionOptions();
                options.MessageForAdding = "Pick objects!";
                // SingleOnly ends the prompt after one selection pass instead of repeating until
                // Enter.
                options.SingleOnly = true;
                var acSsPrompt = doc.Editor.GetSelection(options, filter);
                // Any status other than OK, such as a cancel, returns here without opening the
                // window.
                if (acSsPrompt.Status != PromptStatus.OK) return;
                var window = new ConvertEntitiesWd(acSsPrompt);
                Application.ShowModelessWindow(Application.MainWindow.Handle, window);
            }
        }
    }
}
