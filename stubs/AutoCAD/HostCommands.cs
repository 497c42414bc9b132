// Stand-in for commands of the AutoCAD program itself that the add-in types on its command line or
// in its scripts (system variables, the current layout tab, EXPORTLAYOUT) or queues (PASTECLIP,
// PAGESETUP, -OPENSHEETSET), written for this project's runs and tests; it is not Autodesk's code.
// See stubs/README.md. Editor.Command runs them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json.Linq;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.EditorInput
{
    internal static class HostCommands
    {
        /// <summary>Runs the named command with its answers when it is one of these; false when it is not.</summary>
        internal static bool Run(Document document, string name, object[] parameter)
        {
            switch (name)
            {
                case "FILEDIA":
                case "DYNMODE":
                    Application.SetSystemVariable(name, short.Parse(Answer(name, parameter), CultureInfo.InvariantCulture));
                    return true;
                case "CTAB":
                    LayoutManager.Current.CurrentLayout = Answer(name, parameter);
                    return true;
                case "EXPORTLAYOUT":
                    ExportLayout(document.Database, Answer(name, parameter));
                    return true;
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

        private static string Answer(string name, object[] parameter) =>
            parameter.Length > 1 ? parameter[1].ToString() : throw new Runtime.Exception("eInvalidInput: " + name + " needs a value");

        /// <summary>
        /// Writes the current sheet as a new drawing (from the host's template) whose model space holds
        /// the sheet's entities as they lie on the paper, and for each of its viewports (its own one
        /// aside) the model-space entities that reach into the viewport's view, scaled and moved to
        /// where the viewport shows them; they are not clipped.
        /// </summary>
        private static void ExportLayout(Database source, string fileName)
        {
            if (source.TileMode) throw new Runtime.Exception("eInvalidInput: EXPORTLAYOUT exports a sheet layout, not Model");

            Layout layout = source.Live<Layout>().First(l => l.LayoutName == source.CurrentLayoutName);
            var target = new Database(false, true);
            target.ReadDwgFile(HostApplicationServices.Current.FindFile("acadiso.dwt", null, FindFileHint.Default), FileShare.Read, true, "");

            List<Entity> sheet = source.Owned(layout.BlockTableRecordId.HandleValue).OfType<Entity>().ToList();
            CopyToModel(target, sheet.Where(e => !(e is Viewport)), Matrix3d.Displacement(new Vector3d(0, 0, 0)));
            ObjectId modelSpace = SymbolUtilityServices.GetBlockModelSpaceId(source);
            foreach (Viewport viewport in sheet.OfType<Viewport>().Skip(1))
            {
                Point3d center = viewport.ViewTarget + new Vector3d(viewport.ViewCenter.X, viewport.ViewCenter.Y, 0);
                double halfHeight = viewport.ViewHeight / 2;
                double halfWidth = halfHeight * viewport.Width / viewport.Height;
                IEnumerable<Entity> shown = source.Owned(modelSpace.HandleValue).OfType<Entity>().Where(e => e.Extents is Extents3d box
                    && box.MaxPoint.X >= center.X - halfWidth && box.MinPoint.X <= center.X + halfWidth
                    && box.MaxPoint.Y >= center.Y - halfHeight && box.MinPoint.Y <= center.Y + halfHeight);
                // p -> the viewport's center + scale * (p - the view's center)
                CopyToModel(target, shown, Matrix3d.Displacement(center.GetVectorTo(viewport.CenterPoint)) * Matrix3d.Scaling(viewport.CustomScale, center));
            }

            target.SaveAs(fileName, false, DwgVersion.Current, null);
        }

        private static void CopyToModel(Database target, IEnumerable<Entity> entities, Matrix3d transform)
        {
            var ids = new ObjectIdCollection(entities.Select(e => e.ObjectId).ToArray());
            var mapping = new IdMapping();
            target.WblockCloneObjects(ids, SymbolUtilityServices.GetBlockModelSpaceId(target), mapping, DuplicateRecordCloning.Replace, false);
            foreach (ObjectId id in ids)
            {
                ((Entity)target.Open(mapping[id].Value, false)).TransformBy(transform);
            }
        }

        /// <summary>
        /// Pastes the clipboard's image as an OLE object whose upper-left corner is the point given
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
