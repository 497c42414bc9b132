/*
 * Downloads a JSON price list from a vendor endpoint and returns the first entry whose plugin is
 * "PricingTable". It returns null when the list is null or has no such entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System.Net.Http;


using Newtonsoft.Json;


namespace LanvoRo.LicenseManager.PricingTableFolder
{
    public class CheckPrice
    {
        private string VersionWeb { get; } = @"https://vendor.example/wp-json/vendor/data/";


        public async Task<PriceInfo> CheckPriceInfo()
        {
            var updateInfos = await GetLatestVersionAsync();
            PriceInfo info = null;
            if (updateInfos != null)
            {
                foreach (PriceInfo updateInfo in updateInfos)
                {
                    // string.Equals(string) is ordinal and case-sensitive, so "pricingtable" would
                    // not match.
                    if (updateInfo.plugin.Equals("PricingTable"))
                    {
                        info = updateInfo;
                        break;
                    }
                }
            }
            return info;
        }
        private async Task<List<PriceInfo>> GetLatestVersionAsync()
        {
            using var client = new HttpClient();
            // GetStringAsync throws on a non-success status, and nothing here catches it, so the
            // exception reaches CheckPriceInfo's caller.
            var json = await client.GetStringAsync(VersionWeb);
            // A body of literal JSON null deserializes to null, which the check in CheckPriceInfo
            // handles.
            return JsonConvert.DeserializeObject<List<PriceInfo>>(json);
        }
    }
}
