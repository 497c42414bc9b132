/*
 * Start-up refresh of the saved licence and trial files. Each saved key is looked up on the licence
 * server; when the server answers that it does not know the key (status 404), the saved licence is
 * marked deactivated, so the next check refuses it. Without a connection, on any other reply, or
 * when the server still holds the licence, the file stays as it is. Nothing here can make a
 * licence valid.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LicenseManagerForRvt.Helpers
{
    public static class RetrieveLic
    {
        public static async Task InitializeAsync(string licPath, string trialPath)
        {
            await RefreshAsync(licPath);
            await RefreshAsync(trialPath);
        }

        private static async Task RefreshAsync(string path)
        {
            try
            {
                if (!File.Exists(path)) return;

                var saved = JsonConvert.DeserializeObject<LicenseInfo>(EncryptHelper.DecryptFileToString(path));
                if (string.IsNullOrEmpty(saved?.licenseKey) || !string.IsNullOrEmpty(saved.activationData?.deactivated_at)) return;

                var (license, json) = await new LicenseApiService().GetLicenseAsync(saved.licenseKey);
                if (license != null || (int?)JObject.Parse(json)["data"]?["status"] != 404) return;

                saved.activationData ??= new ActivationData();
                saved.activationData.deactivated_at = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                File.WriteAllText(path, EncryptHelper.EncryptString(JsonConvert.SerializeObject(saved, Formatting.Indented)));
            }
            catch (Exception)
            {
                // Offline or unreadable: the saved file decides, as before.
            }
        }
    }
}
