/*
 * Works out the licence state from encrypted JSON files on disk. CheckLicAsync tries the store
 * licence first and falls back to the LanvoRo licence and trial files only when that check fails.
 * The store check decrypts its file and confirms the entitlement by app and user ID, while
 * ReadAutodeskStoreLic just returns the stored IsValid flag. ReadLanvoRoLic returns a flag, the
 * parsed licence and a translated message. Every failure, whether a missing file, a decryption
 * error or a parse error, yields false rather than an exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Diagnostics;
using LanvoRo.Localization;
using LanvoRo.LicenseManager.EntitlementAS;
using LicenseManagerForRvt.Helpers;
namespace LanvoRo.LicenseManager
{
    public static class ReadLicHelper
    {
        public static async Task CheckLicAsync()
        {
            // With ConfigureAwait(false), the code after this await may run off the UI thread, so
            // nothing after it may touch WPF objects.
            bool success = await CheckAutodeskStoreLic(AppConfig.Instance.Paths.AutodeskLicFilePath).ConfigureAwait(false);
            if (!success)
            {
                await EntitlementAutodeskStore.CheckLanvoRoLicense(AppConfig.Instance.Paths.AppLicenseFilePath, AppConfig.Instance.Paths.TrialFilePath).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The await sits inside the try, so an exception from the entitlement check also becomes
        /// false, like a missing file or null JSON.
        /// </summary>
        public static async Task<bool> CheckAutodeskStoreLic(string licenseFilePath)
        {
            try
            {
                if (!File.Exists(licenseFilePath)) return false;

                // Đọc nội dung mã hóa
                string readLic = EncryptHelper.DecryptFileToString(licenseFilePath);
                var licInfo = JsonConvert.DeserializeObject<EntitlementResponse>(readLic);
                if (licInfo != null)
                    return await EntitlementAutodeskStore.CheckEntitlementAutodeskAsync(licInfo.AppId, licInfo.UserId);
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes no entitlement call and is synchronous; the result is only the IsValid value saved
        /// in the file.
        /// </summary>
        public static bool ReadAutodeskStoreLic(string licenseFilePath)
        {
            try
            {
                if (!File.Exists(licenseFilePath)) return false;

                // Đọc nội dung mã hóa
                string readLic = EncryptHelper.DecryptFileToString(licenseFilePath);
                var licInfo = JsonConvert.DeserializeObject<EntitlementResponse>(readLic);
                if (licInfo != null)
                    return licInfo.IsValid;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing file and any exception both report "expired" with a null licence, so the
        /// message alone can't tell them apart.
        /// </summary>
        public static (bool, LicenseInfo) ReadLanvoRoLic(string licenseFilePath, out string message)
        {
            try
            {
                if (!File.Exists(licenseFilePath))
                {
                    message = TranslationManager.Translate("Msg_LicenseExpired", "License has expired!");
                    return (false, null);
                }

                // Đọc nội dung mã hóa
                string readLic = EncryptHelper.DecryptFileToString(licenseFilePath);

                var licInfo = JsonConvert.DeserializeObject<LicenseInfo>(readLic);
                if(licInfo != null && !string.IsNullOrEmpty(licInfo.licenseKey))
                {
                    // Deactivation is checked before expiry, so a deactivated licence fails even
                    // when expiresAt is in the future. If activationData is null, this access
                    // throws and the catch reports expired.
                    if (!string.IsNullOrEmpty(licInfo.activationData.deactivated_at))
                    {
                        message = TranslationManager.Translate("Msg_LicenseDeactivated", "License is deactivated!");
                        return (false, licInfo);
                    }

                    // Parsing uses the current culture and compares against local time. Because
                    // the test is a strict >, an expiry equal to now counts as expired.
                    if (DateTime.TryParse(licInfo.expiresAt, out DateTime expireDate))
                    {
                        if (expireDate > DateTime.Now)
                        {
                            message = TranslationManager.Translate("Msg_LicenseActive", "License is active!");
                            return (true, licInfo);
                        }
                        else
                        {
                            message = TranslationManager.Translate("Msg_LicenseExpired", "License has expired!");
                            return (false, licInfo);
                        }
                    }
                    // An expiresAt that is missing or can't be parsed falls through to here and
                    // counts as active.
                    message = TranslationManager.Translate("Msg_LicenseActive", "License is active!");
                    return (true, licInfo);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            // Also reached when the JSON is null or licenseKey is empty.
            message = TranslationManager.Translate("Msg_LicenseExpired", "License has expired!");
            return (false, null);
        }
    }
}
