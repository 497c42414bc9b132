/*
 * Turns raster images in the active drawing into embedded OLE objects by pasting each image's file
 * from the clipboard and fitting the pasted frame over it. BindRaster walks the selected model and
 * layout spaces, optionally exploding title blocks that hold images, and queues one record per
 * image. It then starts a chain of commands sent with SendStringToExecute: _ProcessNextRaster
 * pastes the next image, _MsResizeBulkOle sizes and places the new frame, and the chain repeats
 * until the queue is empty, when _CleanupRasters erases the converted images and reports the
 * count. These separately run commands share their progress through static fields, which
 * BindRaster resets at the start of each run.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Lib;
using LanvoRo.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = Autodesk.AutoCAD.Runtime.Exception;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Localization;

namespace LanvoRo.RasterToOLE
{
    public class RasterToOLE
    {
        /// <summary>
        /// Snapshot of one raster taken inside BindRaster's transaction, so later commands can work
        /// without reopening the image: its id for erasing, its file path, its insertion point and
        /// size, and the layout to switch to.
        /// </summary>
        private class ImageData
        {
            public ObjectId ImageId { get; set; }
            public ObjectId DefId { get; set; }
            public string Path { get; set; }
            public Point3d Position { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public string LayoutName { get; set; }
        }
        /// <summary>
        /// Defaults used when no saved settings are found; the dialog overwrites them from its JSON
        /// file.
        /// </summary>
        public bool ConvertInLayout { get; set; } = true;
        public bool ConvertInModel { get; set; } = true;
        public bool Explode { get; set; } = false;

        // Biến Static lưu trữ trạng thái qua các lần gọi Command lặp lại
        private static Queue<ImageData> _pendingImages = new Queue<ImageData>();
        /// <summary>
        /// The source rasters erased in the final cleanup: only those whose OLE frame was found, so
        /// an image whose paste failed stays.
        /// </summary>
        private static List<ObjectId> _imagesToDelete = new List<ObjectId>();
        /// <summary>
        /// The image whose paste is in progress; _MsResizeBulkOle reads it to know the target size
        /// and position.
        /// </summary>
        private static ImageData _currentImage = null;
        /// <summary>
        /// Number of frames actually resized, shown in the closing message.
        /// </summary>
        private static int _successCount = 0;


        public void BindRaster()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;

            // Clearing here keeps images and counts from a previous run out of this one.
            _pendingImages.Clear();
            _imagesToDelete.Clear();
            _successCount = 0;

            try
            {
                using (doc.LockDocument())
                {
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        // Each layout, the model layout included, is visited once, and its flags
                        // decide whether its space is scanned.
                        var layoutDictionary = trans.GetObject(db.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;
                        foreach (DBDictionaryEntry entry in layoutDictionary)
                        {
                            var layout = trans.GetObject(entry.Value, OpenMode.ForRead) as Layout;
                            if (layout.ModelType && !ConvertInModel) continue;
                            if (!layout.ModelType && !ConvertInLayout) continue;
                            var btr = trans.GetObject(layout.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;

                            // With Explode, each block reference on a sheet (its title block) that
                            // holds an image is exploded first, so that the image lies on the sheet.
                            if (Explode && !layout.ModelType)
                            {
                                // The ids are copied to a list first, because exploding adds new
                                // entities to the same block table record while it is being
                                // walked.
                                foreach (ObjectId objId in btr.Cast<ObjectId>().ToList())
                                {
                                    if (objId.ObjectClass.Name != "AcDbBlockReference") continue;
                                    var br = (BlockReference)trans.GetObject(objId, OpenMode.ForRead);
                                    var def = (BlockTableRecord)trans.GetObject(br.BlockTableRecord, OpenMode.ForRead);
                                    // Only a block whose definition directly holds a raster is
                                    // exploded; other block references on the sheet stay intact.
                                    if (!def.Cast<ObjectId>().Any(id => id.ObjectClass.Name == "AcDbRasterImage")) continue;
                                    br.UpgradeOpen();
                                    // The exploded parts, the image among them, are added to the
                                    // sheet and the reference is erased, so the scan below finds
                                    // the image.
                                    br.ExplodeToOwnerSpace();
                                    br.Erase();
                                }
                            }

                            // Runs after the explode step, so images released from title blocks
                            // are queued along with those already on the sheet.
                            foreach (ObjectId objId in btr)
                            {
                                if (objId.ObjectClass.Name == "AcDbRasterImage")
                                {
                                    var raster = trans.GetObject(objId, OpenMode.ForRead) as RasterImage;
                                    if (raster != null)
                                    {
                                        _pendingImages.Enqueue(new ImageData
                                        {
                                            ImageId = raster.Id,
                                            DefId = raster.ImageDefId,
                                            Path = raster.Path,
                                            Position = raster.Position,
                                            Width = raster.Width,
                                            Height = raster.Height,
                                            LayoutName = layout.LayoutName
                                        });
                                    }
                                }
                            }
                        }
                        trans.Commit();
                    }
                }

                // With no images nothing is scheduled, and no cleanup runs or count is shown.
                if (_pendingImages.Count > 0)
                {
                    // Yêu cầu xử lý ảnh đầu tiên
                    doc.SendStringToExecute("._ProcessNextRaster ", true, false, false);
                }
            }
            catch (System.Exception ex)
            {
                MyMsgBox.Show(ex.ToString(), "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
            }
        }

        [CommandMethod("_ProcessNextRaster")]
        public void ProcessNextRaster()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;

            // Every call handles at most one image and then requeues itself, so the images are
            // pasted one by one in queue order.
            if (_pendingImages.Count > 0)
            {
                // Lấy ảnh ra khỏi hàng đợi
                _currentImage = _pendingImages.Dequeue();

                // Chuyển sang Layout chứa ảnh đó
                var lm = LayoutManager.Current;
                // _pasteclip pastes into the current space, so the image's own layout is made
                // current first.
                if (lm.CurrentLayout != _currentImage.LayoutName)
                {
                    lm.CurrentLayout = _currentImage.LayoutName;
                }

                try
                {
                    // Load file ảnh vào Clipboard dưới dạng Bitmap
                    using (var tempImg = System.Drawing.Image.FromFile(_currentImage.Path))
                    {
                        using (var bmp = new System.Drawing.Bitmap(tempImg))
                        {
                            System.Windows.Forms.Clipboard.SetImage(bmp);
                        }
                    }

                    // Tính toán tọa độ gốc dán: the OLE's upper-left corner goes on the image's
                    // upper-left corner, the image's position being its lower-left one.
                    Point3d pasteOrigin = new Point3d(
                        _currentImage.Position.X,
                        _currentImage.Position.Y + _currentImage.Height,
                        0);

                    // Invariant culture keeps the decimal point a dot; under a culture with a
                    // decimal comma, 10.5 would print as 10,5 and break the X,Y pair. For an image
                    // at (10, 20) with height 5 the text is "10,25".
                    string pasteCoord = string.Format(CultureInfo.InvariantCulture, "{0},{1}", pasteOrigin.X, pasteOrigin.Y);

                    // ---------------------------------------------------------
                    // Dùng SendString nối chuỗi lệnh: Dán rồi Resize luôn.
                    // ---------------------------------------------------------
                    string pasteCmd = $@"._pasteclip {pasteCoord} ";

                    // The three strings run in the order they are sent: paste, resize the frame
                    // just created, then move on to the next image.
                    doc.SendStringToExecute(pasteCmd, true, false, false);

                    // Gọi lệnh resize kích thước OLE theo chuẩn WCS mong muốn
                    doc.SendStringToExecute("._MsResizeBulkOle ", true, false, false);

                    // Tiếp tục xử lý ảnh tiếp theo trong hàng đợi
                    doc.SendStringToExecute("._ProcessNextRaster ", true, false, false);
                }
                catch (System.Exception ex)
                {
                    // A file that cannot be loaded is reported and skipped; its image is never
                    // added to the delete list, so it stays in the drawing.
                    doc.Editor.WriteMessage($"\nLỗi đẩy ảnh {_currentImage.Path} vào Clipboard: {ex.Message}");
                    doc.SendStringToExecute("._ProcessNextRaster ", true, false, false);
                }
            }
            else
            {
                // Hàng đợi rỗng -> Đã chạy xong -> Trigger lệnh dọn dẹp
                doc.SendStringToExecute("._CleanupRasters ", true, false, false);
            }
        }

        [CommandMethod("_MsResizeBulkOle")]
        public void ResizeBulkOle()
        {
            // Returns when no paste is in progress, for example when this command is run by hand
            // before any conversion.
            if (_currentImage == null) return;

            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;

            using (doc.LockDocument())
            using (db.TransactionManager.StartTransaction())
            {
                // Lấy doi tuong vua dan cuoi cung
                ObjectId lastId = Autodesk.AutoCAD.Internal.Utils.EntLast();
                if (lastId != ObjectId.Null)
                {
                    DBObject obj = lastId.GetObject(OpenMode.ForWrite);

                    // Only an OLE frame is resized and counted, and only then is its raster put on
                    // the delete list; if the paste produced anything else, neither happens.
                    if (obj is Ole2Frame ole)
                    {
                        // The frame's Location is matched to the image's upper-left corner, the
                        // same point the paste used, because the image's Position is its
                        // lower-left corner.
                        Point3d targetPos = new Point3d(
                            _currentImage.Position.X,
                            _currentImage.Position.Y + _currentImage.Height,
                            0);

                        // ============================================================
                        // Ép cứng Kích thước WCS
                        // ============================================================
                        ole.WcsWidth = _currentImage.Width;
                        ole.WcsHeight = _currentImage.Height;

                        // Di chuyển về điểm gốc bằng Matrix3d.Displacement (TransformBy)
                        var vectorToMove = ole.Location.GetVectorTo(targetPos);
                        // Moves the frame by the gap between its current Location and the target,
                        // so its corner lands exactly on the image's corner.
                        ole.TransformBy(Matrix3d.Displacement(vectorToMove));

                        _successCount++;
                        _imagesToDelete.Add(_currentImage.ImageId);
                    }
                }
                // The transaction is not named in the using statement, so it is committed through
                // TopTransaction.
                db.TransactionManager.TopTransaction.Commit();
            }
        }

        [CommandMethod("_CleanupRasters")]
        public void CleanupRasters()
        {
            // Runs once, after the last queued image has been processed.
            var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;

            using (doc.LockDocument())
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in _imagesToDelete)
                    {
                        try
                        {
                            // Opened even if already erased, and each erase sits in its own try,
                            // so one bad id does not stop the rest.
                            var dbobj = trans.GetObject(id, OpenMode.ForWrite, false, true);
                            if (dbobj != null && !dbobj.IsErased)
                            {
                                dbobj.Erase();
                            }
                        }
                        catch { }
                    }
                    trans.Commit();
                }
            }

            // Reports only the frames that were resized; images that failed to paste or did not
            // yield an OLE frame are not counted.
            string message = string.Format(
                TranslationManager.Translate("Ras_MsgEmbedCount", "There are {0} images embedded as OLE"),
                _successCount);
            var mes = new AutoClosingMessageBox(message, "", 2000);
        }
    }
}
