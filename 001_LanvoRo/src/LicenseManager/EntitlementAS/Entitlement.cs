/*
 * Asks the store's entitlement web service whether a user holds an app and stores the parsed JSON
 * reply, encrypted, at a license path. A blocking variant and an async variant share one
 * HttpClient and the file writer. Both return false on a non-success status, a null reply or any
 * exception. CheckLanvoRoLicense separately hands a license path and a trial path to
 * LicenseInitializer.
 */
using LicenseManagerForRvt.Helpers;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanvoRo.LicenseManager.EntitlementAS
{
    public class EntitlementResponse
    {
        public string UserId { get; set; }
        public string AppId { get; set; }
        public bool IsValid { get; set; }
        public string Message { get; set; }
    }

    public static class EntitlementAutodeskStore
    {
        /// <summary>
        /// One client instance is reused by every request from both check methods.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        private const string BaseUrl = "https://apps.autodesk.com/";
        private const string ResourcePath = "webservices/checkentitlement";

        /// <summary>
        /// Returns true only when the reply parses and reports IsValid, and only then writes the
        /// license file to licPath.
        /// </summary>
        public static bool CheckEntitlementAutodesk(string appId,string userId, string licPath)
        {
            try
            {
                string url = $"{BaseUrl}/{ResourcePath}?userid={userId}&appid={appId}";
                // Blocks the calling thread until the response arrives, as the body read below
                // also does.
                using var response = _httpClient.GetAsync(url).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode) return false;

                string jsonContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                var entitlement = JsonConvert.DeserializeObject<EntitlementResponse>(jsonContent);

                if (entitlement != null && entitlement.IsValid)
                {
                    WriteAutodeskLicenseFile(entitlement, licPath);
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the blocking variant, this writes any non-null reply, valid or not, to the
        /// configured path and then returns its IsValid flag. It also sends the exception message
        /// to debug output.
        /// </summary>
        public static async Task<bool> CheckEntitlementAutodeskAsync(string appId,  string userId)
        {
            try
            {
                string requestUrl = $"{BaseUrl}/{ResourcePath}?userid={userId}&appid={appId}";
                var response = await _httpClient.GetAsync(requestUrl);
                
                if (!response.IsSuccessStatusCode) return false;

                var jsonContent = await response.Content.ReadAsStringAsync();
                var entitlementResponse = JsonConvert.DeserializeObject<EntitlementResponse>(jsonContent);
                
                if (entitlementResponse == null)
                    return false;

                WriteAutodeskLicenseFile(entitlementResponse, AppConfig.Instance.Paths.AutodeskLicFilePath);
                return entitlementResponse.IsValid;
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Serializes the reply as indented JSON, creates the parent folder if it is missing, and
        /// writes the encrypted text. Any exception is discarded, so a failed write never changes a
        /// caller's result.
        /// </summary>
        private static void WriteAutodeskLicenseFile(EntitlementResponse entitlementResponse,string path)
        {
            try
            {
                string jsonString = JsonConvert.SerializeObject(entitlementResponse, Formatting.Indented);

                var directory = System.IO.Path.GetDirectoryName(path);
                // A bare file name yields an empty directory, so no folder is created.
                if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }

                System.IO.File.WriteAllText(path, EncryptHelper.EncryptString(jsonString));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the add-in's own license and trial initialization for the given paths.
        /// </summary>
        public static async Task CheckLanvoRoLicense(string licPath,string trialPath)
        {
            LicenseInitializer licenseInitializer = new LicenseInitializer(licPath,trialPath);
            await licenseInitializer.InitializeLicenseAsync();
        }
    }
}
