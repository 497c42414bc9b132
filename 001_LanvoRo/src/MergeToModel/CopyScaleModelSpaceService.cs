using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LanvoRo.Lib;
using System.Collections.Generic;
using System.Linq;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Exception = System.Exception;
using RasterImage = Autodesk.AutoCAD.DatabaseServices.RasterImage;
using RXClass = Autodesk.AutoCAD.Runtime.RXClass;
using RXObject = Autodesk.AutoCAD.Runtime.RXObject;

namespace LanvoRo.MergeToModel
{
    public class CopyScaleModelSpaceService
    {
        /// <summary>
        /// Copies the model space of importDb into the active drawing, scaled by 1/scaleFactor
        /// around the source extents' minimum point. The copy is moved so that minimum lands on
        /// maxP, and maxP is then advanced for the next copy. A scaleFactor of zero or less means
        /// no scaling.
        /// </summary>
        public void Copy(Database importDb, double scaleFactor,ref Point2d maxP)
        {

            var doc = Application.DocumentManager.MdiActiveDocument;
            var destDb = doc.Database;

            // For example, a scaleFactor of 100 gives invScale = 0.01.
            double invScale = (scaleFactor > 0) ? (1.0 / scaleFactor) : 1.0;
            // When no scaling is needed, dimensions are cloned straight into model space like any
            // other entity.
            bool doScaling = System.Math.Abs(invScale - 1.0) > 1e-6;

            using (var tr = doc.TransactionManager.StartTransaction())
            using (var ms = importDb.Ms(false))
            {
              

                var ids = ms.OfType<ObjectId>()
                            .Where(id => id.IsFullyValid())
                            .ToArray();

                // With no valid entities there is nothing to clone, and maxP is left unchanged.
                if (ids.Length == 0)
                {
                    tr.Commit();
                    return;
                }

                // ---------------------------------------------------------
                // RASTER: Remap ActiveFileName
                // ---------------------------------------------------------
                var map = CollectImagePaths(ids);

                var toScale = new ObjectIdCollection();
                var toWblock = new ObjectIdCollection();

                RXClass dimClass = RXObject.GetClass(typeof(Dimension));

                foreach (ObjectId id in ids)
                {
                    // Dimensions are collected separately so they can be grouped into one block
                    // reference and transformed as a unit.
                    if (doScaling && id.ObjectClass.IsDerivedFrom(dimClass))
                        toScale.Add(id);
                    else
                        toWblock.Add(id);
                }

                var cloneds = new List<Entity>();

                if (toWblock.Count > 0)
                {
                    var idMap = new IdMapping();
                    destDb.WblockCloneObjects(toWblock, destDb.MsId(),
                        idMap,
                        DuplicateRecordCloning.Replace,
                        false);

                    foreach (ObjectId id in toWblock)
                    {
                        if (!idMap.Contains(id)) continue;
                        ObjectId newId = idMap[id].Value;

                        var NewEnt = newId.GetObjectAs<Entity>(true, false, true);
                        cloneds.Add(NewEnt);

                        try
                        {
                            if (NewEnt is RasterImage ri)
                            {
                                var rid = ri.ImageDefId
                                          .GetObjectAs<RasterImageDef>(true,false, true);

                                // The active path is filled in only when the clone lost it. The
                                // path comes from the source drawing and is keyed by the image
                                // definition's source file name.
                                if (string.IsNullOrEmpty(rid.ActiveFileName)
                                    && map.TryGetValue(rid.SourceFileName, out var newPath))
                                {
                                    rid.ActiveFileName = newPath;
                                }    
                                    
                            }


                                
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex);
                        }
                    }
                }

                // ========== DIMENSION NHÓM THÀNH BLOCK ==========
                if (toScale.Count > 0)
                {
                    // 1. Khởi tạo bản ghi block tạm
                    BlockTable bt = destDb.BlockTableId.GetObjectAs<BlockTable>(true, false, true);

                    BlockTableRecord btrTemp = new BlockTableRecord();
                    // Naming the block "*U" makes AutoCAD give it a unique anonymous name, so
                    // repeated calls do not collide.
                    btrTemp.Name = "*U"; // Sử dụng tiền tố *U để tạo Anonymous Block
                    ObjectId btrId = bt.Add(btrTemp);
                    tr.AddNewlyCreatedDBObject(btrTemp, true);

                    // 2. Clone các Dimension vào block này THEO NHÓM
                    IdMapping idMap = new IdMapping();
                    destDb.WblockCloneObjects(toScale, btrId, idMap,
                        DuplicateRecordCloning.Replace, false);

                    // 3. Tạo một BlockReference duy nhất tại gốc tọa độ
                    BlockReference br = new BlockReference(Point3d.Origin, btrId);
                    BlockTableRecord destMs = destDb.MsId().GetObjectAs<BlockTableRecord>(true, false, true);
                    destMs.AppendEntity(br);
                    tr.AddNewlyCreatedDBObject(br, true);

                    // 4. Thêm nhóm block vào danh sách xử lý scale
                    cloneds.Add(br);
                }

               

                // The extents are read from the source drawing, not from the clones, so the anchor
                // and width are in the source coordinates that the clones keep before the
                // transform.
                var srcExtents = GetActualModelSpaceExtents(importDb);
                // CalculateMove receives invScale, so the advance to the next position uses the
                // scaled width.
                Vector3d move = CalculateMove(srcExtents, invScale, ref maxP);

                // 4. Tạo ma trận biến đổi: Scale quanh điểm MinPoint, sau đó Move đến vị trí cuối cùng
                Point3d anchor = srcExtents.MinPoint;

                Matrix3d scaleMatrix = Matrix3d.Scaling(invScale, anchor);
                Matrix3d moveMatrix = Matrix3d.Displacement(move);

                // Thứ tự nhân: Move phải đặt sau Scaling để tính toán đúng vị trí cuối cùng
                Matrix3d finalMatrix = moveMatrix * scaleMatrix;


                // 5. Áp dụng biến đổi cho tất cả các entity đã copy
                foreach (var e in cloneds)
                {
                    e.TransformBy(finalMatrix);
                }

                tr.Commit();

            }
        }

        /// <summary>
        /// Maps each image's source file name to its active path in the source drawing. The first
        /// occurrence wins when the same source file appears more than once.
        /// </summary>
        private Dictionary<string, string> CollectImagePaths(ObjectId[] ids)
        {
            var map = new Dictionary<string, string>();

            foreach (ObjectId id in ids)
            {
                using (var ri = id.TryOpenAs<RasterImage>(false, true))
                {
                    if (ri == null) continue;

                    using var rid = ri.ImageDefId.TryOpenAs<RasterImageDef>(false, true);
                    if (rid != null)
                    {
                        // mapping src → active path
                        if (!map.ContainsKey(rid.SourceFileName))
                            map[rid.SourceFileName] = rid.ActiveFileName;
                    }
                }
            }

            return map;
        }  
        
        /// <summary>
        /// Returns the union of the geometric extents of model-space entities, skipping any that
        /// throw. An empty model space yields a zero box at the origin.
        /// </summary>
        private Extents3d GetActualModelSpaceExtents(Database db)
        {
            Extents3d combined = new Extents3d();
            bool isFirst = true;

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);

                foreach (ObjectId id in ms)
                {
                    // Kiểm tra nếu là Entity thì lấy Extents thực tế
                    var ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (ent != null)
                    {
                        try
                        {
                            var ext = ent.GeometricExtents;
                            if (isFirst)
                            {
                                combined = ext;
                                isFirst = false;
                            }
                            else
                            {
                                combined.AddExtents(ext);
                            }
                        }
                        catch { /* Một số entity không có Extents */ }
                    }
                }
                tr.Commit();
            }

            if (isFirst) return new Extents3d(Point3d.Origin, Point3d.Origin);
            return combined;
        }  
        /// <summary>
        /// For example, with extents X from 10 to 110, maxP (0,0) and scaleFactor 0.5, the move is
        /// (-10, -Y min). The scaled width is 50, so maxP becomes (65,0), which leaves a gap of 15,
        /// or 30% of the scaled width. The Y coordinate of maxP never changes.
        /// </summary>
        private Vector3d CalculateMove(Extents3d extents, double scaleFactor, ref Point2d maxP)
        {
            // 2. Tính toán vector dịch chuyển
            // Vector từ điểm bắt đầu thực tế của bản vẽ đến điểm bắt đầu mục tiêu
            var move = new Vector3d(
                            maxP.X - extents.MinPoint.X,
                            maxP.Y - extents.MinPoint.Y,
                            0.0);

            // 3. Cập nhật điểm bắt đầu cho lần chèn tiếp theo
            
            // Bề rộng thực tế của bản vẽ vừa chèn
            double originalWidth = extents.MaxPoint.X - extents.MinPoint.X;

            // Bề rộng khi đã scale
            double scaledWidth = originalWidth * scaleFactor;

            // Cách biên phải cũ: 30% bề rộng bản vẽ vừa chèn
            double spacing = scaledWidth * 1.3;

            // Di chuyển điểm bắt đầu cho lần sau
            maxP = new Point2d(
                        maxP.X + spacing,
                        maxP.Y);

            return move;
        }
    }


}
