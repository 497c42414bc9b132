/*
 * Sends one usage record, a row of the vendor's usage sheet, as JSON to the vendor site (the
 * address under it is a placeholder: the code names none). The send is synchronous and throws
 * when the site cannot be reached or refuses the row, so that the caller skips what follows it.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace LanvoRo.Auth
{
    public class SpreadSheetConnector
    {
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly string _appName;
        private readonly string _dllFolder;

        /// <summary>
        /// The app name picks the sheet the row goes to; the add-in folder goes with the row.
        /// </summary>
        public SpreadSheetConnector(string appName, string dllFolder)
        {
            _appName = appName;
            _dllFolder = dllFolder;
        }

        private static string SheetUrl => AppConfig.Instance.LanvoroWeb + "wp-json/lanvoro/usage/";

        public void SendDataSheet(string userName, string loginUserId, string rvtVersion, string appNameVersion,
            string features, string reportError, string docPath, int count)
        {
            string row = JsonConvert.SerializeObject(new
            {
                Sheet = _appName,
                Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                UserName = userName,
                LoginUserId = loginUserId,
                RvtVersion = rvtVersion,
                App = appNameVersion,
                Features = features,
                ReportError = reportError,
                DocPath = docPath,
                Count = count,
                AddinFolder = _dllFolder
            });
            using var content = new StringContent(row, Encoding.UTF8, "application/json");
            using HttpResponseMessage response = _httpClient.PostAsync(SheetUrl, content).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
        }
    }
}
