using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using LanvoRo.LemonSqueezy.PricingTableFolder;
using LanvoRo.Localization;
using LanvoRo.LanvoRoMessageBox;
using Newtonsoft.Json;

namespace LanvoRo.LemonSqueezy
{
    /// <summary>
    /// A window class providing a user interface for managing trial-related options.
    /// </summary>
    public partial class TrialWd
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrialWd"/> class.
        /// </summary>
        public TrialWd()
        {
            InitializeComponent();
            this.Icon = AppConfig.Instance.IconWindow;
            // The connection check runs without being awaited. IsMlabOnline keeps its previous
            // value, true on first use, until the check finishes, so a click within the first few
            // seconds may still pick the primary URL.
            _ = ServerStatusManager.CheckConnectionAsync();
            SetupLanguage();

            // A trial file from an earlier activation disables the quick trial button;
            // FastTrial_Click checks the file again in case it appears while the window is open.
            if (File.Exists(AppConfig.Instance.Paths.LsTrialFilePath))
            {
                btnFastTrial.IsEnabled = false;
            }

        }

        /// <summary>
        /// Configures the language of static text elements within the trial window's user interface.
        /// </summary>
        private void SetupLanguage()
        {
            this.Title = TranslationManager.Translate("Title_StartTrial", "LANVORO - Start Trial");
            MainWarning.Text = TranslationManager.Translate("Msg_StartTrial", "Start Your Trial");
            txtSubWarning.Text = TranslationManager.Translate("Msg_ChoosePlatform", "Choose a platform to activate your trial:");

            gbFastTrial.Header = TranslationManager.Translate("Gb_VeryQuickTrial", "1. Very Quick Trial");
            // The 30-day texts below describe trials granted by the store or Autodesk; only the
            // quick trial's seven days are set by this code.
            txtDescFast.Text = TranslationManager.Translate("Desc_FastTrial", "• Immediately activate a 7-day trial");
            btnFastTrial.Content = TranslationManager.Translate("Btn_ProceedFast", "⏳ Proceed");

            gbLemonSqueezy.Header = TranslationManager.Translate("Gb_LemonSqueezy", "2. Lemon Squeezy");
            txtDescActivation.Text = TranslationManager.Translate("Desc_ActivationCode", "• Activate a 30-day trial using a license key");
            btnActivationCode.Content = TranslationManager.Translate("Btn_ProceedCode", "📄 Proceed");

            gbAutodesk.Header = TranslationManager.Translate("Gb_AutodeskStore", "3. Autodesk Store");
            txtDescAutodesk1.Text = TranslationManager.Translate("Desc_Autodesk", "• Activate a 30-day trial using your Autodesk account");
            btnAutodeskStore.Content = TranslationManager.Translate("Btn_ProceedAutodesk", "👤 Proceed");

            txtNeedHelp.Text = TranslationManager.Translate("Msg_NeedAssistance", "Need assistance with the trial?");
            btnHelp.Content = TranslationManager.Translate("Btn_HelpFaqLogin", "❔ Help");
        }

        /// <summary>
        /// Handles the click event for the Autodesk Store button by closing the current window and launching an external URL defined in <see cref="AppConfig.Instance.AppWeb"/>.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        /// <remarks>
        /// This method is typically used to open a specific web page related to the application's web address, such as a trial or product page.
        /// </remarks>
        private void Autodesk_btn(object sender, RoutedEventArgs e)
        {
            // The window is closed before the browser opens, so the user returns to no licensing
            // window after visiting the store page.
            this.Close();
            var page = AppConfig.Instance.AppWeb;
            var sInfo = new ProcessStartInfo(page) { UseShellExecute = true };
            Process.Start(sInfo);
            e.Handled = true;
        }

        /// <summary>
        /// Closes the current window and opens the trial subscription page to allow the user to obtain a license key.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void GetLicenseKey_btn(object sender, RoutedEventArgs e)
        {
            this.Close();

            // Checks if LANVORO is online using the shared connection check
            string url;
            // The online flag only chooses which address is opened; in both cases the browser
            // handles the purchase.
            if (ServerStatusManager.IsMlabOnline)
            {
                // Primary URL
                url = AppConfig.Instance.LsTrialSub;
            }
            else
            {
                // Fallback URL
                url = "https://store.example/checkout/buy/VARIANT_ID_ONE_USER?desc=0";
            }
            var sInfo = new ProcessStartInfo(url) { UseShellExecute = true };
            Process.Start(sInfo);
            e.Handled = true;
        }

        /// <summary>
        /// Opens the trial help page in the default web browser and handles the event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        /// <remarks>
        /// This method closes the current window, opens the URL specified in <see cref="AppConfig.Instance.LsHelpTrial"/> in the default browser, and marks the event as handled to prevent further processing.
        /// </remarks>
        private void Help_btn(object sender, RoutedEventArgs e)
        {
            // Unlike the help button on the login dialogue, this one closes the window before
            // opening the page.
            this.Close();
            var page = AppConfig.Instance.LsHelpTrial;
            var sInfo = new ProcessStartInfo(page) { UseShellExecute = true };
            Process.Start(sInfo);
            e.Handled = true;
        }

        #region FastTrial
        /// <summary>
        /// Activates a 7-day trial license when the "Fast Trial" button is clicked, ensuring the trial is only activated once per user.
        /// </summary>
        /// <param name="sender">The source of the event, typically the "Fast Trial" button.</param>
        /// <param name="e">The event data associated with the click event.</param>
        private void FastTrial_Click(object sender, RoutedEventArgs e)
        {
            // The presence of this file is the only record that the quick trial was used; its
            // contents are what the license manager reads.
            string trialFilePath = AppConfig.Instance.Paths.LsTrialFilePath;

            // Repeated on click because the constructor check only disables the button once at
            // creation.
            if (File.Exists(trialFilePath))
            {
                MyMsgBox.Show(TranslationManager.Translate("Msg_TrialAlreadyUsed", "You have already used your trial. Please purchase a license to continue."), "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Builds a response shaped like a store activation so the license manager can read the
            // trial file the same way as a real license. The expiry is seven days after now in
            // UTC, e.g. created 1 March 00:00 UTC expires 8 March 00:00 UTC.
            var fakeResponse = new LsActivateResponse
            {
                Activated = true,
                Valid = true,
                Instance = new LsInstance
                {
                    Name = "LANVORO",
                    Id = "TRIAL-INSTANCE"
                },
                LicenseKey = new LsLicenseKey
                {
                    Key = "LANVORO-TRIAL-7-DAY",
                    ActivationLimit = 1,
                    ActivationUsage = 1,
                    CreatedAt = DateTime.UtcNow,
                    ExpiresAt = DateTime.UtcNow.AddDays(7)
                },
                Meta = new LsMeta
                {
                    CustomerName = "LANVORO"
                }
            }; 

            try
            {
                // Closing first means an error in the write is reported after this window is
                // already gone.
                Close();
                // WriteAllText creates or overwrites the file; a missing directory or denied
                // access throws and is shown by the catch below.
                File.WriteAllText(trialFilePath, JsonConvert.SerializeObject(fakeResponse));
                MyMsgBox.Show(TranslationManager.Translate("Msg_TrialActivated7Days", "7-day trial activated successfully."), "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.Information);

                // Show rather than ShowDialog, so this handler returns while the license manager
                // stays open.
                new LicenseManagerLs().Show();
            }
            catch (Exception exception)
            {
                MyMsgBox.Show(exception.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
