/*
 * Copies the entities listed by importDb.Ms() into the current drawing's model space and shifts
 * the copies so each imported drawing sits to the right of the previous one. A caller threads maxP
 * through successive calls: each call places its drawing's lower-left extents corner at maxP and
 * then moves maxP further right. Cloning drops the active file of raster image definitions, so the
 * paths are gathered before cloning and put back on the clones. Proxy entities are copied but not
 * moved.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Diagnostics;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Lib;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.Services
{
    public class CopyModelSpaceService
    {
        /// <summary>
        /// maxP is read as the placement point and changed only when something is copied; move is
        /// zero and isEmptyModelSpace true when there is nothing to copy.
        /// </summary>
        public void Copy(Database importDb, ref Point2d maxP, out Vector3d move, out bool isEmptyModelSpace)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var currentDb = doc.Database;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                using (var ms = importDb.Ms())
                {
                    var idsImport = ms
                        .OfType<ObjectId>()
                        .Where(id => id.IsFullyValid())
                        .ToArray();
                    
                    // The transaction is committed before returning early so it ends cleanly, and
                    // maxP is left unchanged.
                    if (idsImport.Length == 0)
                    {
                        move = default(Vector3d);
                        isEmptyModelSpace = true;
                        tr.Commit();
                        return; // Model Space rỗng thì không copy gì
                    }
                    
                    isEmptyModelSpace = false;


                    // ============================================================
                    // THU THẬP ĐƯỜNG DẪN ẢNH (SourcePath -> ActivePath)
                    // ============================================================
                    Dictionary<string, string> imagePathMap = CollectImagePaths(idsImport);


                    // ============================================================
                    // CLONE QUA WBLOCKCLONEOBJECTS VÀ DÙNG IDMAPPING
                    // ============================================================
                    var idCollection = new ObjectIdCollection(idsImport);
                    // Filled by the clone with a pair for each source id, which is how each clone
                    // is found below.
                    var idMap = new IdMapping();

                    // Thực hiện Clone 
                    currentDb.WblockCloneObjects(
                        idCollection,
                        currentDb.MsId(), // Paste vào Model Space
                        idMap,
                        DuplicateRecordCloning.Replace,
                        false);

                    // Computed from the source database's extents, and it advances maxP for the
                    // next import.
                    move = CalculateMove(importDb, ref maxP);
                    Matrix3d transformMatrix = Matrix3d.Displacement(move);

                    // Biến đổi dựa trên bản ánh xạ của Clone
                    foreach (ObjectId idOriginal in idsImport)
                    {
                        // Ids that were not cloned, or whose clone is invalid or erased, are
                        // skipped without moving anything.
                        if (!idMap.Contains(idOriginal)) continue;
                        
                        IdPair idPair = idMap[idOriginal];
                        if (!idPair.IsCloned) continue;

                        ObjectId idClone = idPair.Value;
                        if (!idClone.IsValid || idClone.IsErased) continue;

                        try
                        {
                            Entity cloned = idClone.GetObjectAs<Entity>(false, false, true);

                            // ProxyEntity không được move
                            if (cloned is ProxyEntity)
                            {
                                continue;
                            }

                            RXClass cls = cloned.ObjectId.ObjectClass;
                            // Both the type check and the class-name check leave proxies where the
                            // clone put them, so they are not shifted with the rest.
                            if (cls.IsDerivedFrom(RXObject.GetClass(typeof(ProxyEntity))) || cls.Name.Contains("Proxy"))
                            {
                                continue;
                            }

                            // The clone is opened for reading, so it is upgraded before its
                            // definition is edited and it is transformed.
                            cloned.UpgradeOpen();

                            // ============================================================
                            // [KHÔI PHỤC] KHÔI PHỤC ĐƯỜNG DẪN RASTER BỊ MẤT SAU CLONE
                            // ============================================================
                            if (cloned is RasterImage rasterClone)
                            {
                                // Truy xuất thẳng vào định nghĩa ảnh mới sau khi clone.
                                if (rasterClone.ImageDefId.IsValid)
                                {
                                    // The definition found here belongs to the current drawing
                                    // after cloning.
                                    var def = rasterClone.ImageDefId.GetObjectAs<RasterImageDef>(true, false, true);
                                    
                                    // Áp dụng "Map SourcePath -> ActivePath" để khôi phục đúng file đang hiển thị
                                    if (string.IsNullOrEmpty(def.ActiveFileName) && imagePathMap.TryGetValue(def.SourceFileName, out string realPath))
                                    {
                                        // The path is set only when the clone has none and the
                                        // same source name was recorded, so a definition that
                                        // already points to a file keeps its path.
                                        def.ActiveFileName = realPath;
                                    }
                                }
                            }

                            // Chuyển đổi xong mới thực hiện TransformBy
                            cloned.TransformBy(transformMatrix);
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception ex)
                        {
                            // A failure on one entity is logged to the debug output and the loop
                            // carries on with the next.
                            System.Diagnostics.Debug.WriteLine($"Failed to modify Cloned Entity {idClone.ObjectClass.Name}: {ex.Message}");
                        }
                    }

                    tr.Commit();
                }
            }
        }

        // Thu thập đường dẫn ảnh của các RasterImage (SourceFileName -> ActiveFileName)
        private Dictionary<string, string> CollectImagePaths(ObjectId[] ids)
        {
            // Keyed by source file name; when several images share one, only the first active name
            // is kept, because later ones are skipped by ContainsKey.
            var map = new Dictionary<string, string>();
            foreach (var id in ids)
            {
                using (var ent = id.TryOpenAs<RasterImage>())
                {
                    // Ids that are not raster images yield null and are skipped.
                    if (ent == null) continue;
                    using var def = ent.ImageDefId.TryOpenAs<RasterImageDef>();
                    if (def != null && !map.ContainsKey(def.SourceFileName))
                    {
                        map[def.SourceFileName] = def.ActiveFileName;
                    }
                }
            }
            return map;
        }

        // Tính vector dịch chuyển và cập nhật điểm đặt tiếp theo
        private Vector3d CalculateMove(Database importDb, ref Point2d maxP)
        {
            // TileMode is switched on in the imported database before its extents are read.
            if (!importDb.TileMode) { importDb.TileMode = true; }
            // For example, with maxP (100, 0) and extents from (10, 5) to (50, 30), the move is
            // (90, -5, 0), so the drawing's lower-left corner lands on (100, 0).
            var move = new Vector3d(maxP.X - importDb.Extmin.X, maxP.Y - importDb.Extmin.Y, 0);
            var distance = importDb.Extmax.X - importDb.Extmin.X;
            // The next point is one width plus a gap of 1.3 widths further right: with width 40
            // the new X is 100 + 52 + 40 = 192, so this drawing spans 100 to 140 and the next one
            // starts 52 units later. Y does not change.
            maxP = new Point2d(maxP.X + distance * 1.3 + distance, maxP.Y);
            return move;
        }
    }
}
