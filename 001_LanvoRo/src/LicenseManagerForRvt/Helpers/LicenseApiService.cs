/*
 * Client of the vendor's licence server on AppConfig.LanvoroWeb. The code names no routes beyond
 * that base: wp-json/lmfwc/v2 and the routes below it are placeholders. Replies are JSON:
 * {"success": true, "data": {...licence}} on success, {"code", "message", "data": {"status"}} or
 * {"data": {"errors": {...}}} on a refusal.
 * The server decides every licence: a refusal or no connection gives no licence.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using LanvoRo;
using Newtonsoft.Json.Linq;

namespace LicenseManagerForRvt.Helpers
{
    public class LicenseApiService
    {
        private const string ApiVersion = "v2";

        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        private static string ApiUrl => AppConfig.Instance.LanvoroWeb + "wp-json/lmfwc/" + ApiVersion + "/";

        /// <summary>
        /// Asks whether the server answers and, for a non-empty key, whether it knows that key.
        /// Never throws: a failure comes back as false with the reason.
        /// </summary>
        public async Task<(bool success, string message, string apiVersion)> PingAsync(string key)
        {
            try
            {
                string url = string.IsNullOrEmpty(key) ? ApiUrl : ApiUrl + "licenses/validate/" + Uri.EscapeDataString(key);
                using var response = await HttpClient.GetAsync(url);
                string json = await response.Content.ReadAsStringAsync();
                return response.IsSuccessStatusCode
                    ? (true, string.Empty, ApiVersion)
                    : (false, "❌ " + ReadMessage(json, response.ReasonPhrase), ApiVersion);
            }
            catch (Exception ex)
            {
                return (false, "⚠️ Cannot reach the license server: " + ex.Message, ApiVersion);
            }
        }

        /// <summary>Asks the server for a new trial key for this app; false when none is given.</summary>
        public async Task<(bool ok, string key)> GenerateTrialAsync()
        {
            try
            {
                var (license, _) = await SendAsync(HttpMethod.Post, "licenses/trial?product=" + Uri.EscapeDataString(AppConfig.Instance.AppId));
                return string.IsNullOrEmpty(license?.licenseKey) ? (false, null) : (true, license.licenseKey);
            }
            catch (Exception)
            {
                return (false, null);
            }
        }

        /// <summary>Activates the key for this instance (machine); the licence with its activation, or null.</summary>
        public Task<(LicenseInfo? license, string json)> ActivateLicenseAsync(string key, string instance)
        {
            return SendAsync(HttpMethod.Get, "licenses/activate/" + Uri.EscapeDataString(key) + "?label=" + Uri.EscapeDataString(instance));
        }

        /// <summary>Withdraws the key's oldest activation, so the key can be activated on another machine.</summary>
        public Task<(LicenseInfo? license, string json)> DeactivateLicenseAsync(string key)
        {
            return SendAsync(HttpMethod.Get, "licenses/deactivate/" + Uri.EscapeDataString(key));
        }

        /// <summary>The licence as the server holds it now.</summary>
        public Task<(LicenseInfo? license, string json)> GetLicenseAsync(string key)
        {
            return SendAsync(HttpMethod.Get, "licenses/" + Uri.EscapeDataString(key));
        }

        /// <summary>
        /// Sends one request and returns the reply's licence when the server reports success, plus
        /// the raw reply. A connection failure throws.
        /// </summary>
        private static async Task<(LicenseInfo? license, string json)> SendAsync(HttpMethod method, string path)
        {
            using var response = await HttpClient.SendAsync(new HttpRequestMessage(method, ApiUrl + path));
            string json = await response.Content.ReadAsStringAsync();
            try
            {
                JObject reply = JObject.Parse(json);
                if (response.IsSuccessStatusCode && (bool?)reply["success"] == true && reply["data"] is JObject data)
                {
                    return (data.ToObject<LicenseInfo>(), json);
                }
            }
            catch (Exception)
            {
                // Not JSON: a refusal like any other.
            }

            return (null, json);
        }

        private static string ReadMessage(string json, string defaultMessage)
        {
            try
            {
                return (string)JObject.Parse(json)["message"] ?? defaultMessage;
            }
            catch (Exception)
            {
                return defaultMessage;
            }
        }
    }
}
