/*
 * Opens, after an authorization check passes, a small modeless menu that sends the user to one of
 * four separate conversion windows, for layers, dimensions, text or hatches. Each menu button
 * closes the menu first and then shows the chosen window modelessly over the AutoCAD main window.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using LanvoRo.Localization;
using LanvoRo.Support;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.ConvertEntity
{
    public class ConvertFeatureCmd : ICadCommand
    {
        /// <summary>
        /// Registers the AutoCAD command name MsConvertFeature for this handler.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethod("MsConvertFeature")]
        public override void Execute()
        {
            var authResult = new AuthServiceLs().Execute();
            // When AuthServiceLs reports false, the command ends without showing any window.
            if (!authResult) return;


            var wd = new ConvertFeaturesWd();
            // Modeless, so the drawing stays usable while the menu is open.
            Application.ShowModelessWindow(Application.MainWindow.Handle, wd);
        }
    }
    /// <summary>
    /// Interaction logic for ConvertFeaturesWd.xaml
    /// </summary>
    public partial class ConvertFeaturesWd : Window
    {
        public ConvertFeaturesWd()
        {
            InitializeComponent();
            Icon = AppConfig.Instance.IconWindow;
            // Texts are set after InitializeComponent, because the named controls exist only after
            // it runs.
            SetupLanguage();
        }
        private void SetupLanguage()
        {
            MainWarning.Text = TranslationManager.Translate("Cmd_MainWarning", "Please choose one of the following commands:");
            btnLayer.Content = TranslationManager.Translate("Cmd_ConvertLayer", "1. CONVERT LAYERS");
            btnDim.Content = TranslationManager.Translate("Cmd_ConvertDim", "2. CONVERT DIMENSION");
            btnText.Content = TranslationManager.Translate("Cmd_ConvertText", "3. CONVERT TEXT");
            btnHatch.Content = TranslationManager.Translate("Cmd_ConvertHatch", "4. CONVERT HATCH");
            btnCancel.Content = TranslationManager.Translate("Common_BtnCancelAllCap", "5. CANCEL");
        }
        private void btnLayer_Click(object sender, RoutedEventArgs e)
        {
            // The menu closes before the chosen window opens, so only one of the two is shown.
            Close();

            var cLayer = new ConvertLayers();
            Application.ShowModelessWindow(Application.MainWindow.Handle, cLayer);
        }

        private void btnDim_Click(object sender, RoutedEventArgs e)
        {
            Close();

            var cDim = new ConvertDims();
            Application.ShowModelessWindow(Application.MainWindow.Handle, cDim);
        }

        /// <summary>
        /// Cancel just closes the menu without opening any conversion window.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnText_Click(object sender, RoutedEventArgs e)
        {
            Close();

            var cText = new ConvertText();
            Application.ShowModelessWindow(Application.MainWindow.Handle, cText);
        }

        private void btnHatch_Click(object sender, RoutedEventArgs e)
        {
            Close();

            var cHatch = new ConvertHatch();
            Application.ShowModelessWindow(Application.MainWindow.Handle, cHatch);
        }
    }
}
