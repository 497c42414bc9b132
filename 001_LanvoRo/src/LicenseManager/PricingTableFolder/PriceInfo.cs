/*
 * Holds one price-list entry as Json.NET deserializes it by property name. The prices and the
 * status are kept as the strings that were received.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using System.Net.Http;
using Newtonsoft.Json;

namespace LanvoRo.LicenseManager.PricingTableFolder
{
    public class PriceInfo
    {
        public string plugin { get; set; }
        public string oneUser { get; set; }
        public string threeUsers { get; set; }
        public string fifteenUsers { get; set; }
        public string status { get; set; }
    }
}
