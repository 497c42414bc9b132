using LanvoRo.Localization;
using LanvoRo.LanvoRoMessageBox;
using System;
using System.Diagnostics;
using System.Windows;

namespace LanvoRo.LemonSqueezy.PricingTableFolder
{
    public partial class PricingTableLs
    {
        public PricingTableLs()
        {
            InitializeComponent();
            // Started without awaiting; the Loaded handler and buy buttons read whatever
            // IsMlabOnline holds when they run.
            _ = ServerStatusManager.CheckConnectionAsync();
            SetupLanguage();

            // The window has WindowStyle None and no title bar, so dragging anywhere on it moves
            // the window.
            this.MouseLeftButtonDown += (s, e) =>
            {
                // DragMove throws if the left button is no longer pressed when it runs, so the
                // exception is swallowed.
                try { this.DragMove(); } catch { }
            };
        }

        private void SetupLanguage()
        {
            this.Title = TranslationManager.Translate("Pricing_Title", "Pricing Plans");
            BtnActivate.Content = TranslationManager.Translate("Btn_AlreadyHaveLicense", "I already have a license");
            txtHeaderUpgrade.Text = TranslationManager.Translate("Pricing_Upgrade", "Upgrade your plan");
            Status.Text = TranslationManager.Translate("Pricing_ChooseLicense", "Choose the best license for your needs");
            
            txtPlanBasic.Text = TranslationManager.Translate("Pricing_Basic", "Basic");
            txtPopular.Text = TranslationManager.Translate("Pricing_Popular", "POPULAR");
            txt1User.Text = TranslationManager.Translate("Pricing_SingleUser", "Single User");
            txtDescBasic.Text = TranslationManager.Translate("Pricing_BasicDesc", "Perfect for individuals");
            btnChooseBasic.Content = TranslationManager.Translate("Pricing_ChooseBasic", "Choose Basic");
            
            txtPlanPro.Text = TranslationManager.Translate("Pricing_Pro", "Professional");
            txt3Users.Text = TranslationManager.Translate("Pricing_3Users", "3 Users");
            txtDescPro.Text = TranslationManager.Translate("Pricing_ProDesc", "Best value for small teams");
            btnChoosePro.Content = TranslationManager.Translate("Pricing_ChoosePro", "Choose Professional");
            
            txtPlanBiz.Text = TranslationManager.Translate("Pricing_Biz", "Business");
            txt10Users.Text = TranslationManager.Translate("Pricing_10Users", "10 Users");
            txtDescBiz.Text = TranslationManager.Translate("Pricing_BizDesc", "Scale for larger groups");
            btnChooseBiz.Content = TranslationManager.Translate("Pricing_ChooseBiz", "Choose Business");
            
            // Placeholder price shown until, and unless, prices from the website replace it.
            string fromPrice = TranslationManager.Translate("Pricing_FromPrice", "From $...");
            OneUser.Text = fromPrice;
            ThreeUser.Text = fromPrice;
            TenUser.Text = fromPrice;
            
            string perYearText = TranslationManager.Translate("Pricing_PerYear", "/year");
            txtPerYearBasic.Text = perYearText;
            txtPerYearPro.Text = perYearText;
            txtPerYearBiz.Text = perYearText;
            
            txtTestAppFirst.Text = TranslationManager.Translate("Pricing_TestApp", "Want to test the app first?");
            btnStartTrial.Content = TranslationManager.Translate("Pricing_StartTrial", "⏳ Start Your Trial");
        }
        /// <summary>
        /// Handles the Click event of the Buy button, directing the user to a Lemon Squeezy One User product purchase page and closing the window.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void Buy_Click(object sender, RoutedEventArgs e)
        {
            // Checks if LANVORO is online using the shared connection check
            string url;
            // Primary URLs go to the vendor site; the fallback opens the store checkout directly
            // when that site did not answer.
            if (ServerStatusManager.IsMlabOnline)
            {
                // Primary URL
                url = "https://pluginvendor.example/Lemon_One_Users";
            }
            else
            {
                // Fallback URL
                url = "https://store.example/checkout/buy/VARIANT_ID_ONE_USER?media=0&desc=0";
            }

            // The browser is launched before closing, so a failure in Process.Start throws with
            // this window still open.
            var sInfo = new ProcessStartInfo(url) { UseShellExecute = true };
            Process.Start(sInfo);
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the Buy_3 button, directing the user to Lemon Squeezy Three User product purchase page and closing the window.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void Buy_3Click(object sender, RoutedEventArgs e)
        {
            string url;
            if (ServerStatusManager.IsMlabOnline)
            {
                url = "https://pluginvendor.example/Lemon_Three_Users";
            }
            else
            {
                url = "https://store.example/checkout/buy/VARIANT_ID_THREE_USERS?media=0&desc=0";
            }

            var sInfo = new ProcessStartInfo(url) { UseShellExecute = true };
            Process.Start(sInfo);
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the Buy_10 button, directing the user to Lemon Squeezy Ten User product purchase page and closing the window.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void Buy_10Click(object sender, RoutedEventArgs e)
        {
            string url;
            if (ServerStatusManager.IsMlabOnline)
            {
                url = "https://pluginvendor.example/Lemon_Ten_Users";
            }
            else
            {
                url = "https://store.example/checkout/buy/VARIANT_ID_TEN_USERS?media=0&desc=0";
            }

            var sInfo = new ProcessStartInfo(url) { UseShellExecute = true };
            Process.Start(sInfo);
            this.Close();
        }

        /// <summary>
        /// Event triggered when the Pricing Table window is loaded.
        /// Checks server status and retrieves the latest price information asynchronously.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">Event data.</param>
        private async void PricingTable_OnLoaded(object sender, RoutedEventArgs e)
        {
            // When the vendor site was reported offline, the placeholder prices stay. This reads
            // the flag at load time, which may be before the constructor's check has finished.
            if (!ServerStatusManager.IsMlabOnline) return;
            
            PriceInfo checkPriceInfo;
            try
            {
                // Any failure fetching or parsing prices is ignored and leaves the placeholders.
                checkPriceInfo = await new CheckPrice().CheckPriceInfo();
            }
            catch
            {
                return;
            }
            // Null when no pricing entry matched; individual null fields would blank the
            // corresponding text.
            if (checkPriceInfo != null)
            {
                OneUser.Text = checkPriceInfo.oneUser;
                ThreeUser.Text = checkPriceInfo.threeUsers;
                TenUser.Text = checkPriceInfo.tenUsers;
                Status.Text = checkPriceInfo.status;
            }
        }

        /// <summary>
        /// Closes the current window or dialog when triggered by the specified control or event.
        /// </summary>
        /// <param name="sender">The object that triggered the event, typically a UI control such as a button.</param>
        /// <param name="e">Event data associated with the triggering event.</param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

        /// <summary>
        /// Closes the current window and opens the trial window when the user triggers the action via UI.
        /// </summary>
        /// <param name="sender">Source of the event, typically a UI element.</param>
        /// <param name="e">Contains event data.</param>
        private void Trial_btn(object sender, RoutedEventArgs e)
        {
            // The pricing table is replaced by the trial window rather than left underneath it.
            Close();
            var trial = new TrialWd(); 
            trial.ShowDialog();
        }

        /// <summary>
        /// Opens the LANVORO Help &amp; FAQ page in the default web browser.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the payment help page; this window stays open.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://pluginvendor.example/payment-help-faq/") { UseShellExecute = true });
        }

        /// <summary>
        /// Handles the Click event of the AlreadyHaveLicense_Click button, opening the LicenseManagerLs window.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void AlreadyHaveLicense_Click(object sender, RoutedEventArgs e)
        {
            // Closed first so the license manager opens as the only licensing window.
            this.Close();
            var licenseManager = new LicenseManagerLs();
            licenseManager.ShowDialog();
        }
    }
}
