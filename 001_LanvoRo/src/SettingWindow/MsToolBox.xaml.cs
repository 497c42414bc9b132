/*
 * Offers a toolbox of drawing utilities in a window titled with the assembly version. Each button
 * handler either runs a helper directly (viewport locking, entity color change, layer export) and
 * then closes, or closes first and queues a named AutoCAD command on the active document through
 * SendStringToExecute. Button captions are localized and fall back to English text.
 */
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace LanvoRo.SettingWindow
{
    /// <summary>
    /// Interaction logic for MsToolBox.xaml
    /// </summary>
    public partial class MsToolBox
    {
        public MsToolBox(bool auth)
        {
            InitializeComponent();
            // Binds the XAML to the window's own members.
            DataContext = this;
            Icon = new BitmapImage(new Uri(Path.Combine(AppConfig.Instance.ImageFolder, "About.ico")));
            MainWindow.Title = "TOOLBOX - VER: " + AppConfig.AssemVersion;
            SetupLanguage();
        }

        private void SetupLanguage()
        {
            // Cập nhật Content cho các Button đã có sẵn
            btnLockVp.Content = Localization.TranslationManager.Translate("Btn_LockAllVp", "Lock all viewports");
            btnUnlockVp.Content = Localization.TranslationManager.Translate("Btn_UnlockAllVp", "Unlock all viewports");
            btnMoveVp.Content = Localization.TranslationManager.Translate("Btn_MoveVp", "Move viewports");
            btnQuickConvert.Content = Localization.TranslationManager.Translate("Btn_QuickConvert", "Quick Convert Style");
            btnSetPlotArea.Content = Localization.TranslationManager.Translate("Btn_SetPlotArea", "(All layouts) Set Plot Area: Extents");
            btnExportLayer.Content = Localization.TranslationManager.Translate("Btn_ExportLayer", "Export Layer information to a Text file");
        }

        /// <summary>
        /// The trailing space in the command string acts as Enter on the AutoCAD command line, so
        /// MsZoomLayouts starts without further input; the same holds for the other queued
        /// commands.
        /// </summary>
        private void SetLayout_btn(object sender, RoutedEventArgs e)
        {
            Close();
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("MsZoomLayouts ", true, false, false);
        }

        private void ExportLayerInfo_btn(object sender, RoutedEventArgs e)
        {
            var exportLayers = new Support.ExportLayers();
            Close();
        }

        /// <summary>
        /// The color change runs before Close, so the window stays open until it returns.
        /// </summary>
        private void ChangeObjectColor_btn(object sender, RoutedEventArgs e)
        {
            var changeE = new Support.ChangeEntityColor();
            changeE.ChangeEntityColorToLayerColor();
            Close();
        }

        /// <summary>
        /// QuickLockVp.Run takes true to lock and false to unlock, as this handler and the next one
        /// pass.
        /// </summary>
        private void LockVp_btn(object sender, RoutedEventArgs e)
        {
            Support.QuickLockVp.Run(true);
            Close();
        }

        private void UnlockVp_btn(object sender, RoutedEventArgs e)
        {
            Support.QuickLockVp.Run(false);
            Close();
        }

        private void MoveVp_btn(object sender, RoutedEventArgs e)
        {
            Close();
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("MsMoveVp ", true, false, false);
        }

        private void QuickConverStyle_btn(object sender, RoutedEventArgs e)
        {
            Close();
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("MsQuickConvertEntities ", true,
                false, false);
        }
    }
}
