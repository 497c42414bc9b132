/*
 * Shows an error of the Revit add-in: its message, the full details under an expander, and a
 * button that opens the log folder where Logger wrote it. The message and details are static, set
 * by ShowError before the window is built.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace LanvoRo.SendError
{
    public partial class ErrorWindow : Window
    {
        public static string ErrorMessage { get; set; } = string.Empty;

        public static string ErrorMessageDetail { get; set; } = string.Empty;

        private readonly string _logPath;

        /// <summary>
        /// The add-in's name, version and folder head the details, so a copied report says where
        /// the error came from.
        /// </summary>
        public ErrorWindow(string appName, string version, string dllFolder, string logPath)
        {
            InitializeComponent();
            Icon = AppConfig.Instance.IconWindow;
            _logPath = logPath;
            Title = $"{appName} - VER: {version}";
            TxtMessage.Text = ErrorMessage;
            TxtDetail.Text = $"{appName} {version}\n{dllFolder}\n\n{ErrorMessageDetail}";
        }

        private void BtnOpenLog_Click(object sender, RoutedEventArgs e)
        {
            Directory.CreateDirectory(_logPath);
            Process.Start(new ProcessStartInfo(_logPath) { UseShellExecute = true });
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
