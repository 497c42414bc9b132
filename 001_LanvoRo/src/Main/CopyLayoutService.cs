using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LanvoRo.Lib;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Main
{
    /// <summary>
    /// Copies a paper layout of another database into the active drawing as a new layout: its plot
    /// settings and its paper-space entities, with the layers and blocks they use.
    /// </summary>
    public class CopyLayoutService
    {
        /// <summary>
        /// newOffset is the move CopyModelSpaceService gave the same file's model space, so each copied
        /// viewport's view is moved by it and still shows that content. isEmptyModelSpace is that service's
        /// empty-model-space result: nothing was copied or moved, and the views stay as they are.
        /// </summary>
        public void Copy(Layout layout, string sheetName, Vector3d newOffset, bool isEmptyModelSpace)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                var newLayout = LayoutManager.Current.CreateLayout(sheetName).GetObjectAs<Layout>(true);
                newLayout.CopyFrom(layout);

                // The source's own paper-space viewport (the first) stays behind; the new layout has
                // its own.
                var ownViewport = layout.GetViewports().OfType<ObjectId>().FirstOrDefault();
                using var paperSpace = layout.BlockTableRecordId.OpenAs<BlockTableRecord>();
                var ids = paperSpace.OfType<ObjectId>()
                    .Where(id => id.IsFullyValid() && id != ownViewport)
                    .ToArray();

                var idMap = new IdMapping();
                doc.Database.WblockCloneObjects(new ObjectIdCollection(ids), newLayout.BlockTableRecordId, idMap,
                    DuplicateRecordCloning.Replace, false);

                if (!isEmptyModelSpace)
                {
                    foreach (var id in ids)
                    {
                        if (idMap[id].Value.GetObjectAs<Entity>(true) is Viewport viewport)
                        {
                            viewport.ViewTarget += newOffset;
                        }
                    }
                }

                tr.Commit();
            }
        }
    }
}
