/*
 * Shows a localized choice of what to merge and reports it two ways: DialogResult tells whether a
 * merge was picked, and the static WarningResultNumber tells which one (1 first layout, 2 all
 * layouts, 3 model space). Callers read the number after the dialog closes with true.
 */
using System.Windows;

namespace LanvoRo.SettingWindow
{
    public partial class ManuallyMergeBox
    {
        /// <summary>
        /// Static, so the value outlives the window; Cancel does not reset it, so after a false
        /// result it still holds the last choice, or 1 if none was ever made.
        /// </summary>
        public static int WarningResultNumber { get; set; } = 1;

        public ManuallyMergeBox()
        {
            InitializeComponent();
            Icon = AppConfig.Instance.IconWindow;
            // Runs after InitializeComponent, since it writes to the named controls that call
            // creates.
            SetupLanguage();
        }

        private void SetupLanguage()
        {
            MainWarning.Text = Localization.TranslationManager.Translate(
                "OptBox_MainWarning",
                "Please select the sheets you want to merge:");
            btnFirstLayout.Content = Localization.TranslationManager.Translate(
                "OptBox_FirstLayout",
                "1. MERGE FIRST LAYOUT OF ALL DRAWINGS");
            btnAllLayout.Content = Localization.TranslationManager.Translate(
                "OptBox_AllLayout",
                "2. MERGE ALL LAYOUTS OF ALL DRAWINGS");
            btnModel.Content = Localization.TranslationManager.Translate(
                "OptBox_Model",
                "3. MERGE MODEL SPACE");
            btnCancel.Content = Localization.TranslationManager.Translate(
                "OptBox_Cancel",
                "4. CANCEL");
        }

        private void btnFirstLayout_Click(object sender, RoutedEventArgs e)
        {
            WarningResultNumber = 1;
            DialogResult = true;
        }

        private void btnAllLayout_Click(object sender, RoutedEventArgs e)
        {
            WarningResultNumber = 2;
            DialogResult = true;
        }

        private void btnModel_Click(object sender, RoutedEventArgs e)
        {
            WarningResultNumber = 3;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
