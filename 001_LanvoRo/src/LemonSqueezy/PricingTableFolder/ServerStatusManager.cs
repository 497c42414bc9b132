using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanvoRo.LemonSqueezy.PricingTableFolder
{
    /// <summary>
    /// A static class to manage server status checks (e.g., vendor website availability).
    /// </summary>
    public static class ServerStatusManager
    {
        /// <summary>
        /// Gets a value indicating whether the LANVORO server is currently online/reachable.
        /// </summary>
        public static bool IsMlabOnline { get; private set; } = true;

        /// <summary>
        /// Checks the connection to the vendor website asynchronously and updates the IsMlabOnline property.
        /// </summary>
        public static async Task CheckConnectionAsync()
        {
            // Any failure here is caught below, so callers that discard the task never see an
            // exception.
            try
            {
                using (var client = new HttpClient())
                {
                    // Set a short timeout to avoid hanging the UI
                    client.Timeout = TimeSpan.FromSeconds(5);
                    
                    // Send a HEAD request to the root URL to check connectivity without downloading data
                    var request = new HttpRequestMessage(HttpMethod.Head, "https://pluginvendor.example");
                    var response = await client.SendAsync(request);
                    
                    // A reply with a non-success status, such as 404 or 500, also counts as
                    // offline.
                    IsMlabOnline = response.IsSuccessStatusCode;
                }
            }
            catch
            {
                // If any exception occurs (timeout, no internet, DNS error), consider it offline
                IsMlabOnline = false;
            }
        }
    }
}
