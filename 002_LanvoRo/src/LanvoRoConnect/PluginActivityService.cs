/*
 * Counts how often the add-in's commands run and, on some runs, sends a usage record and checks
 * for a newer version. Each construction reads the count from a JSON file, increments it and
 * writes it back on the calling thread. It then passes a payload built from AuthService's static
 * fields and ReportError to a background task. The count and flag are static and shared by all
 * instances, and the file carries them between sessions. If AuthService has not yet been
 * constructed, its fields go out as empty strings.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using LanvoRo.Auth;
using LanvoRo.LicenseManager;
using LanvoRo.Update;
using Newtonsoft.Json;

namespace LanvoRo.LanvoRoConnect
{
    public class PluginActivityService : AppConfig
    {
        /// <summary>
        /// A single static client serves every check, and the 10 second timeout limits how long the
        /// background task waits on the site.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static int _countLanvoRo;
        private static bool _doNotShowAgain;

        /// <summary>
        /// Internal Error Message for Reporting
        /// </summary>
        public static string ReportError  = "No Error ♥";

        // --- DTO for Analytics ---
        private class AnalyticsPayload
        {
            public string UserName { get; set; }
            public string LoginUserId { get; set; }
            public string RvtVersion { get; set; }
            public string DocPath { get; set; }
            public string CommandName { get; set; }
            public string AppVersion { get; set; }
            public string AppName { get; set; }
            public string Features { get; set; }
            public string ReportError { get; set; }
            public int CountLanvoRo { get; set; }
        }

        // --- DTO for Local Storage ---
        private class UsageData
        {
            public bool DoNotShowAgain { get; set; }
            public int CountLanvoRo { get; set; }
        }

        public PluginActivityService(string commandName)
        {
            try
            {
                // 1. Load Local State
                LoadUsageData();
                // Loading first replaces the in-memory count with the file's value before the
                // increment. A missing file keeps the current in-process value. An unreadable file
                // resets the count to 0, so this run is counted as 1.
                _countLanvoRo++;
                SaveUsageData();

                // 2. Prepare Data
                var analyticsPayload = new AnalyticsPayload
                {
                    UserName = AuthService.UserName,
                    LoginUserId = AuthService.LoginUserId,
                    RvtVersion = AuthService.RvtVersion,
                    DocPath = AuthService.DocPath,
                    CommandName = commandName,
                    AppVersion = AssemVersion,
                    AppName = Instance.AppName,
                    ReportError = ReportError,
                    CountLanvoRo = _countLanvoRo
                };

                // 3. Fire and Forget (Background Task)
                Task.Run(() => ProcessBackgroundTasksAsync(analyticsPayload));
            }
            catch (Exception ex)
            {
                // Fail silently in production, but log in debug
                System.Diagnostics.Debug.WriteLine($"[LanvoRo Service Error]: {ex.Message}");
            }
        }

        /// <summary>
        /// Nothing awaits this task, so exceptions are caught here and only written to debug
        /// output.
        /// </summary>
        private async Task ProcessBackgroundTasksAsync(AnalyticsPayload data)
        {
            try
            {
                // Only send data every third run, starting from the tenth
                if (data.CountLanvoRo >= 10 && data.CountLanvoRo % 3 == 0)
                {
                    // Counts 10 and 11 fail the modulo test, so the first send is on run 12, then
                    // 15, 18 and so on. If the send throws, the update check is skipped.
                    await SendAnalyticsDataAsync(data);
                    await CheckNewVersionAsync();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[LanvoRo Background Error]: {ex}");
            }
        }

        private async Task SendAnalyticsDataAsync(AnalyticsPayload data)
        {
            // With app A, command Export and version 1.0, the label sent is "A/ Export-1.0".
            string appNameCombined = data.AppName + "/ " + data.CommandName;

            var spreadSheetConnector = new SpreadSheetConnector(AppName, DllFolder);
            spreadSheetConnector.SendDataSheet(
                data.UserName,
                data.LoginUserId,
                data.RvtVersion,
                appNameCombined + "-" + data.AppVersion,
                data.Features,
                data.ReportError,
                data.DocPath,
                data.CountLanvoRo
            );
            // The send above is synchronous. This await only gives the method its async shape, so
            // the method finishes when SendDataSheet returns.
            await Task.CompletedTask;
        }

        private static async Task CheckNewVersionAsync()
        {
            // The update check runs only on a 2xx response. A timeout, a network error or any
            // other status counts as unavailable and skips the check.
            bool isWebAvailable = await IsWebsiteAvailableAsync(Instance.LanvoroWeb);
            if (isWebAvailable)
            {
                new CheckUpdate().CheckUpdateMt(Instance.AppId, Instance.VersionWeb, AssemVersion, Instance.AppWeb);
            }
        }

        private static async Task<bool> IsWebsiteAvailableAsync(string url)
        {
            try
            {
                using (HttpResponseMessage response = await _httpClient.GetAsync(url))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }

        // --- Persistence Logic ---

        private static void SaveUsageData()
        {
            try
            {
                // The flag is written back exactly as it was loaded, so saving the count never
                // clears it.
                var data = new UsageData
                {
                    DoNotShowAgain = _doNotShowAgain,
                    CountLanvoRo = _countLanvoRo
                };

                string jsonString = JsonConvert.SerializeObject(data, Formatting.Indented);

                // Ensure directory exists (Safety check)
                string directory = Path.GetDirectoryName(Instance.Paths.RateUsFilePath);
                // GetDirectoryName can return null or an empty string for a root or bare name, so
                // the folder is created only when there is one.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(Instance.Paths.RateUsFilePath, jsonString);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                // Fail silently
            }
        }

        private static void LoadUsageData()
        {
            try
            {
                if (!File.Exists(Instance.Paths.RateUsFilePath)) return;

                string jsonString = File.ReadAllText(Instance.Paths.RateUsFilePath);
                // A file containing JSON null deserializes to null and leaves both static values
                // unchanged.
                var data = JsonConvert.DeserializeObject<UsageData>(jsonString);

                if (data != null)
                {
                    _doNotShowAgain = data.DoNotShowAgain;
                    _countLanvoRo = data.CountLanvoRo;
                }
            }
            catch
            {
                // If read fails, reset to defaults
                _doNotShowAgain = false;
                _countLanvoRo = 0;
            }
        }
    }
}
