/*
 * Looks for a newer version of the add-in. The vendor's version list is a JSON array of entries
 * { "plugin": <app id>, "version": "1.2.0.0" }; when the entry of this app lists a higher version
 * than the one running, the user is told and offered the app's store page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Windows;
using LanvoRo.LanvoRoMessageBox;
using Newtonsoft.Json;

namespace LanvoRo.Update
{
    public class CheckUpdate
    {
        /// <summary>
        /// Runs on a background thread; the message box goes to the UI thread by itself. A list
        /// that cannot be read or parsed is only written to the debug output.
        /// </summary>
        public void CheckUpdateMt(string appId, string versionWeb, string assemVersion, string appWeb)
        {
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                string newVersion = NewerVersion(client.GetStringAsync(versionWeb).GetAwaiter().GetResult(), appId, assemVersion);
                if (newVersion == null) return;

                var answer = MyMsgBox.Show($"A new version {newVersion} is available (this is {assemVersion}).\nOpen the download page?",
                    "LanvoRo Notification!", MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (answer == MessageBoxResult.Yes)
                {
                    Process.Start(new ProcessStartInfo(appWeb) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// The version that the list gives for appId when it is higher than assemVersion, else
        /// null (also for a missing entry or a version that is no version number).
        /// </summary>
        internal static string NewerVersion(string versionListJson, string appId, string assemVersion)
        {
            var entry = JsonConvert.DeserializeObject<List<VersionInfo>>(versionListJson)?.FirstOrDefault(v => v.plugin == appId);
            if (entry == null || !Version.TryParse(entry.version, out Version listed) || !Version.TryParse(assemVersion, out Version running))
                return null;
            return listed > running ? entry.version : null;
        }
    }

    public class VersionInfo
    {
        public string plugin { get; set; }
        public string version { get; set; }
    }
}
