/*
 * The licence manager's "Manage" window: withdraws the key's activation on another machine through
 * the licence server, so the key can be activated on this PC. IsReactivated tells the licence
 * window that the server freed the key.
 */
using System.Windows;
using System.Windows.Media;
using LanvoRo.Localization;
using LicenseManagerForRvt.Helpers;

namespace LanvoRo.LicenseManager
{
    public partial class ValidationWd : Window
    {
        private readonly LicenseApiService _apiService = new LicenseApiService();

        public ValidationWd()
        {
            InitializeComponent();
            Icon = AppConfig.Instance.IconWindow;
            Title = TranslationManager.Translate("Title_ManageLicense", "Manage License");
            txtDesc.Text = TranslationManager.Translate("Txt_DeactivateOtherDesc", "Deactivate this license on another machine so it can be activated on this PC.");
            btnDeactivate.Content = TranslationManager.Translate("Btn_Deactivate", "Deactivate");
        }

        /// <summary>
        /// Stays false unless the server confirms a deactivation; closing the window any other way
        /// leaves it false.
        /// </summary>
        public bool IsReactivated { get; private set; }

        private async void BtnDeactivate_Click(object sender, RoutedEventArgs e)
        {
            // Spaces around a pasted key are dropped, so a key of only spaces counts as empty.
            string key = txtLicenseKey.Text.Trim();
            if (string.IsNullOrEmpty(key))
            {
                txtStatus.Text = TranslationManager.Translate("Err_EnterLicenseKey", "⚠️ Please enter a license key.");
                return;
            }

            // The controls stay disabled while the request runs, so a second click cannot send a
            // second deactivation.
            ControlPanel.IsEnabled = false;
            // Black resets the red left by an earlier failed attempt.
            txtStatus.Foreground = new SolidColorBrush(Colors.Black);
            txtStatus.Text = TranslationManager.Translate("Msg_Connecting", "Connecting...");
            try
            {
                // A licence comes back only when the server reports success; a refusal gives null
                // and a lost connection throws.
                var (license, _) = await _apiService.DeactivateLicenseAsync(key);
                if (license != null)
                {
                    IsReactivated = true;
                    Close();
                    return;
                }

                txtStatus.Text = TranslationManager.Translate("Err_DeactivationFailed", "❌ Deactivation failed.");
            }
            catch (System.Exception ex)
            {
                // A lost connection shows the exception's own text, untranslated.
                txtStatus.Text = "⚠️ Error: " + ex.Message;
            }

            // Both failure paths end here in red, with the controls enabled again for another try;
            // a success has already returned.
            txtStatus.Foreground = new SolidColorBrush(Colors.Red);
            ControlPanel.IsEnabled = true;
        }
    }
}
