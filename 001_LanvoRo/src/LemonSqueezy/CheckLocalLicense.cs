/*
 * Decides whether any license lets the user in by trying, in order, the stored LanvoRo license
 * file, the trial license file and the Autodesk Store entitlement, stopping at the first that
 * passes. Both LanvoRo files go through one JSON reader, which also reports whether a key was
 * found but is past its expiry. The Autodesk check reads a cached result file and asks the online
 * service only when that file does not pass. When nothing passes, the expiry flag from the LanvoRo
 * file decides which dialog is shown.
 */
using System;
using Autodesk.AutoCAD.Windows;
using Newtonsoft.Json;
using System.Diagnostics;

namespace LanvoRo.LemonSqueezy
{
    public class CheckLocalLicense
    {
        public static bool CheckLicenseAndLogin()
        {
            // Only the first check sets this flag. The trial check keeps its own flag, so an
            // expired trial on its own leads to the login dialog, not the license manager.
            bool isExpires = false;
            // 1. Thử đọc license LanvoRo
            if (IsLanvoRoLicenseValid(ref isExpires)) return true;

            // 2. Thử đọc license trial
            if (IsTrialLicenseValid()) return true;

            // 3. Thử đọc license Autodesk Store
            if (IsAutodeskEntitlementValid()) return true;

            // 4 Nếu không có cái nào hợp lệ -> Show UI
            if (isExpires)
            {
                // An expired LanvoRo key opens the license manager. Any other failure, including a
                // missing or unreadable file, opens the login dialog. False is returned after
                // either dialog closes.
                new LicenseManagerLs().ShowDialog();
            }
            else
            {
                ShowLoginDialog();
            }
            return false;
        }

        private static bool IsLanvoRoLicenseValid(ref bool isExpires)
        {
            bool IsValid = ReadLanvoRoLic(AppConfig.Instance.Paths.AppLicenseLsFilePath, ref isExpires);
            if (IsValid) return true;
            return false;
        }

        private static bool IsTrialLicenseValid()
        {
            bool isExpires = false;
            bool IsValid = ReadLanvoRoLic(AppConfig.Instance.Paths.LsTrialFilePath, ref isExpires);
            if (IsValid) return true;
            return false;
        }

        private static bool IsAutodeskEntitlementValid()
        {
            // 1. Check file LIC Autodesk truoc (neu co internet)
            bool IsValid = ReadAutodeskStoreLic(AppConfig.Instance.Paths.AutodeskLicFilePath);

            if (IsValid)
            {
                return true;
            }
            else
            {
                // Reached only when the cached file is absent, unreadable or not valid. This is a
                // blocking web request with the logged-in user id, and on success it rewrites the
                // same file so the next check can pass offline.
                bool IsCheckEnt = EntitlementAutodeskStore.CheckEntitlementAutodesk("YOUR_AUTODESK_APP_ID", AuthServiceLs.LoginUserId, AppConfig.Instance.Paths.AutodeskLicFilePath);
                return IsCheckEnt;
            }
        }

        private static void ShowLoginDialog()
        {
            LoginDialogueLs login = new LoginDialogueLs();
            login.ShowDialog();
        }

        private static bool ReadAutodeskStoreLic(string licenseFilePath)
        {
            try
            {
                if (!System.IO.File.Exists(licenseFilePath)) return false;

                string json = System.IO.File.ReadAllText(licenseFilePath);
                var EntitlementResponse = JsonConvert.DeserializeObject<EntitlementResponse>(json);
                if (EntitlementResponse != null)
                {
                    return EntitlementResponse.IsValid;
                }

                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Lỗi đọc file Autodesk offline: " + ex.Message);
                return false;
            }
        }

        private static bool ReadLanvoRoLic(string licenseFilePath, ref bool isExpires)
        {
            try
            {
                isExpires = false;
                if (!System.IO.File.Exists(licenseFilePath))
                {
                    return false;
                }

                string json = System.IO.File.ReadAllText(licenseFilePath);
                var licData = JsonConvert.DeserializeObject<LsActivateResponse>(json);

                // Both a parsed object and a non-null key are required. An ExpiresAt of null
                // counts as a license with no end date.
                if (licData != null && licData.LicenseKey?.Key != null)
                {
                    // Kiểm tra thêm hạn sử dụng (nếu Lemon có lưu expires_at)
                    if (licData.LicenseKey != null && licData.LicenseKey.ExpiresAt != null)
                    {
                        if (licData.LicenseKey.ExpiresAt.Value < DateTime.UtcNow)
                        {
                            isExpires = true;
                            return false; // Hết hạn
                        }
                    }
                    return true; // Có key và có hạn sử dụng hoặc vinh viễn
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Lỗi đọc file LanvoRo offline: " + ex.Message);
            }
            return false;
        }
    }
}
