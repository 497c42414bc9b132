// Stand-in for commands of the AutoCAD program itself that the add-in queues (PASTECLIP, PAGESETUP,
// -OPENSHEETSET), written for this project's runs and tests; it is not Autodesk's. See
// stubs/README.md. Editor.Command runs them.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json.Linq;

namespace Autodesk.AutoCAD.EditorInput
{
    internal static class HostCommands
    {
        /// <summary>Runs the command when it is one of these; false when it is not.</summary>
        internal static bool Run(Document document, string name, object[] parameter)
        {
            switch (name)
            {
                case "PASTECLIP":
                    PasteClip(document, parameter);
                    return true;
                case "PAGESETUP":
                    document.Editor.WriteMessage("\nPAGESETUP: the page setup dialog is the program's own; none is shown here, the page setups stay as they are.");
                    return true;
                case "OPENSHEETSET":
                    OpenSheetSet(document, string.Join(" ", parameter.Skip(1)).Trim().Trim('"'));
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Pastes the clipboard's image as an OLE object whose lower-left corner is the point given
        /// ("x,y", else asked for), one drawing unit a pixel, in the current space. The clipboard is
        /// the Windows one (it needs a display); with no image on it nothing is pasted.
        /// </summary>
        private static void PasteClip(Document document, object[] parameter)
        {
            Editor editor = document.Editor;
            if (!System.Windows.Forms.Clipboard.ContainsImage())
            {
                editor.WriteMessage("\nThe clipboard holds no image: nothing pasted.");
                return;
            }

            Point3d point;
            if (parameter.Length > 1)
            {
                double[] xy = parameter[1].ToString().Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                point = new Point3d(xy[0], xy[1], xy.Length > 2 ? xy[2] : 0);
            }
            else
            {
                PromptPointResult picked = editor.GetPoint(new PromptPointOptions("\nSpecify insertion point: "));
                if (picked.Status != PromptStatus.OK) return;
                point = picked.Value;
            }

            using (System.Drawing.Image image = System.Windows.Forms.Clipboard.GetImage())
            {
                Database db = document.Database;
                ObjectId space = db.Live<Layout>().First(l => l.LayoutName == db.CurrentLayoutName).BlockTableRecordId;
                ((BlockTableRecord)db.Find(space.HandleValue)).AppendEntity(new Ole2Frame { Location = point, WcsWidth = image.Width, WcsHeight = image.Height });
            }
        }

        /// <summary>Opens the stand-in's sheet set file (see SheetSet.cs) and reports its name and sheets.</summary>
        private static void OpenSheetSet(Document document, string fileName)
        {
            if (!File.Exists(fileName))
            {
                document.Editor.WriteMessage($"\nSheet set file not found: {fileName}");
                return;
            }

            var sheetSet = (JObject)JObject.Parse(File.ReadAllText(fileName))["SheetSet"];
            int sheets = sheetSet.Descendants().OfType<JObject>().Count(c => c["Number"] != null);
            document.Editor.WriteMessage($"\nSheet set \"{sheetSet["Name"]}\" opened from {fileName}: {sheets} sheets.");
        }
    }
}
