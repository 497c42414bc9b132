using Autodesk.AutoCAD.ApplicationServices.Core;
using LanvoRo.Support;
using System.Windows;
using Autodesk.AutoCAD.Runtime;
using LanvoRo.Lib;
using LanvoRo.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.RasterToOLE
{
    /// <summary>
    /// Shows a loading window while the settings dialog is built; the conversion itself starts from
    /// the dialog's OK button.
    /// </summary>
    public class RasterToOleCmd : ICadCommand
    {
        [CommandMethod("MsBindRaster")]
        public override void Execute()
        {
            // Khởi tạo cửa sổ no modal
            var loading = new LoadingWpf();
            loading.GuideText.Text = "Convert raster images to OLE";
            Application.ShowModelessWindow(Application.MainWindow.Handle, loading);

            var box = new ConvertRasterWd(new RasterToOLE());

            // Đóng cửa sổ Load sau khi Form thiết lập được tạo
            loading.Close();

            // Modal, so the queued conversion commands run only after the dialog closes.
            box.ShowDialog();
        }
    }
}
