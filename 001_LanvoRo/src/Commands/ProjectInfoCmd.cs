/*
 * Collects the active drawing's name, file path and the signed-in online user's id and name, and
 * shows them in one message box behind a loading window.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Support;
using LanvoRo.Windows;
using System;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Commands
{
    public class ProjectInfoCmd:ICadCommand
    {
        [CommandMethod("MsProjectInfo")]
        public override void Execute()
        {
            LoadingWpf loading = new LoadingWpf();
            loading.GuideText.Text = "Get Project information";
            Application.ShowModelessWindow(Application.MainWindow.Handle, loading);
            MyMsgBox.Show(GetInfo());
            loading.Close();
        }
        private String GetInfo()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            string filePath = db.Filename;
            string fileName = doc.Name;
            // An as-string cast yields null if the variable holds a non-string, and interpolation
            // prints null as empty text.
            string userId = Application.GetSystemVariable("ONLINEUSERID") as string;
            string userName = Application.GetSystemVariable("ONLINEUSERNAME") as string;
            // Lines are joined with \n only, giving four lines: name, path, user id, user name.
            return $"Project name: {fileName}\n" +
                              $"File path: {filePath}\n"+
                              $"UserId: {userId}\n"+
                              $"User Name: {userName}";
        }

    }
}
