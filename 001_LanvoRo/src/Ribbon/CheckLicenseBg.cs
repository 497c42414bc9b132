using System;
using System.IO;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

using LanvoRo.LemonSqueezy;

namespace LanvoRo.Ribbon
{
    public class CheckLicenseBg
    {
        public static async Task BackgroundLicenseCheckAsync()
        {
            try
            {
                // ==========================================
                // 1. KIỂM TRA LEMON SQUEEZY (LICENSE)
                // ==========================================
                string licensePath = AppConfig.Instance.Paths.AppLicenseLsFilePath;
                bool isLemonSqueezyValid = false;

                if (File.Exists(licensePath))
                {
                    string savedJson = File.ReadAllText(licensePath);
                    var savedResult = JsonConvert.DeserializeObject<LsActivateResponse>(savedJson);

                    // Kiểm tra nếu license đã hết hạn thì xóa luôn file đi cho sạch
                    if (savedResult?.LicenseKey != null && savedResult.LicenseKey.ExpiresAt.HasValue)
                    {
                        if (savedResult.LicenseKey.ExpiresAt.Value < DateTime.UtcNow)
                        {
                            File.Delete(licensePath);
                        }
                        else
                        {
                            // Mặc định hợp lệ nếu tới đây
                            isLemonSqueezyValid = true;

                            string licenseKey = savedResult.LicenseKey?.Key;
                            string instanceId = savedResult.Instance?.Id;

                            if (!string.IsNullOrEmpty(licenseKey) && !string.IsNullOrEmpty(instanceId))
                            {
                                SilentValidateLemonSqueezyAsync(licenseKey, instanceId, licensePath);
                            }
                        }
                    }
                }

                // ==========================================
                // 2. KIỂM TRA HẠN DÙNG THỬ (TRIAL)
                // ==========================================
                string trialFilePath = AppConfig.Instance.Paths.LsTrialFilePath;

                if (File.Exists(trialFilePath))
                {
                    string savedJson = File.ReadAllText(trialFilePath);
                    var savedResult = JsonConvert.DeserializeObject<LsActivateResponse>(savedJson);

                    // Nếu lỗi file JSON -> Dọn dẹp tạo file rỗng
                    if (savedResult?.LicenseKey == null || !savedResult.LicenseKey.ExpiresAt.HasValue)
                    {
                        File.WriteAllText(trialFilePath, JsonConvert.SerializeObject(new LsActivateResponse()));
                        return; // Bỏ qua Autodesk nếu tạo file rỗng
                    }

                    // Tính thời gian còn lại
                    TimeSpan remainingTime = savedResult.LicenseKey.ExpiresAt.Value - DateTime.UtcNow;

                    // Nếu thời gian còn lại hơn 7 ngày
                    if (remainingTime.TotalDays > 7)
                    {
                        // File trial đã vô dụng -> Xóa nội dung đi cho sạch
                        File.WriteAllText(trialFilePath, JsonConvert.SerializeObject(new LsActivateResponse()));
                        return; // Chạy xong dọn dẹp thì bỏ qua Autodesk
                    }
                }

                // ==========================================
                // 3. KIỂM TRA AUTODESK (CHỈ KHI VẪN CHƯA CÓ QUYỀN)
                // ==========================================
                string adskFilePath = AppConfig.Instance.Paths.AutodeskLicFilePath;

                // Chỉ chạy lệnh Autodesk nếu Lemon Squeezy không hợp lệ
                if (!isLemonSqueezyValid && File.Exists(adskFilePath))
                {
                    try
                    {
                        string adskJson = File.ReadAllText(adskFilePath);
                        var adskData = JsonConvert.DeserializeObject<LanvoRo.LemonSqueezy.EntitlementResponse>(adskJson);

                        if (adskData != null && !string.IsNullOrEmpty(adskData.AppId) && !string.IsNullOrEmpty(adskData.UserId))
                        {
                            // Dùng thẳng AppId và UserId đã lưu trong máy của khách hàng để hỏi lại Server
                            await EntitlementAutodeskStore.CheckEntitlementAutodeskAsync(adskData.AppId, adskData.UserId);
                        }
                    }
                    catch { /* Silent man */ }
                }
            }
            catch (Exception) 
            { 
                // Silent Man: Bỏ qua mọi lỗi để không làm phiền khách hàng!
            }
        }

        // Hàm phụ trợ gọi ngầm API Lemon Squeezy
        private static async Task SilentValidateLemonSqueezyAsync(string licenseKey, string instanceId, string licensePath)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var values = new Dictionary<string, string>
                        {
                            { "license_key", licenseKey },
                            { "instance_id", instanceId }
                        };
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("https://api.lemonsqueezy.com/v1/licenses/validate", content);
                    string jsonResponse = await response.Content.ReadAsStringAsync();

                    var lsResult = JsonConvert.DeserializeObject<LsActivateResponse>(jsonResponse);
                    if (lsResult != null && lsResult.Valid)
                    {
                        // Ghi đè file cũ
                        File.WriteAllText(licensePath, jsonResponse);
                    }
                    else
                    {
                        // Xóa file nếu server báo Invalid
                        File.Delete(licensePath);
                    }
                }
            }
            catch { /* Silent */ }
        }
    }
}
