using LanvoRo.Localization;
using System.Diagnostics;
using System.Windows;
using LanvoRo.LemonSqueezy.PricingTableFolder;

namespace LanvoRo.LemonSqueezy
{
    /// <summary>
    /// This form displays a login screen for users to authenticate with Autodesk Account, activate a Lemon Squeezy license, or start a trial period.
    /// </summary>
    public partial class LoginDialogueLs
    {
        /// <summary>
        /// Initializes the login dialogue and configures the main window.
        /// </summary>
        public LoginDialogueLs()
        {
            // Named elements from the XAML exist only after InitializeComponent, so it must run
            // before SetupLanguage assigns their text.
            InitializeComponent();
            SetupLanguage();
            this.Icon = AppConfig.Instance.IconWindow;
        }

        /// <summary>
        /// Configures the language of static text elements within the login dialogue's user interface.
        /// </summary>
        private void SetupLanguage()
        {
            // Each Translate call passes a key and the English text shown when no translation for
            // that key is available.
            this.Title = TranslationManager.Translate("Title_LicenseAuth", "LANVORO - License Authorization");
            MainWarning.Text = TranslationManager.Translate("Msg_AppNotLicensed", "Your app is not licensed!");
            txtLicenseOptions.Text = TranslationManager.Translate("Msg_SelectActivation", "Please select an activation method below:");

            gbLemonSqueezy.Header = TranslationManager.Translate("Gb_LemonSqueezyLicense", "1. Lemon Squeezy License");
            txtDescActivation.Text = TranslationManager.Translate("Desc_LsPersonalBusiness", "• For personal and business use");
            txtDescActivation2.Text = TranslationManager.Translate("Desc_LsManageEasy", "• Easy to manage your license and payment");
            btnActivationCode.Content = TranslationManager.Translate("Btn_Activate", "📄 Activate");

            gbAutodesk.Header = TranslationManager.Translate("Gb_AutodeskStoreLicense", "2. Autodesk Store");
            txtDescAutodesk1.Text = TranslationManager.Translate("Desc_AdskSubscription", "• Subscription using Autodesk account");
            btnAutodeskStore.Content = TranslationManager.Translate("Btn_StoreLogin", "👤 Store Login");

            txtWantTest.Text = TranslationManager.Translate("Msg_TestAppFirst", "Want to test the app first?");
            btnStartTrial.Content = TranslationManager.Translate("Pricing_StartTrial", "⏳ Start Your Trial");
            btnHelp.Content = TranslationManager.Translate("Btn_HelpFaqLogin", "❔ Help & FAQ");
        }

        /// <summary>
        /// Handles the click event for the Autodesk Store button by launching a web page located at the URL stored in <see cref="AppConfig.Instance"/>.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void Autodesk_btn(object sender, RoutedEventArgs e)
        {
            // UseShellExecute is required on .NET 8 to open a URL in the default browser; without
            // it Process.Start tries to run the URL as an executable and throws.
            var page = AppConfig.Instance.AppWeb;
            var sInfo = new ProcessStartInfo(page) { UseShellExecute = true };
            Process.Start(sInfo);
            // Marking the event handled stops the routed Click from bubbling further up the
            // element tree.
            e.Handled = true;
        }
        /// <summary>
        /// Handles the click event for the Get License Key button by closing the current window and opening the <see cref="PricingTableLs"/> window to allow the user to purchase a license.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void GetLicenseKey_btn(object sender, RoutedEventArgs e)
        {
            // This window is closed before the pricing table is shown modally, so only one
            // licensing window is on screen at a time.
            this.Close();
            var pricingTableLs = new PricingTableLs();
            pricingTableLs.ShowDialog();
        }
        /// <summary>
        /// Event handler for the "Trial" button click event. Closes the current window and opens the <see cref="TrialWd"/> window as a modal dialog.
        /// </summary>
        /// <param name="sender">The source of the event, typically the "Trial" button.</param>
        /// <param name="e">The event data associated with the click event.</param>
        private void Trial_btn(object sender, RoutedEventArgs e)
        {
            // Same close-then-open order as the license button: the trial window replaces this
            // dialogue rather than stacking above it.
            this.Close();
            var trial = new TrialWd();
            trial.ShowDialog();
        }

        /// <summary>
        /// Opens the LANVORO Help &amp; FAQ page in the default web browser.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help address from AppConfig in the default browser and leaves this
            // dialogue open.
            Process.Start(new ProcessStartInfo(AppConfig.Instance.LsHelp) { UseShellExecute = true });
        }
    }
}
