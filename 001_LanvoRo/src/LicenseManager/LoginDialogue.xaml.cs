/*
 * Shows the dialog for an unlicensed app. The constructor loads the XAML, fills every caption
 * through the translator with English fallbacks, and sets the window icon and banner from the app
 * configuration. One button opens the store page in the default browser. The other closes this
 * dialog and opens the activation-code window modally.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using LanvoRo.LicenseManager.EntitlementAS;
using LanvoRo.Localization;
using LicenseManagerForRvt.Helpers;
using System.Net.Http;
using System.Windows.Media.Imaging;

namespace LanvoRo.LicenseManager
{
    /// <summary>
    /// Interaction logic for LoginDialogue.xaml
    /// </summary>
    public partial class LoginDialogue : Window
    {
        public LoginDialogue()
        {
            InitializeComponent();
            // The named controls are null until InitializeComponent has run, so this call must
            // come after it.
            SetupLanguage();
            Icon = AppConfig.Instance.IconWindow;
            // The Uri constructor throws on a relative path, so ImageFolder must combine into a
            // rooted path.
            WarningIcon.Source = new BitmapImage(new Uri(Path.Combine(AppConfig.Instance.ImageFolder, "Banner.png")));
        }

        private void SetupLanguage()
        {
            Title = TranslationManager.Translate("Title_LanvoRo", "LANVORO");
            MainWarning.Text = TranslationManager.Translate("Msg_AppNotLicensed", "Your app is not licensed!");
            txtLicenseOptions.Text = TranslationManager.Translate("Msg_LicenseOptions", "Please do one of the following options:");
            btnAutodeskStore.Content = TranslationManager.Translate("Btn_AutodeskStore", "👤Autodesk Store");
            txtDescAutodesk1.Text = TranslationManager.Translate("Desc_AutodeskStore1", "- Buy or 30-day trial on Autodesk App Store");
            txtDescAutodesk2.Text = TranslationManager.Translate("Desc_AutodeskStore2", "- Sign in to your Autodesk account");
            btnActivationCode.Content = TranslationManager.Translate("Btn_ActivationCode", "📄 Activation code");
            txtDescActivation.Text = TranslationManager.Translate("Desc_ActivationCode", "- Buy or 30-day trial using activation code");
            
        }

        private void Autodesk_btn(object sender, RoutedEventArgs e)
        {
            string url = $"https://apps.autodesk.com/RVT/en/Detail/Index?id=849509114565997396";
            // UseShellExecute must be true so the shell opens the URL in the default browser; in
            // .NET it defaults to false, and Process.Start would then try to run the URL as an
            // executable.
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(psi);
            e.Handled = true;
        }

        private void GetLicenseKey_btn(object sender, RoutedEventArgs e)
        {
            // Closing first means the two windows are never shown together; ShowDialog then blocks
            // this click handler until the activation window closes.
            Close();
            var lmWindow = new LicenseManager2();
            lmWindow.ShowDialog();
        }

        
    }
}
