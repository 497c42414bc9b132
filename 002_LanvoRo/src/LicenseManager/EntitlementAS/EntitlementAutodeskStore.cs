/*
 * Asks the store's entitlement web service whether a user holds an app and stores the parsed JSON
 * reply, encrypted, at a license path. A blocking variant and an async variant share one
 * HttpClient and the file writer. Both return false on a non-success status, a null reply or any
 * exception. CheckLanvoRoLicense separately hands a license path and a trial path to
 * LicenseInitializer.
 */
using LicenseManagerForRvt.Helpers;
using Newtonsoft.Json;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanvoRo.LicenseManager.EntitlementAS
{
    public static class EntitlementAutodeskStore
    {
        private const string BaseUrl = "https://apps.autodesk.com/";
        private const string ResourcePath = "webservices/checkentitlement";
        /// <summary>
        /// One client instance is reused by every request from both check methods.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// Returns true only when the reply parses and reports IsValid, and only then writes the
        /// license file to licPath.
        /// </summary>
        public static bool CheckEntitlementAutodesk(string appId, string userId, string licPath)
        {
            try
            {
                var requestUrl = $"{BaseUrl}/{ResourcePath}?userid={userId}&appid={appId}";
                // Blocks the calling thread until the response arrives, as the body read below
                // also does.
                var response = _httpClient.GetAsync(requestUrl).GetAwaiter().GetResult();

                if (!response.IsSuccessStatusCode)
                    return false;

                var jsonContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                var entitlementResponse = JsonConvert.DeserializeObject<EntitlementResponse>(jsonContent);

                if (entitlementResponse != null && entitlementResponse.IsValid)
                {
                    WriteAutodeskLicenseFile(entitlementResponse, licPath);
                    return true;
                }

                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Unlike the blocking variant, this writes any non-null reply, valid or not, to the
        /// configured path and then returns its IsValid flag. It also sends the exception message
        /// to debug output.
        /// </summary>
        public static async Task<bool> CheckEntitlementAutodeskAsync(string appId, string userId)
        {
            try
            {
                var requestUrl = $"{BaseUrl}/{ResourcePath}?userid={userId}&appid={appId}";
                var response = await _httpClient.GetAsync(requestUrl);

                if (!response.IsSuccessStatusCode)
                    return false;

                var jsonContent = await response.Content.ReadAsStringAsync();
                var entitlementResponse = JsonConvert.DeserializeObject<EntitlementResponse>(jsonContent);

                if (entitlementResponse == null)
                    return false;

                WriteAutodeskLicenseFile(entitlementResponse, AppConfig.Instance.Paths.AutodeskLicFilePath);

                return entitlementResponse.IsValid;
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Serializes the reply as indented JSON, creates the parent folder if it is missing, and
        /// writes the encrypted text. Any exception is discarded, so a failed write never changes a
        /// caller's result.
        /// </summary>
        private static void WriteAutodeskLicenseFile(EntitlementResponse entitlementResponse, string path)
        {
            try
            {
                var fileContent = JsonConvert.SerializeObject(entitlementResponse, Formatting.Indented);
                string root = Path.GetDirectoryName(path);
                // A bare file name yields an empty directory, so no folder is created.
                if (!string.IsNullOrEmpty(root) && !Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }
                File.WriteAllText(path, EncryptHelper.EncryptString(fileContent));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the add-in's own license and trial initialization for the given paths.
        /// </summary>
        public static async Task CheckLanvoRoLicense(string licPath, string trialPath)
        {
            var licenseInitializer = new LicenseInitializer(licPath, trialPath);
            await licenseInitializer.InitializeLicenseAsync();
        }
    }
}
