using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace LanvoRo.LemonSqueezy.PricingTableFolder
{
    /// <summary>
    /// The CheckPrice class retrieves the current pricing information of the plugin from the vendor website.
    /// </summary>
    public class CheckPrice
    {
        #region URL
        /// <summary>
        /// Endpoint returning a JSON array of PriceInfo entries for several plugins.
        /// </summary>
        private string VersionWeb { get; } =
            @"https://pluginvendor.example/wp-json/vendor/data/";
        #endregion
        #region Check Price
        /// <summary>
        /// Asynchronously retrieves the pricing information of the pricing table entry.
        /// </summary>
        /// <returns>Task<see cref="PriceInfo"/> containing the pricing information, or <c>null</c> if no matching entry exists.</returns>
        public async Task<PriceInfo> CheckPriceInfo()
        {
            // Network or HTTP errors from the download are not caught here; they propagate to the
            // caller.
            var updateInfos = await GetLatestVersionAsync();

            PriceInfo info = null;

            // Deserializing the JSON literal null yields a null list, which this check turns into
            // a null result.
            if (updateInfos != null)
            {
                foreach (var updateInfo in updateInfos)
                {
                    // Only the first entry whose plugin is exactly "PricingTableLs"
                    // (case-sensitive) is used. An entry with a null plugin would throw here.
                    if (updateInfo.plugin.Equals("PricingTableLs"))
                    {
                        info = updateInfo;
                        break;
                    }
                }
            }

            return info;
        }
        #endregion
        #region Public(OnlyPlugin)
        /// <summary>
        /// Asynchronously gets the pricing information from a remote JSON file.
        /// </summary>
        /// <returns>A Task representing the asynchronous operation that returns a <see cref="List{PriceInfo}"/> containing the pricing entries.</returns>
        private async Task<List<PriceInfo>> GetLatestVersionAsync()
        {
            // A new HttpClient per call, disposed afterwards; it has no timeout set beyond the
            // HttpClient default.
            using (HttpClient client = new HttpClient())
            {
                var json = await client.GetStringAsync(VersionWeb);
                // Property names in PriceInfo must match the JSON keys for values to be filled;
                // unmatched keys are ignored and missing ones stay null.
                return JsonConvert.DeserializeObject<List<PriceInfo>>(json);
            }
        }
        #endregion
    }

    #region PriceInfo
    /// <summary>
    /// This class represents pricing information of the plugin.
    /// </summary>
    public class PriceInfo
    {
        /// <summary>
        /// Plugins name.
        /// </summary>
        public string plugin { get; set; }
        /// <summary>
        /// 1 Users
        /// </summary>
        public string oneUser { get; set; }
        /// <summary>
        /// 3 Users
        /// </summary>
        public string threeUsers { get; set; }
        /// <summary>
        /// 10 Users
        /// </summary>
        public string tenUsers { get; set; }
        /// <summary>
        /// Status
        /// </summary>
        public string status { get; set; }
    }
    #endregion
}
