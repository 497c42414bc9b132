/*
 * Drives the licence window. The constructor runs a local precedence chain once, in this order: a
 * store subscription, then a saved app licence, then a saved trial. It also starts CheckLicBg,
 * which refreshes through ReadLicHelper.CheckLicAsync and then repeats the same chain, so its
 * later result can replace the first one. The activate and trial buttons ping the service and then
 * go through HandleLicenseActionAsync. That method calls the API, shows the result in the status
 * line and both grids, and saves the licence encrypted to the trial or app licence file. The last
 * shown key is kept in a static field so the manage window can be prefilled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using LicenseManagerForRvt.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using LanvoRo.LanvoRoMessageBox;
using LicenseManagerForRvt.PricingTableFolder;

namespace LanvoRo.LicenseManager
{
    /// <summary>
    /// Interaction logic for LicenseManager2.xaml
    /// </summary>
    public partial class LicenseManager2 : Window
    {
        /// <summary>
        /// One instance serves every ping, trial generation and activation call made from this
        /// window.
        /// </summary>
        private readonly LicenseApiService _apiService = new LicenseApiService();

        /// <summary>
        /// Marks a generated trial key. btnActivate_Click refuses any typed key containing it, so
        /// trial keys are only activated through the trial button.
        /// </summary>
        private readonly string _trialKey = "RVT-TRIAL-";

        public LicenseManager2()
        {
            InitializeComponent();
            SetupLanguage();
            // CheckLicBg is not awaited: it runs until its first await and returns, and its later
            // status and grid updates overwrite whatever the synchronous chain below shows.
            CheckLicBg();

            Icon = AppConfig.Instance.IconWindow;
            // The order sets precedence. An active store subscription hides any app licence or
            // trial, and a valid app licence hides the trial. Each step returns true only when it
            // has fully set the display.
            if (UpdateAutodeskStoreLic())
                return;
            if(ReadLic())
                return;
            ReadTrial();
        }

        /// <summary>
        /// Every visible text is replaced by its translation, with the second argument as the
        /// fallback. This needs the named controls, so it must run after InitializeComponent.
        /// </summary>
        private void SetupLanguage()
        {
            this.Title = LanvoRo.Localization.TranslationManager.Translate("Title_LicenseManager", "License Manager");
            txtHeader.Text = LanvoRo.Localization.TranslationManager.Translate("Header_LicenseManager", "License Management");
            txtStatus.Text = LanvoRo.Localization.TranslationManager.Translate("Txt_StatusReady", "Ready");
            txtManageDesc.Text = LanvoRo.Localization.TranslationManager.Translate("Txt_ManageDeactivateDesc", "Manage or deactivate your current license.");
            txtLicenseKey.Tag = LanvoRo.Localization.TranslationManager.Translate("Tag_PutYourLicense", "Enter your license key here...");

            btnActivate.Content = LanvoRo.Localization.TranslationManager.Translate("Btn_ActivateLicense", "Activate License");
            btnTrial.Content = LanvoRo.Localization.TranslationManager.Translate("Btn_ActivateTrial", "Activate Trial");
            btnBuy.Content = LanvoRo.Localization.TranslationManager.Translate("Btn_BuyLicense", "Buy License");
            btnContact.Content = LanvoRo.Localization.TranslationManager.Translate("Btn_Contact", "Contact Support");
            btnManage.Content = LanvoRo.Localization.TranslationManager.Translate("Btn_ManageLicenses", "Manage Licenses");

            gbPcId.Header = LanvoRo.Localization.TranslationManager.Translate("GroupBox_PcId", "Computer ID");
            gbLicenseDetails.Header = LanvoRo.Localization.TranslationManager.Translate("GroupBox_LicenseDetails", "License Details");

            colProperty1.Header = LanvoRo.Localization.TranslationManager.Translate("Col_Property", "Property");
            colValue1.Header = LanvoRo.Localization.TranslationManager.Translate("Col_Value", "Value");

            colProperty2.Header = LanvoRo.Localization.TranslationManager.Translate("Col_Property", "Property");
            colValue2.Header = LanvoRo.Localization.TranslationManager.Translate("Col_Value", "Value");

            menuCopy.Header = LanvoRo.Localization.TranslationManager.Translate("Menu_Copy", "Copy");
        }

        private async Task CheckLicBg()
        {
            await ReadLicHelper.CheckLicAsync();
            if (UpdateAutodeskStoreLic()) return;

            // The green set here is kept only if ReadLic succeeds; its failure path and
            // ReadTrial's failure paths recolour the status red.
            txtStatus.Foreground = new SolidColorBrush(Colors.ForestGreen);
            if(ReadLic())
                return;
            ReadTrial();
        }

        /// <summary>
        /// Runs one licence API call with the whole panel disabled. apiCall receives the key and
        /// this machine's name as the instance, and returns a license or null plus the raw JSON.
        /// After success the panel stays disabled. On a null license or an exception, the error is
        /// shown in red and the panel is re-enabled.
        /// </summary>
        private async Task HandleLicenseActionAsync(
            Button button,
            string key,
            string action,
            Func<string, string, Task<(LicenseInfo? license, string json)>> apiCall,
            string successMessage,
            string failureMessage)
        {
            string instance = Environment.MachineName;

            try
            {
                ControlPanel.IsEnabled = false;
                string processingFormat = LanvoRo.Localization.TranslationManager.Translate("Msg_ProcessingAction", "Processing {0}...");
                txtStatus.Text = string.Format(processingFormat, action);

                var (license, json) = await apiCall(key, instance);

                if (license != null)
                {
                    ShowLicenseInfo(license);
                    txtStatus.Text = successMessage;

                    string licPath;
                    // Only the sender's name decides the target file. The trial button writes the
                    // trial file and any other button writes the app licence file, which ReadTrial
                    // then treats as blocking the trial.
                    if (button.Name == nameof(btnTrial))
                    {
                        licPath = AppConfig.Instance.Paths.TrialFilePath;
                    }
                    else
                    {
                        licPath = AppConfig.Instance.Paths.AppLicenseFilePath;
                    }

                    // ShowLicenseInfo has already rewritten updatedAt and may have filled
                    // expiresAt, so the saved JSON carries those derived values.
                    string json2 = JsonConvert.SerializeObject(license, Formatting.Indented);
                    string contentToWrite = EncryptHelper.EncryptString(json2);

                    // With append set to false, any licence previously stored in this file is
                    // overwritten.
                    using (StreamWriter writer = new StreamWriter(licPath, false, Encoding.UTF8))
                    {
                        await writer.WriteAsync(contentToWrite);
                    }
                }
                else
                {
                    // The server's own error text wins when ExtractErrorMessage finds one;
                    // otherwise the caller's failure message is shown.
                    txtStatus.Text = ExtractErrorMessage(json, failureMessage);
                    txtStatus.Foreground = new SolidColorBrush(Colors.Red);
                    ControlPanel.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                txtStatus.Foreground = new SolidColorBrush(Colors.Red);
                txtStatus.Text = "⚠️ Error: " + ex.Message;
                ControlPanel.IsEnabled = true;
            }
        }

        /// <summary>
        /// Trial flow: ping with an empty key, ask the service for a new trial key, then activate
        /// that key through the shared path so the result is saved to the trial file.
        /// </summary>
        private async void BtnTrial_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            txtStatus.Text = LanvoRo.Localization.TranslationManager.Translate("Msg_Connecting", "Connecting...");
            var (success, message, apiVersion) = await _apiService.PingAsync(string.Empty);
            if (!success)
            {
                txtStatus.Text = message;
                txtStatus.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                // The second value is the generated trial key string, passed as the key argument
                // to ActivateLicenseAsync.
                var (ok, license) = await _apiService.GenerateTrialAsync();
                if (!ok)
                {
                    txtStatus.Text = "❌ Trial activation failed.";
                    txtStatus.Foreground = new SolidColorBrush(Colors.Red);
                }
                else
                {
                    txtStatus.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#007ACC"));
                    await HandleLicenseActionAsync(
                        btn,
                        license,
                        "activate",
                        _apiService.ActivateLicenseAsync,
                        LanvoRo.Localization.TranslationManager.Translate("Msg_TrialActivated", "✅ 30-Day Trial activated!"),
                        LanvoRo.Localization.TranslationManager.Translate("Msg_ActivationFailed", "❌ Activation failed.")
                    );
                }
            }
        }

        private async void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // The trimmed key is what gets pinged and activated, while the trial-prefix check
            // below tests the untrimmed text.
            string key = txtLicenseKey.Text.Trim();
            if (string.IsNullOrEmpty(key))
            {
                txtStatus.Text = LanvoRo.Localization.TranslationManager.Translate("Err_EnterLicenseKey", "⚠️ Please enter a license key.");
                return;
            }

            if (txtLicenseKey.Text.Contains(_trialKey))
            {
                txtStatus.Text = LanvoRo.Localization.TranslationManager.Translate("Err_TrialCannotActivate", "Trial key cannot be activated!");
                txtStatus.Foreground = new SolidColorBrush(Colors.Red);
                return;
            }

            txtStatus.Text = LanvoRo.Localization.TranslationManager.Translate("Msg_Connecting", "Connecting...");
            var (success, message, apiVersion) = await _apiService.PingAsync(key);
            if (!success)
            {
                txtStatus.Text = message;
                txtStatus.Foreground = new SolidColorBrush(Colors.Red);
                return;
            }

            txtStatus.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#007ACC"));
            await HandleLicenseActionAsync(
                btn,
                key,
                "activate",
                _apiService.ActivateLicenseAsync,
                LanvoRo.Localization.TranslationManager.Translate("Msg_LicenseActivated", "✅ License activated successfully!"),
                LanvoRo.Localization.TranslationManager.Translate("Err_ActivationFailedInvalid", "❌ Activation failed or license invalid.")
            );

            // Relies on the error text that ExtractErrorMessage pulled from the server containing
            // this English phrase. When it does, answering Yes opens the manage window directly,
            // passing the same sender and args as a click would.
            if (txtStatus.Text.Contains("reached maximum activation count"))
            {
                string msg = LanvoRo.Localization.TranslationManager.Translate("Msg_DeactivatePrompt", "\n-----\nDo you want to deactivate your license on another machine so you can activate it on this PC?");
                string title = LanvoRo.Localization.TranslationManager.Translate("Title_MaxActivation", "Reached maximum activation count");
                var messageBoxResult = MyMsgBox.Show(txtStatus.Text + msg, title, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    BtnManage_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Returns true when ReadLicHelper reports the store licence file as active. In that case
        /// Manage and Trial are disabled and no app licence or trial is read.
        /// </summary>
        private bool UpdateAutodeskStoreLic()
        {
            if (ReadLicHelper.ReadAutodeskStoreLic(AppConfig.Instance.Paths.AutodeskLicFilePath))
            {
                txtStatus.Text = LanvoRo.Localization.TranslationManager.Translate("Msg_AutodeskSubActive", "Autodesk subscription is active!");
                txtStatus.Foreground = new SolidColorBrush(Colors.ForestGreen);
                btnManage.IsEnabled = btnTrial.IsEnabled = false;
                return true;
            }
            return false;
        }

        private bool ReadLic()
        {
            // A failed read that still yields a license, such as an expired one, shows its details
            // under a red message. A successful read disables Trial and shows the helper's message
            // in green.
            var (readSuccess, license) = ReadLicHelper.ReadLanvoRoLic(AppConfig.Instance.Paths.AppLicenseFilePath, out string licenseReadMsg);
            if (!readSuccess)
            {
                if (license != null)
                {
                    ShowLicenseInfo(license);
                }
                txtStatus.Text = licenseReadMsg;
                txtStatus.Foreground = new SolidColorBrush(Colors.Red);
                return false;
            }

            txtStatus.Foreground = new SolidColorBrush(Colors.ForestGreen);
            ShowLicenseInfo(license);
            btnTrial.IsEnabled = false;
            txtStatus.Text = licenseReadMsg;

            return true;
        }

        /// <summary>
        /// Only shows trial state when no app licence file exists; any app licence file, valid or
        /// not, just disables Trial. With no trial file, Trial stays enabled. Once a trial file
        /// exists, Trial is disabled whether the file is unreadable, expired or active, and Manage
        /// is disabled whenever a license can be read from it.
        /// </summary>
        private void ReadTrial()
        {
            if (File.Exists(AppConfig.Instance.Paths.AppLicenseFilePath))
            {
                btnTrial.IsEnabled = false;
                return;
            }

            if (!File.Exists(AppConfig.Instance.Paths.TrialFilePath))
            {
                txtStatus.Text = LanvoRo.Localization.TranslationManager.Translate("Msg_NoLicenseActivated", "No license has been activated!");
                txtStatus.Foreground = new SolidColorBrush(Colors.Red);
                return;
            }

            var (readSuccess, license) = ReadLicHelper.ReadLanvoRoLic(AppConfig.Instance.Paths.TrialFilePath, out string licenseReadMsg);
            if(license == null)
            {
                btnTrial.IsEnabled = false;
                txtStatus.Text = LanvoRo.Localization.TranslationManager.Translate("Msg_NoLicenseActivated", "No license has been activated!");
                txtStatus.Foreground = new SolidColorBrush(Colors.Red);
                return;
            }
            btnTrial.IsEnabled = false;
            btnManage.IsEnabled = false;
            if (!readSuccess)
            {
                ShowLicenseInfo(license);
                txtStatus.Text = LanvoRo.Localization.TranslationManager.Translate("Msg_TrialExpired", "30-Day Trial has expired!");
                txtStatus.Foreground = new SolidColorBrush(Colors.Red);
                return;
            }

            txtStatus.Foreground = new SolidColorBrush(Colors.ForestGreen);
            ShowLicenseInfo(license);
            txtStatus.Text = LanvoRo.Localization.TranslationManager.Translate("Msg_TrialActive", "30-Day Trial is active!");
        }

        /// <summary>
        /// Picks a readable message from an error body. For example,
        /// {"data":{"errors":{"lmfwc_rest_data_error":["text"]}}} returns "text". Keys are tried in
        /// array order, and only the first element of the first non-empty array is used. Unparsable
        /// JSON, missing keys or empty arrays all return defaultMessage.
        /// </summary>
        private static string ExtractErrorMessage(string json, string defaultMessage)
        {
            try
            {
                var obj = JObject.Parse(json);
                var errors = obj["data"]?["errors"];

                if (errors != null)
                {
                    string[] possibleErrorKeys = { "lmfwc_rest_data_error", "lmfwc_rest_license_expired" };

                    foreach (var key in possibleErrorKeys)
                    {
                        var errorToken = errors[key];
                        if (errorToken != null && errorToken.Type == JTokenType.Array && errorToken.HasValues)
                        {
                            // Casting a JSON null token to string gives null, which falls back to
                            // defaultMessage.
                            return (string)errorToken[0] ?? defaultMessage;
                        }
                    }
                }
            }
            catch
            {
                // ignore parsing errors
            }

            return defaultMessage;
        }

        /// <summary>
        /// Fills both grids and mutates the license passed in: updatedAt is overwritten with
        /// createdAt formatted as yyyy-MM-dd, and an empty expiresAt is derived from validFor.
        /// </summary>
        private void ShowLicenseInfo(LicenseInfo license)
        {
            var updateDateUtc = DateTime.Parse(license.createdAt);
            license.updatedAt = updateDateUtc.ToString("yyyy-MM-dd");

            if (string.IsNullOrEmpty(license.expiresAt))
            {
                string? validFor = license.validFor?.ToString();

                // A validFor of 30 gives the creation day plus 30 days, while null, blank or 0
                // shows ♾. A non-numeric validFor makes int.Parse throw, which
                // HandleLicenseActionAsync catches and shows as an error.
                if (!string.IsNullOrWhiteSpace(validFor) && int.Parse(validFor) != 0)
                {
                    license.expiresAt = updateDateUtc.AddDays(double.Parse(validFor)).ToString("yyyy-MM-dd");
                }
                else
                {
                    license.expiresAt = "♾";
                }
            }

            // The Update At row shows the creation date written into updatedAt above.
            var licenseItems = new List<KeyValuePair<string, string>>
    {
        new("ID", license.id.ToString()),
        new("Order ID", license.orderId?.ToString() ?? ""),
        new("Product ID", license.productId.ToString() ?? ""),
        new("User ID", license.userId?.ToString() ?? ""),
        new("License Key", license.licenseKey),
        new("Update At (UTC)", license.updatedAt),
        new("Expires At (UTC)", license.expiresAt)
    };
            dgLicenseInfo.ItemsSource = licenseItems;

            var activationItems = new List<KeyValuePair<string, string>>
            {
                new("ID", license.activationData.id.ToString())
            };
            // Remembers the last displayed key so BtnManage_Click can prefill the manage window
            // with it.
            _licenseKey = license.licenseKey;
            dgActivationData.ItemsSource = activationItems;
        }

        /// <summary>
        /// Because the field is static, the key survives closing this window and is shared by every
        /// instance in the process.
        /// </summary>
        private static string? _licenseKey;

        private void BtnBuy_Click(object sender, RoutedEventArgs e)
        {
            // Opened modally and owned by this window, so the licence window waits until the
            // pricing table closes.
            var pricingTable = new PricingTable();
            pricingTable.Owner = this;
            pricingTable.ShowDialog();
        }

        /// <summary>
        /// Prefills the manage window with the last displayed key, or with the typed text if no
        /// licence has been shown. After it closes, only its IsReactivated flag is read.
        /// </summary>
        private void BtnManage_Click(object sender, RoutedEventArgs e)
        {
            ValidationWd validationWd = new ValidationWd();
            validationWd.Owner = this;
            if (string.IsNullOrEmpty(_licenseKey))
            {
                validationWd.txtLicenseKey.Text = txtLicenseKey.Text;
            }
            else
            {
                validationWd.txtLicenseKey.Text = _licenseKey;
            }

            validationWd.ShowDialog();
            if (validationWd.IsReactivated)
            {
                txtStatus.Foreground = new SolidColorBrush(Colors.ForestGreen);
                txtStatus.Text = "✅ Reactivated!";
            }
        }

        private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Copies the selected cells of the details grid. With SelectionUnit=Cell and the
            // right-click handler below, that is the cell that was right-clicked.
            ApplicationCommands.Copy.Execute(null, dgLicenseInfo);
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to its DataGridCell, then focuses and
        /// selects that cell so Copy acts on it. A right-click outside any cell leaves the
        /// selection unchanged.
        /// </summary>
        private void DataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject? dep = (DependencyObject)e.OriginalSource;

            while (dep != null && !(dep is DataGridCell))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep is DataGridCell cell)
            {
                cell.Focus();
                cell.IsSelected = true;
            }
        }

        private void BtnContact_OnClick(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo procStartInfo = new ProcessStartInfo();

            procStartInfo.FileName = "https://vendor.example/contact-license-issue/";
            // UseShellExecute must be true for the shell to open the web address in the default
            // browser; otherwise Process.Start tries to run it as an executable.
            procStartInfo.UseShellExecute = true;

            Process.Start(procStartInfo);
        }
    }
}
