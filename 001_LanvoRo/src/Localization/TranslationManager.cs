using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;

namespace LanvoRo.Localization
{
    /// <summary>
    /// Holds one language at a time. Until LoadLanguage fills it, Translate only returns fallbacks.
    /// </summary>
    public static class TranslationManager
    {
        // Lưu trữ bản dịch theo dạng: Key_Tên -> "Giá trị_Tên"
        private static readonly Dictionary<string, string> _currentDictionary = new();
        public static string Translate(string key, string defaultValue = "")
        {
            // An empty key returns defaultValue as it is, even when that is empty.
            if (string.IsNullOrEmpty(key)) return defaultValue;

            // Dịch nhanh từ Dictionary (đã được tải lên API lúc đầu)
            if (_currentDictionary.TryGetValue(key, out string value))
            {
                return value;
            }

            // Nội suy ngược từ Tiếng Anh mặc định (nếu lỗi tải ngôn ngữ, nó sẽ hiển thị tạm ngoặc vuông)
            return string.IsNullOrEmpty(defaultValue) ? $"[{key}]" : defaultValue;
        }

        // API gọi sao khi có sự kiện chuyển đổi ngôn ngữ trên UI
        public static void LoadLanguage(string languageCode)
        {
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;
            var assemblyDirectory = Path.GetDirectoryName(assemblyLocation) ?? string.Empty;

            string csvPath = Path.Combine(assemblyDirectory, "Languages.csv");
            // A missing file returns before the clear, so the previously loaded language stays.
            if (!File.Exists(csvPath))
            {
                LanvoRo.LanvoRoMessageBox.MyMsgBox.Show("Language file not found at:\n" + csvPath,
                                "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }


            // Làm sạch bộ nhớ đệm cũ
            _currentDictionary.Clear();


            // Đồng bộ đọc tất cả dòng (rất nhanh)
            string[] lines = File.ReadAllLines(csvPath);

            // The dictionary is already cleared at this point, so an empty file or an unknown
            // language code leaves every key on its fallback.
            if (lines.Length == 0) return;

            // Xử lý dòng tiêu đề (Header)
            string[] headers = lines[0].Split('|');

            // Tìm vị trí của ngôn ngữ cần lấy
            int targetCol = -1;
            // Column 0 holds the keys. Headers are matched trimmed and case-insensitively, e.g.
            // header "Key|en-US|vi-VN" with code "VI-vn" gives column 2.
            for (int i = 1; i < headers.Length; i++)
            {
                if (headers[i].Trim().Equals(languageCode, System.StringComparison.OrdinalIgnoreCase))
                {
                    targetCol = i;
                    break;
                }
            }

            // Nếu không tìm thấy ngôn ngữ (mã sai), dừng sớm
            if (targetCol == -1) return;

            // Đọc từng dòng và đưa vào bộ nhớ Dictionary
            for (int i = 1; i < lines.Length; i++)
            {
                // Keys starting with // or # can never be loaded, because such lines count as
                // comments.
                string line = lines[i].Trim();

                // Đảm bảo phải bỏ qua dòng rỗng và dòng ghi chú bắt đầu bằng // hay #
                if (string.IsNullOrEmpty(line) || line.StartsWith("//") || line.StartsWith("#"))
                    continue;

                // There is no quoting, so a value cannot contain '|'. Rows with too few columns
                // are skipped, and their keys fall back.
                string[] parts = line.Split('|');

                // Đảm bảo dòng có đủ độ dài số cột và chứa từ khóa Key
                if (parts.Length > targetCol)
                {
                    string key = parts[0].Trim();
                    // Thay thế \n bằng ký tự xuống dòng thực tế
                    string trueValue = parts[targetCol].Trim().Replace("\\n", "\n");

                    if (!string.IsNullOrEmpty(key))
                    {
                        // For a duplicate key, the last row wins.
                        _currentDictionary[key] = trueValue;
                    }
                }
            }
        }

    }
}
