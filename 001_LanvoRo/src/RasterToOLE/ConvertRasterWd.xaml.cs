/*
 * Shows the settings dialog for converting raster images to OLE objects and binds its checkboxes
 * to a RasterToOLE instance whose three flags they edit. On construction the saved flags are read
 * from the JSON file at AcadAppFolder.OleCmd into that instance. OK starts the conversion through
 * BindRaster, then saves the flags and closes the dialog, and closing saves them again.
 */
using LanvoRo.Lib;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;
using LanvoRo.Localization;

namespace LanvoRo.RasterToOLE
{
    public partial class ConvertRasterWd
    {
        private readonly RasterToOLE _ole;
        public ConvertRasterWd(RasterToOLE ole)
        {
            InitializeComponent();
            DataContext = ole;
            Icon = AppConfig.Instance.IconWindow;
            _ole = ole;
            SetupLanguage();
            // Runs after _ole is assigned, because it writes the loaded flags into that instance.
            ReadJson();
        }

        private void SetupLanguage()
        {
            Title = TranslationManager.Translate("Ras_WinTitle", "CONVERT IMAGES TO OLE OBJECTS");
            ConvertLayout.Content = TranslationManager.Translate("Ras_ChkLayout", "Convert images in Layouts (TitleBlocks)");
            chkExplode.Content = TranslationManager.Translate("Ras_ChkExplode", "Force to Explode TitleBlock|Bắt buộc Explode TitleBlock");
            chkModel.Content = TranslationManager.Translate("Ras_ChkModel", "Convert images in Model");
            btnOK.Content = TranslationManager.Translate("Common_BtnOK", "OK");
            btnCancel.Content = TranslationManager.Translate("Common_BtnCancel", "Cancel");
        }
        private void SaveSettingsClick(object sender, RoutedEventArgs e)
        {
            // BindRaster only collects the images and schedules the commands that paste them, so
            // the flags are saved and the dialog closed before any image is converted.
            _ole.BindRaster();
            WriteJSon();
            Close();
        }
        private void ConvertRasterWd_OnClosed(object sender, EventArgs e)
        {
            // Saving on close as well means flags changed before Cancel are still written.
            WriteJSon();
        }
        public void ReadJson()
        {
            try
            {
                // Any failure here, such as a missing file or unreadable JSON, is caught and
                // ignored, so the RasterToOLE defaults stay in place: layouts and model on,
                // explode off.
                var json = File.ReadAllText(AcadAppFolder.OleCmd);
                var data = JsonConvert.DeserializeObject<EvvaliaMayMan>(json);
                _ole.ConvertInLayout = data.ConvertInLayout;
                _ole.ConvertInModel = data.ConvertInModel;
                _ole.Explode = data.Explode;
            }
            catch (Exception)
            {
            }
        }

        public void WriteJSon()
        {
            var set = new EvvaliaMayMan
            {
                ConvertInLayout = _ole.ConvertInLayout,
                ConvertInModel = _ole.ConvertInModel,
                Explode = _ole.Explode
            };
            // Replaces the whole file, and the field names become the keys that ReadJson reads
            // back.
            var json = JsonConvert.SerializeObject(set, Formatting.Indented);
            File.WriteAllText(AcadAppFolder.OleCmd, json);
        }

        private void Cancel_btn(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shape of the saved settings; Json.NET writes and reads its three public fields.
        /// </summary>
        public class EvvaliaMayMan
        {
            public bool ConvertInLayout;
            public bool ConvertInModel;
            public bool Explode;
        }
    }
}
