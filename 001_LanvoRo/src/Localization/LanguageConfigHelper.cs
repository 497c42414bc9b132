/*
 * Stores the chosen UI language code in a JSON file at the configured language path. SaveLanguage
 * writes it and reports whether that worked; LoadLanguage reads it back.
 */
using LanvoRo.LanvoRoMessageBox;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;

namespace LanvoRo.Localization
{
    public class LanguageSettings
    {
        public string SelectedLanguage { get; set; } = "en-US";
    }

    public static class LanguageConfigHelper
    {
        // Lưu ngôn ngữ vào file Json
        public static bool SaveLanguage(string language)
        {
            // A failure is shown and false returned, so the caller knows the language was not
            // saved.
            try
            {
                string filePath = AppConfig.Instance.Paths.LanguageFilePath;
                string? directory = Path.GetDirectoryName(filePath);

                // GetDirectoryName gives null or empty for a root path or a bare file name; in
                // that case no folder is made.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var settings = new LanguageSettings { SelectedLanguage = language };
                string json = JsonConvert.SerializeObject(settings, Formatting.Indented);

                // The whole file is replaced each time, so only the latest language is kept.
                File.WriteAllText(filePath, json);
                return true;
            }
            catch (Exception ex)
            {
                MyMsgBox.Show(ex.Message, "LanvoRo Notification!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
        }

        public static string LoadLanguage()
        {
            try
            {
                string filePath = AppConfig.Instance.Paths.LanguageFilePath;
                // A missing file gives an empty string rather than "en-US", so callers can tell
                // that no language was ever saved.
                if (!File.Exists(filePath)) return string.Empty;

                string json = File.ReadAllText(filePath);
                var settings = JsonConvert.DeserializeObject<LanguageSettings>(json);

                // An empty file or a JSON null deserializes to null, and an explicit null
                // SelectedLanguage is also null; both fall back to "en-US".
                return settings?.SelectedLanguage ?? "en-US";
            }
            catch (Exception ex)
            {
                // Unlike SaveLanguage, a read or parse error shows no dialog; it only goes to
                // debug output and gives the same empty result as a missing file.
                Debug.WriteLine("Lỗi Load JSON: " + ex.Message);
                return string.Empty;
            }
        }
    }
}
