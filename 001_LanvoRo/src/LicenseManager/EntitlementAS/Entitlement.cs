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
        private static readonly HttpClient _httpClient = new HttpClient();
        private const string BaseUrl = "https://apps.autodesk.com/";
        private const string ResourcePath = "webservices/checkentitlement";

        public static bool CheckEntitlementAutodesk(string appId,string userId, string licPath)
        {
            try
            {
                string url = $"{BaseUrl}/{ResourcePath}?userid={userId}&appid={appId}";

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

        private static void WriteAutodeskLicenseFile(EntitlementResponse entitlementResponse,string path)
        {
            try
            {
                string jsonString = JsonConvert.SerializeObject(entitlementResponse, Formatting.Indented);

                var directory = System.IO.Path.GetDirectoryName(path);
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

        public static async Task CheckLanvoRoLicense(string licPath,string trialPath)
        {
            LicenseInitializer licenseInitializer = new LicenseInitializer(licPath,trialPath);
            await licenseInitializer.InitializeLicenseAsync();
        }
    }
}
