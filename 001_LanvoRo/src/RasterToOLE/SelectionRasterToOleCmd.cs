using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Lib;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Support;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.RasterToOLE
{
    /// <summary>
    /// Converts one picked raster image into an OLE object. State is static so that the separate
    /// resize command can read it.
    /// </summary>
    public class SelectionRasterToOleCmd : ICadCommand
    {
        private RasterImage _rasterImage;

        /// <summary>
        /// Shared with MsResizeLastOle, which runs later as its own command.
        /// </summary>
        private static Point3d _olePosition;
        private static double _oleWidth;
        private static double _oleHeight;

        [CommandMethod("MsSingleBindRaster", CommandFlags.Modal)]
        public override void Execute()
        {
            ConvertImageToBmp();
        }

        private void ConvertImageToBmp()
        {
            var acDoc = Application.DocumentManager.MdiActiveDocument;
            var regInfo = Array.Empty<TypedValue>();
            var filter = new SelectionFilter(regInfo);
            // Only one object can be picked; a non-raster pick fails at the cast below and is
            // shown as an error.
            var opts = new PromptSelectionOptions { MessageForAdding = Localization.TranslationManager.Translate("Common_PickObjects", "Pick objects!"), SingleOnly = true };

            var result = acDoc.Editor.GetSelection(opts, filter);

            if (result.Status != PromptStatus.OK) return;

            // Bắt đầu khóa doc và mở transaction
            using (acDoc.LockDocument())
            using (var tr = acDoc.Database.TransactionManager.StartTransaction())
            {
                try
                {
                    var id = result.Value.GetObjectIds().First();
                    // The image is opened for write so it can be erased once the paste is queued.
                    _rasterImage = id.GetObjectAs<RasterImage>(true, true, true);

                    _oleWidth = _rasterImage.Width;
                    _oleHeight = _rasterImage.Height;

                    // Same origin as the batch converter: the OLE's upper-left corner on the
                    // image's, one height above its insertion point.
                    _olePosition = new Point3d(
                        _rasterImage.Position.X,
                        _rasterImage.Position.Y + _oleHeight, 0);

                    PasteImage(acDoc, _rasterImage);

                    // The erase takes effect in this transaction; the queued paste runs only after
                    // this command ends.
                    _rasterImage.Erase();
                }
                catch (System.Exception ex)
                {
                    MyMsgBox.Show(ex.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                }
                // Committed even after an error, so a failure does not roll back work done before
                // it.
                tr.Commit();
            }
        }

        private void PasteImage(Document acDoc, RasterImage raster)
        {
            using (var img1 = System.Drawing.Image.FromFile(raster.Path))
            {
                // Ghi image RGB full resolution
                using (var bmp = ResizeImage(img1))
                {
                    System.Windows.Forms.Clipboard.SetImage(bmp);
                }
            }

            // Invariant culture keeps the decimal point a period, so the coordinate pair stays
            // parseable by the command line.
            string pasteCoord = string.Format(CultureInfo.InvariantCulture, "{0},{1}", _olePosition.X, _olePosition.Y);

            // Dán ảnh rồi gọi lệnh resize OLE vừa tạo
            acDoc.SendStringToExecute($@"._pasteclip {pasteCoord} ", true, false, false);
            // Queued after the paste, so it runs once the new OLE object exists.
            acDoc.SendStringToExecute($@"._MsResizeLastOle ", true, false, false);
        }

        private static System.Drawing.Bitmap ResizeImage(System.Drawing.Image raster)
        {
            // Keeps the source pixel size and resolution, so the redraw changes neither.
            int width = raster.Width;
            int height = raster.Height;
            float horizontalResolution = raster.HorizontalResolution;
            float verticalResolution = raster.VerticalResolution;

            // Tạo bitmap mới với chế độ màu 32-bit RGBA hỗ trợ trong suốt
            System.Drawing.Bitmap resizedImage = new System.Drawing.Bitmap(width, height);

            // Thiết lập độ phân giải nội tại của bitmap đích
            resizedImage.SetResolution(horizontalResolution, verticalResolution);

            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(resizedImage))
            {
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                // Vẽ ảnh gốc nguyên bản lên mà KHÔNG apply bất kỳ ColorMatrix nào
                graphics.DrawImage(raster, 0, 0, width, height);
            }

            return resizedImage;
        }

        // Phải đưa thao tác Resize vào một Command chạy độc lập thì AutoCAD mới đáp ứng được
        [CommandMethod("MsResizeLastOle")]
        public void SelectLastCreated()
        {
            // A zero or negative stored size means no image has been prepared, so nothing is
            // changed.
            if (_oleWidth <= 0 || _oleHeight <= 0) return;

            var acDoc = Application.DocumentManager.MdiActiveDocument;
            var db = acDoc.Database;

            using (acDoc.LockDocument())
            using (db.TransactionManager.StartTransaction())
            {
                // Lấy ENT-LAST của bản vẽ đang có trực tiếp từ Core
                var lastId = Utils.EntLast();
                if (lastId != ObjectId.Null)
                {
                    var obj = lastId.GetObject(OpenMode.ForWrite);
                    if (obj is Ole2Frame ole)
                    {
                        // Đặt kích thước World theo ảnh gốc
                        ole.WcsWidth = _oleWidth;
                        ole.WcsHeight = _oleHeight;

                        // Di chuyển vị trí chuẩn Origin 
                        var vectorToMove = ole.Location.GetVectorTo(_olePosition);
                        ole.TransformBy(Matrix3d.Displacement(vectorToMove));

                        string message = string.Format(Localization.TranslationManager.Translate("Ras_MsgEmbedCount", "There are {0} images embedded as OLE"), 1);
                        var box = new AutoClosingMessageBox(message, "", 2000);
                    }
                }
                db.TransactionManager.TopTransaction.Commit();
            }
        }
    }
}
