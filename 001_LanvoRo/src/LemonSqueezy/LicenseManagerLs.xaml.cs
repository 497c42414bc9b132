/*
 * Shows a WPF window that finds and displays the user's license from one of three sources in turn:
 * a saved Lemon Squeezy paid license file, a saved trial file, and an Autodesk App Store
 * entitlement. On load, LoadAndValidateLicenseAsync passes each local file to
 * ProcessLicenseFileAsync. That method reads the stored Lemon Squeezy JSON into
 * LsActivateResponse, checks expiry, may rewrite trial files, and starts an online validation for
 * paid licenses. Activation and validation both post form data to the Lemon Squeezy license API,
 * write the raw response over the paid license file, and render it through UpdateDataGrid as
 * LicenseRow items. The status text, the log box and the grid are the shared state every path
 * writes to, and the Manage button later reads the status text to pick a destination.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LanvoRo.Localization;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.LemonSqueezy.PricingTableFolder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanvoRo.LemonSqueezy
{
    public partial class LicenseManagerLs : Window
    {
        /// <summary>
        /// Static, so every window instance and both the activate and validate requests share one
        /// client.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// Read from the app config on each access, so the entitlement check uses the value current
        /// at that moment.
        /// </summary>
        private string AutodeskAppId => AppConfig.Instance.AppId;

        /// <summary>
        /// LoadAndValidateLicenseAsync treats a null or empty value as no logged-in Autodesk user
        /// and skips the store check.
        /// </summary>
        private string AutodeskUserId => AuthServiceLs.LoginUserId;

        private string AutodeskUserName => AuthServiceLs.UserName;

        public LicenseManagerLs()
        {
            this.InitializeComponent();

            this.Icon = AppConfig.Instance.IconWindow;

            // These texts are only defaults; the load path overwrites txtStatus once a license
            // source gives a result.
            SetupLanguage();

            // Validation waits for Loaded so the named controls exist and the window is shown
            // before status, grid and log are written.
            this.Loaded += async (s, e) => await LoadAndValidateLicenseAsync();
        }

        /// <summary>
        /// Each call passes a translation key together with an English default text.
        /// </summary>
        private void SetupLanguage()
        {
            this.Title = TranslationManager.Translate("Title_LicenseManagerLs", "License Manager");
            this.txtHeader.Text = TranslationManager.Translate("Lbl_HeaderLicense", "License Manager");
            this.gbActivation.Header = TranslationManager.Translate("Gb_Activation", "Activation");
            this.txtLicenseKey.Tag = TranslationManager.Translate("Tag_PutLicenseKey", "Put your license key here...");
            this.btnActivate.Content = TranslationManager.Translate("Btn_ActivateLicense", "Activate License");
            this.txtStatus.Text = TranslationManager.Translate("Status_NoLicense", "No license available!");
            this.btnManage.Content = TranslationManager.Translate("Btn_ManageLicenses", "🔧 Manage Your Licenses");
            this.btnContact.Content = TranslationManager.Translate("Btn_ContactSupport", "📧 Contact Support");
            this.btnHelp.Content = TranslationManager.Translate("Btn_HelpFaq", "❔ Help & FAQ");
            this.btnBuy.Content = TranslationManager.Translate("Btn_BuyLicense", "🛒 Buy License");
            this.gbLog.Header = TranslationManager.Translate("Gb_ServerLog", "Server Response Log (JSON)");
        }

        /// <summary>
        /// Checks sources in a fixed order and stops at the first that reports success: paid file,
        /// then trial file, then Autodesk. A paid license that is expired or not activated falls
        /// through to the trial, so a valid trial can still be shown. If every source fails, the
        /// status keeps the default or whatever expiry or error message ProcessLicenseFileAsync
        /// last wrote.
        /// </summary>
        private async Task LoadAndValidateLicenseAsync()
        {
            string licensePath = AppConfig.Instance.Paths.AppLicenseLsFilePath;
            string trialPath = AppConfig.Instance.Paths.LsTrialFilePath;

            // Check Paid License B1.
            if (File.Exists(licensePath))
            {
                bool isValidLicense = await ProcessLicenseFileAsync(licensePath, false);
                if (isValidLicense) return;
            }

            // Check Trial
            if (File.Exists(trialPath))
            {
                bool isValidTrial = await ProcessLicenseFileAsync(trialPath, true);
                if (isValidTrial) return;
            }

            // Check Autodesk License, done after offline check to avoid unnecessary network calls
            if (!string.IsNullOrEmpty(AutodeskUserId))
            {
                // The network check runs only after both files fail. A true result replaces the
                // grid and log with fixed Autodesk rows.
                bool isAdskValid = await EntitlementAutodeskStore.CheckEntitlementAutodeskAsync(AutodeskAppId, AutodeskUserId);

                if (isAdskValid)
                {
                    UpdateStatus(TranslationManager.Translate("Status_ActivatedAutodesk", "✅ Activated via Autodesk App Store Subscription"), Colors.ForestGreen);
                    UpdateDataGridForAutodesk();
                }
            }
            else
            {
                // With no logged-in Autodesk user, an empty EntitlementResponse is written to the
                // Autodesk license path instead of querying the store.
                EntitlementAutodeskStore.WriteAutodeskLicenseFile(new EntitlementResponse(), AppConfig.Instance.Paths.AutodeskLicFilePath);
            }
        }

        /// <summary>
        /// Returns true only when the file holds an activated or valid license that has not
        /// expired, and, for a trial, is within its last seven days. Any read, parse or write
        /// exception sets an error status, puts the exception message in the log, and returns
        /// false. Idle trial files are rewritten with an empty LsActivateResponse, so a later load
        /// finds no key and returns false quickly.
        /// </summary>
        private async Task<bool> ProcessLicenseFileAsync(string filePath, bool isTrial)
        {
            try
            {
                string json = File.ReadAllText(filePath);
                // The raw file is shown before deserializing, so the log still holds its content
                // if parsing throws.
                txtLog.Text = FormatJson(json);

                LsActivateResponse licenseData = JsonConvert.DeserializeObject<LsActivateResponse>(json);

                // Only display expiry date in time counting.
                if (licenseData?.LicenseKey != null && licenseData.LicenseKey.ExpiresAt.HasValue)
                {
                    // The grid is filled before the expiry test so an expired license still shows
                    // its details next to the red status.
                    UpdateDataGrid(licenseData);

                    // Compare raw UTC values natively
                    if (licenseData.LicenseKey.ExpiresAt.Value < DateTime.UtcNow)
                    {
                        // B5: Differentiate between a Paid License and a Trial
                        string expireMessage = TranslationManager.Translate("Msg_LicenseExpired", "Your license has expired.");

                        // File state cleanup for Trial only
                        if (isTrial)
                        {
                            // Re-parses the raw text to inspect its top-level values directly. A
                            // trial whose every top-level value is JSON null returns false with no
                            // message, leaving the current status as it is.
                            JObject trialObj = JObject.Parse(json);
                            bool isEmpty = trialObj.Properties().All(p => p.Value.Type == JTokenType.Null);

                            if (isEmpty)
                            {
                                return false;
                            }

                            // The message is switched before the file is emptied, so the user sees
                            // the trial-ended text this once. The emptied file has no license_key,
                            // so the next load takes the no-key branch below.
                            expireMessage = TranslationManager.Translate("Msg_TrialEnded", "Your trial has ended.");

                            // Mark physical file as expired with empty object for Trial
                            File.WriteAllText(filePath, JsonConvert.SerializeObject(new LsActivateResponse()));
                            trialObj = null;
                        }
                        // For Paid Licenses, we preserve the actual license data so the user
                        // can see their License Key, Instance ID, etc., while being told it has expired.

                        UpdateStatus(expireMessage, Colors.Red);
                        // For paid licenses the file is left untouched, so each later load repeats
                        // this expired result until activation or validation overwrites it.
                        return false; 
                    }
                }

                // If it's a trial, we ensure the file stays empty for idle states to bypass checks
                if (isTrial)
                {
                    // A trial with no key or no expiry date is treated as idle and reset.
                    if (licenseData?.LicenseKey == null || !licenseData.LicenseKey.ExpiresAt.HasValue)
                    {
                        File.WriteAllText(filePath, JsonConvert.SerializeObject(new LsActivateResponse()));
                        return false; 
                    }

                    // B2: GRACE LOGIC - Reset the file if the trial still has more than 7 days left
                    TimeSpan remainingTime = licenseData.LicenseKey.ExpiresAt.Value - DateTime.UtcNow;
                    // Only the final seven days of a trial are accepted. Example: an expiry 10.2
                    // days away gives TotalDays 10.2, so the file is reset and false returned; an
                    // expiry 5 days away continues to the activation check.
                    if (remainingTime.TotalDays > 7)
                    {
                        File.WriteAllText(filePath, JsonConvert.SerializeObject(new LsActivateResponse()));
                        return false; // Ignore valid trial
                    }
                }

                // Reached by paid licenses without an expiry date and by unexpired ones, and by
                // trials in their last seven days; for entries with an expiry date this repeats
                // the earlier fill.
                UpdateDataGrid(licenseData);

                // Only verify with server if the local license is activated or valid
                if (licenseData?.Activated == true || licenseData?.Valid == true)
                {
                    // Either value is null when its section is missing; the emptiness check below
                    // then skips the online call.
                    string licenseKey = licenseData.LicenseKey?.Key;
                    string instanceId = licenseData.Instance?.Id;

                    if (isTrial)
                    {
                        // Trials are accepted from the local file alone, with no server call.
                        UpdateStatus(TranslationManager.Translate("Status_TrialActive", "Your trial is active."), Colors.Green);
                        return true;
                    }
                    else
                    {
                        // B3 Lemon Squeezy Paid License: Update UI immediately with local file, then validate online in background

                        UpdateStatus($"Loaded: {licenseData.Meta?.CustomerName} (Validating background...)", Colors.Gray);

                        // Fire and forget background validation
                        if (!string.IsNullOrEmpty(licenseKey) && !string.IsNullOrEmpty(instanceId))
                        {
                            // Not awaited: the method returns true at once and
                            // CheckLemonSqueezyAsync later rewrites status, grid and log. Its
                            // awaits resume on the window's dispatcher context, so those writes
                            // run on the UI thread. Its bool result is discarded.
                            _ = CheckLemonSqueezyAsync(licenseKey, instanceId);
                        }

                        return true; // return true immediately
                    }
                }
                else
                {
                    // Neither activated nor valid, so control falls through to return false
                    // without changing the status.
                    json = null;
                    licenseData = null;
                }
            }
            catch (Exception ex)
            {
                // The status names only which kind of file failed; the exception detail goes to
                // the log.
                UpdateStatus($"Error: {(isTrial ? "Trial" : "License")}.", Colors.Red);
                txtLog.Text = ex.Message;
            }

            return false;
        }

        // Lemon Squeezy Licence Directed Here
        private async Task<bool> CheckLemonSqueezyAsync(string licenseKey, string instanceId)
        {
            UpdateStatus(TranslationManager.Translate("Status_ValidatingServer", "Validating license with server..."), Colors.DarkOrange);

            try
            {
                var values = new Dictionary<string, string>
                {
                    { "license_key", licenseKey },
                    { "instance_id", instanceId }
                };

                var content = new FormUrlEncodedContent(values);
                // The body is form-encoded with the license_key and instance_id fields.
                var response = await HttpClient.PostAsync("https://api.lemonsqueezy.com/v1/licenses/validate", content);
                string jsonResponse = await response.Content.ReadAsStringAsync();

                // FormatJson falls back to the raw text, so a body that is not JSON is still
                // shown.
                txtLog.Text = FormatJson(jsonResponse);

                // A body that is not JSON makes this throw, which leads to the offline branch
                // below.
                var lsResult = JsonConvert.DeserializeObject<LsActivateResponse>(jsonResponse);

                if (lsResult != null && lsResult.Valid)
                {
                    SaveLicenseToFile(jsonResponse);
                    UpdateDataGrid(lsResult);
                    UpdateStatus($"Validated: {lsResult.Meta?.CustomerEmail} ({lsResult.Meta?.VariantName})", Colors.ForestGreen);
                    return true;
                }
                else
                {
                    // Prefers the server's error text, otherwise a translated generic message.
                    string errorMessage = !string.IsNullOrEmpty(lsResult?.Error) ? lsResult.Error : TranslationManager.Translate("Msg_ValidationFailed", "Validation failed. Your license might be expired, suspended, or deactivated.");
                    SaveLicenseToFile(jsonResponse);
                    UpdateStatus(errorMessage, Colors.Red);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // THIS IS THE OFFLINE MODE FALLBACK: It already loaded locally! Reassure the user.
                UpdateStatus(TranslationManager.Translate("Status_OfflineVerified", "Offline Mode - Local license verified."), Colors.ForestGreen);
                txtLog.Text += "\n\n[Network Error - Offline mode active]:\n" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds a fixed six-row grid from the Autodesk identity. No expiry date or usage count
        /// exists on this path, so the remaining-days row shows a managed-by text.
        /// </summary>
        private void UpdateDataGridForAutodesk()
        {
            var dataList = new List<LicenseRow>
            {
                new LicenseRow { PropertyName = TranslationManager.Translate("Prop_Store", "Store"), DisplayValue = TranslationManager.Translate("Val_AutodeskStore", "Autodesk App Store") },
                new LicenseRow { PropertyName = TranslationManager.Translate("Prop_AppId", "App ID"), DisplayValue = AutodeskAppId },
                new LicenseRow { PropertyName = TranslationManager.Translate("Prop_Username", "Username"), DisplayValue = AutodeskUserName },
                new LicenseRow { PropertyName = TranslationManager.Translate("Prop_UserId", "User ID"), DisplayValue = AutodeskUserId },
                new LicenseRow { PropertyName = TranslationManager.Translate("Prop_Status", "Status"), DisplayValue = TranslationManager.Translate("Val_ActiveSubscription", "Active Subscription") },
                new LicenseRow { PropertyName = TranslationManager.Translate("Prop_RemainingDays", "Remaining Days"), DisplayValue = TranslationManager.Translate("Val_ManagedByAutodesk", "Managed by Autodesk") }
            };

            dgLicense.ItemsSource = dataList;
            // The log shows a literal JSON message because no server response is kept for this
            // path.
            txtLog.Text = "{\n  \"message\": \"License verified via Autodesk App Store.\"\n}";
        }

        /// <summary>
        /// Activates the typed key, sending the machine name as the instance name. Blank or
        /// whitespace-only input returns before any request. The button stays disabled for the
        /// whole request and is re-enabled in finally, so further clicks cannot start a second
        /// activation meanwhile, and it is restored even after an exception.
        /// </summary>
        private async void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            string licenseKey = txtLicenseKey.Text.Trim();
            string instanceName = Environment.MachineName;

            if (string.IsNullOrEmpty(licenseKey)) return;

            UpdateStatus(TranslationManager.Translate("Status_ConnectingServer", "Connecting to server..."), Colors.DarkOrange);
            btnActivate.IsEnabled = false;

            try
            {
                var values = new Dictionary<string, string>
                {
                    { "license_key", licenseKey },
                    { "instance_name", instanceName }
                };

                var content = new FormUrlEncodedContent(values);
                var response = await HttpClient.PostAsync("https://api.lemonsqueezy.com/v1/licenses/activate", content);
                string jsonResponse = await response.Content.ReadAsStringAsync();

                txtLog.Text = FormatJson(jsonResponse);

                var lsResult = JsonConvert.DeserializeObject<LsActivateResponse>(jsonResponse);

                // Read the activation flag directly from the activate endpoint response
                if (lsResult != null && lsResult.Activated)
                {
                    // Only a response with activated true is saved, so a failed activation leaves
                    // any existing paid license file as it was. The saved JSON is what
                    // ProcessLicenseFileAsync reads on the next load, including the instance id
                    // passed to validation.
                    SaveLicenseToFile(jsonResponse);
                    string limitText = lsResult.LicenseKey.ActivationLimit.HasValue ? lsResult.LicenseKey.ActivationLimit.Value.ToString() : "Unlimited";

                    UpdateDataGrid(lsResult);
                    UpdateStatus($"Activated: {lsResult.Meta?.CustomerEmail} ({lsResult.Meta?.VariantName})", Colors.ForestGreen);
                }
                else
                {
                    // Prefers the server's error text, otherwise a translated message asking the
                    // user to check the key.
                    string errorMessage = !string.IsNullOrEmpty(lsResult?.Error) ? lsResult.Error : TranslationManager.Translate("Msg_ActivationFailed", "Activation failed. Please check your license key.");
                    UpdateStatus(errorMessage, Colors.Red);
                }
            }
            catch (Exception ex)
            {
                UpdateStatus(TranslationManager.Translate("Status_ConnectionFailed", "Connection failed."), Colors.Red);
                txtLog.Text = ex.Message;
            }
            finally
            {
                btnActivate.IsEnabled = true;
            }
        }

        /// <summary>
        /// Always writes the paid license path, never the trial file, and replaces its whole
        /// contents. A write failure is shown in a message box rather than thrown to the caller.
        /// </summary>
        private void SaveLicenseToFile(string json)
        {
            try
            {
                string filePath = AppConfig.Instance.Paths.AppLicenseLsFilePath;
                File.WriteAllText(filePath, json);
            }
            catch (Exception ex)
            {
                MyMsgBox.Show(ex.Message, "LanvoRo Notification!");
            }
        }

        /// <summary>
        /// Pretty-prints text for the log box. Any text JToken cannot parse, including an empty
        /// body, is returned unchanged.
        /// </summary>
        private string FormatJson(string unformattedJson)
        {
            try
            {
                var parsed = JToken.Parse(unformattedJson);
                return parsed.ToString(Formatting.Indented);
            }
            catch
            {
                return unformattedJson;
            }
        }

        /// <summary>
        /// Sets message and colour together, creating a new brush on each call.
        /// </summary>
        private void UpdateStatus(string message, Color color)
        {
            txtStatus.Text = message;
            txtStatus.Foreground = new SolidColorBrush(color);
        }

        /// <summary>
        /// The window closes before the configured help target opens through the shell.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            Process.Start(new ProcessStartInfo { FileName = AppConfig.Instance.LsHelp, UseShellExecute = true });
        }

        /// <summary>
        /// ShowDialog blocks until the pricing table closes; this window is already closed by then.
        /// </summary>
        private void BtnBuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

            new PricingTableLs().ShowDialog();
        }

        private void BtnContact_OnClick(object sender, RoutedEventArgs e)
        {
            // Opens the support page through the shell's default handler.
            Process.Start(new ProcessStartInfo { FileName = "https://vendor.example/contact-license-issue/", UseShellExecute = true });
        }

        /// <summary>
        /// Picks the store from the current status text. Any message containing "Autodesk", such as
        /// the default Autodesk activation text, opens the Autodesk downloads page; every other
        /// message goes to the Lemon Squeezy order login. Only the Lemon Squeezy branch catches a
        /// failed browser launch, and it shows the address in a message box instead.
        /// </summary>
        private void BtnManage_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

            if (txtStatus.Text.Contains("Autodesk"))
            {
                string url = "https://apps.autodesk.com/en/MyDownloads";
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            else
            {
                try
                {
                    string url = "https://app.lemonsqueezy.com/my-orders/login";
                    Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                }
                catch (Exception)
                {
                    MyMsgBox.Show("Could not open browser. Please visit: https://app.lemonsqueezy.com/my-orders", "Error");
                }
            }

        }

        /// <summary>
        /// Returns without touching the grid when there is no license_key section, so the previous
        /// rows stay. Otherwise a new list is built and assigned as ItemsSource, replacing all
        /// earlier rows.
        /// </summary>
        private void UpdateDataGrid(LsActivateResponse res)
        {
            if (res == null || res.LicenseKey == null) return;

            var dataList = new List<LicenseRow>();
            var lic = res.LicenseKey;
            var meta = res.Meta;
            var inst = res.Instance;

            // User and Machine
            dataList.Add(new LicenseRow { PropertyName = TranslationManager.Translate("Prop_User", "User"), DisplayValue = meta?.CustomerName });
            dataList.Add(new LicenseRow { PropertyName = TranslationManager.Translate("Prop_Machine", "Machine"), DisplayValue = inst?.Name });

            // STRICTLY Trunc-ate & Copy License Key logic
            string fullKey = lic.Key ?? "";
            // Masks the first four characters and adds a copy marker, while FullValue keeps the
            // whole key for the clipboard. Example: "ABCD-1234" shows as "XXXX-1234 ⧉"; a key of
            // four or fewer characters, or none, shows only "XXXX".
            dataList.Add(new LicenseRow
            {
                PropertyName = TranslationManager.Translate("Prop_License", "License"),
                FullValue = fullKey,
                DisplayValue = fullKey.Length > 4 ? "XXXX" + fullKey.Substring(4) + " ⧉" : "XXXX",
                IsKey = true
            });

            // Limits and Dates
            dataList.Add(new LicenseRow { PropertyName = TranslationManager.Translate("Prop_ActivationLimit", "Activation Limit"), DisplayValue = lic.ActivationLimit?.ToString() ?? "∞" });
            // The limit row above shows ∞ when activation_limit is null; usage is shown as the
            // plain count from the response.
            dataList.Add(new LicenseRow { PropertyName = TranslationManager.Translate("Prop_Usage", "Usage"), DisplayValue = lic.ActivationUsage.ToString() });
            // Dates are converted to local time and shown as short dates.
            dataList.Add(new LicenseRow { PropertyName = TranslationManager.Translate("Prop_CreatedAt", "Created At"), DisplayValue = lic.CreatedAt.ToLocalTime().ToShortDateString() });
            // Without an expiry date, the variant name is shown in place of a date.
            dataList.Add(new LicenseRow { PropertyName = TranslationManager.Translate("Prop_ExpiresAt", "Expires At"), DisplayValue = lic.ExpiresAt?.ToLocalTime().ToShortDateString() ?? meta?.VariantName });

            // Safe Remaining Days calculation
            if (lic.ExpiresAt.HasValue)
            {
                string daysRemainingStr = meta?.VariantName;

                if (lic.ExpiresAt.HasValue)
                {
                    // Compare pure UTC times, then clamp the day difference at zero
                    var diff = lic.ExpiresAt.Value - DateTime.UtcNow;
                    // The cast truncates toward zero. Example: 2.9 days left shows 2; an expiry
                    // 1.5 days past gives -1, which Math.Max clamps to 0. The row is added only
                    // when an expiry date exists.
                    int daysLeft = (int)diff.TotalDays;
                    daysRemainingStr = Math.Max(0, daysLeft).ToString();
                }
                dataList.Add(new LicenseRow { PropertyName = TranslationManager.Translate("Prop_RemainingDays", "Remaining Days"), DisplayValue = daysRemainingStr });
            }

            dgLicense.ItemsSource = dataList;
        }

        // Copy-to-Clipboard Event Handler
        private async void Value_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the license key row responds; the other rows have IsKey false and no FullValue.
            if (sender is TextBlock tb && tb.DataContext is LicenseRow row && row.IsKey)
            {
                // Copies the unmasked key, not the masked text shown in the cell.
                Clipboard.SetText(row.FullValue);

                // Visual feedback
                string originalDisplay = row.DisplayValue;
                // LicenseRow raises PropertyChanged for DisplayValue, so the cell shows the
                // feedback text for 500 ms and then the saved text. The await keeps the UI thread
                // free meanwhile.
                row.DisplayValue = TranslationManager.Translate("Val_Copied", "COPIED!");
                await Task.Delay(500);
                row.DisplayValue = originalDisplay;
            }
        }
    }

    /// <summary>
    /// Row model for the license grid. Only DisplayValue raises change notification, since it is
    /// the one value changed after the list is bound, for the copy feedback. PropertyName,
    /// FullValue and IsKey are set once when the rows are built.
    /// </summary>
    public class LicenseRow : INotifyPropertyChanged
    {
        private string _displayValue;
        public string PropertyName { get; set; }

        public string DisplayValue
        {
            get => _displayValue;
            set { _displayValue = value; OnPropertyChanged(); }
        }

        public string FullValue { get; set; } // Stores unmasked license

        public bool IsKey { get; set; } // Marks the license row for click interactions

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the DisplayValue setter raises
        /// the event for "DisplayValue" without passing a string.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    // Lemon Squeezy ActivateResponse
    public class LsActivateResponse
    {
        /// <summary>
        /// Maps the JSON used for activate and validate responses and for both local files. Missing
        /// boolean fields deserialize as false and missing sections as null, and the callers treat
        /// both as no usable license.
        /// </summary>
        [JsonProperty("activated")]
        public bool Activated { get; set; }

        [JsonProperty("valid")]
        public bool Valid { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("license_key")]
        public LsLicenseKey LicenseKey { get; set; }

        [JsonProperty("instance")]
        public LsInstance Instance { get; set; }

        [JsonProperty("meta")]
        public LsMeta Meta { get; set; }
    }

    // Lemon Squeezy LicenseKey
    public class LsLicenseKey
    {
        /// <summary>
        /// A null ExpiresAt skips every expiry check and makes the grid show the variant name
        /// instead of a date. A null ActivationLimit is shown as ∞.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("activation_limit")]
        public int? ActivationLimit { get; set; }

        [JsonProperty("activation_usage")]
        public int ActivationUsage { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("expires_at")]
        public DateTime? ExpiresAt { get; set; }

        [JsonProperty("test_mode")]
        public bool TestMode { get; set; }
    }

    // Lemon Squeezy Instance
    public class LsInstance
    {
        /// <summary>
        /// Id is sent as instance_id during validation; Name fills the machine row of the grid.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    // Lemon Squeezy Meta
    public class LsMeta
    {
        /// <summary>
        /// Customer and variant fields feed the status messages and the grid's user row.
        /// </summary>
        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("customer_name")]
        public string CustomerName { get; set; }

        [JsonProperty("customer_email")]
        public string CustomerEmail { get; set; }

        [JsonProperty("variant_name")]
        public string VariantName { get; set; }
    }
}
