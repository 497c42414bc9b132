using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanvoRo.LemonSqueezy
{
    public static class EntitlementAutodeskStore
    {
        private const string BaseUrl = "https://apps.autodesk.com/";
        private const string ResourcePath = "webservices/checkentitlement";

        // Khởi tạo HttpClient tái sử dụng
        private static readonly HttpClient _httpClient = new HttpClient();

        public static bool CheckEntitlementAutodesk(string appId, string userId, string licPath)
        {
            try
            {
                // Ghép chuỗi URL 
                string requestUrl = $"{BaseUrl}/{ResourcePath}?userid={userId}&appid={appId}";

                // Thực hiện GET request (Dùng .GetAwaiter().GetResult() thay vì await nếu không được dùng Async)
                HttpResponseMessage response = _httpClient.GetAsync(requestUrl).GetAwaiter().GetResult();

                if (!response.IsSuccessStatusCode) return false;
                string jsonContent = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                // Deserialize JSON trả về sang Class EntitlementResponse
                EntitlementResponse entitlementResponse = JsonConvert.DeserializeObject<EntitlementResponse>(jsonContent);

                // Trả về true nếu IsValid == true 
                if (entitlementResponse != null && entitlementResponse.IsValid)
                {
                    WriteAutodeskLicenseFile(entitlementResponse, licPath);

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
        /// Kiểm tra quyền truy cập ứng dụng trên Autodesk App Store.
        /// </summary>
        public static async Task<bool> CheckEntitlementAutodeskAsync(string appId, string userId)
        {
            try
            {
                string requestUrl = $"{BaseUrl}/{ResourcePath}?userid={userId}&appid={appId}";
                var response = await _httpClient.GetAsync(requestUrl);
                if (!response.IsSuccessStatusCode) return false;

                string jsonContent = await response.Content.ReadAsStringAsync();
                var entitlementResponse = JsonConvert.DeserializeObject<EntitlementResponse>(jsonContent);
                if (entitlementResponse == null)
                {
                    WriteAutodeskLicenseFile(new EntitlementResponse(), AppConfig.Instance.Paths.AutodeskLicFilePath);
                    return false;
                }

                WriteAutodeskLicenseFile(entitlementResponse, AppConfig.Instance.Paths.AutodeskLicFilePath);
                return entitlementResponse.IsValid;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Tạo file LIC dựa trên kết quả từ Autodesk Entitlement.
        /// </summary>
        public static void WriteAutodeskLicenseFile(EntitlementResponse entitlementResponse, string path)
        {
            try
            {
                // Chuyển object về chuỗi JSON để lưu vào file
                string jsonContent = JsonConvert.SerializeObject(entitlementResponse, Newtonsoft.Json.Formatting.Indented);

                // Ghi đè file LIC
                string directory = System.IO.Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }
                System.IO.File.WriteAllText(path, jsonContent);
            }
            catch { }
        }
    }

    public class EntitlementResponse
    {
        public string UserId { get; set; }
        public string AppId { get; set; }
        public bool IsValid { get; set; }
        public string Message { get; set; }
    }
}
