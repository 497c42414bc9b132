// Stand-in for commands of the AutoCAD program itself that the add-in types on its command line or
// in its scripts (system variables, the current layout tab, EXPORTLAYOUT), written for this project's
// runs and tests; it is not Autodesk's code. See stubs/README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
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
    }
}
