/*
 * Code-behind for the batch print dialog; it fills in localized texts and writes the browsed
 * folder into the BatchPrintViewModel. Print either flags NeedsPageSetup when no setup is
 * selected, or insists on a folder when the chosen device plots to file. On load, an empty setup
 * list makes the window queue PAGESETUP itself and close.
 */
using Autodesk.AutoCAD.ApplicationServices;
using LanvoRo.LanvoRoMessageBox;
using System.Windows;
using System.Windows.Forms;

namespace LanvoRo.BatchPrint
{
    public partial class BatchPrintWindow : System.Windows.Window
    {
        /// <summary>
        /// Read by MsBatchPrint after the dialog returns a non-true result, to decide whether to
        /// queue PAGESETUP.
        /// </summary>
        public bool NeedsPageSetup { get; private set; } = false;

        public BatchPrintWindow()
        {
            InitializeComponent();
            // Called after InitializeComponent, because the named controls exist only once the
            // XAML has been loaded.
            SetupLanguage();
        }

        private void SetupLanguage()
        {
            Title = LanvoRo.Localization.TranslationManager.Translate("Print_BatchTitle", "Batch Print Setup");
            lblPageSetup.Text = LanvoRo.Localization.TranslationManager.Translate("Print_LblPageSetup", "Select a Page Setup:");
            lblSaveFolder.Text = LanvoRo.Localization.TranslationManager.Translate("Print_LblSaveFolder", "Save folder (PDF):");
            btnClose.Content = LanvoRo.Localization.TranslationManager.Translate("Common_BtnClose", "Close");
            btnPrint.Content = LanvoRo.Localization.TranslationManager.Translate("Print_BtnPrint", "Batch Print");
        }

        private void BrowseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                fbd.Description = LanvoRo.Localization.TranslationManager.Translate("Print_MsgSelectFolder", "Select folder to save PDF/DWF files:");
                fbd.ShowNewFolderButton = true;
                DialogResult result = fbd.ShowDialog();

                // Cancelling, or a blank path, leaves the previous folder unchanged.
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    var vm = DataContext as BatchPrintViewModel;
                    if (vm != null)
                    {
                        vm.SelectedFolderPath = fbd.SelectedPath;
                    }
                }
            }
        }

        private void PrintButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var vm = DataContext as BatchPrintViewModel;
            if (vm == null || string.IsNullOrEmpty(vm.SelectedPageSetup))
            {
                MyMsgBox.Show(LanvoRo.Localization.TranslationManager.Translate("Print_MsgNoConfig", "No print configuration has been set up yet!\nThe program will automatically open the Page Setup window for you to configure."), LanvoRo.Localization.TranslationManager.Translate("Common_Notification", "Notification"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                // DialogResult is set to false alongside this flag, so MsBatchPrint takes its
                // PAGESETUP branch rather than plotting.
                NeedsPageSetup = true;
                DialogResult = false;
                Close();
                return;
            }

            // A folder is required only when the selected device ends in ".pc3"; for other devices
            // an empty folder passes.
            if (vm.IsFolderSelectionEnabled && string.IsNullOrEmpty(vm.SelectedFolderPath))
            {
                MyMsgBox.Show(LanvoRo.Localization.TranslationManager.Translate("Print_MsgRequireFolder", "Please select a folder to save the file before printing!"), LanvoRo.Localization.TranslationManager.Translate("Common_Notification", "Notification"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            // True is the only result that makes MsBatchPrint call DoBatchPlot.
            DialogResult = true;
            Close();
        }

        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing this way leaves NeedsPageSetup false, so nothing further happens after the
            // dialog.
            DialogResult = false;
            Close();
        }

        // Auto trigger Page Setup nếu danh sách trống sau khi tải app
        private void BatchPrintWindow_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var vm = DataContext as BatchPrintViewModel;
            // This runs when the drawing has no named page setups at all.
            if (vm.PageSetups.Count == 0)
            {
                MyMsgBox.Show(LanvoRo.Localization.TranslationManager.Translate("Print_MsgNoConfig", "No print configuration has been set up yet!\nThe program will automatically open the Page Setup window for you to configure."), LanvoRo.Localization.TranslationManager.Translate("Common_Notification", "Notification"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                // The window queues PAGESETUP itself and leaves NeedsPageSetup false, so
                // MsBatchPrint does not queue it a second time after the window closes.
                Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.SendStringToExecute("_.PAGESETUP ", true, false, false);
                this.Close();
            }
            else
            {
                // Tự động chọn mục đầu tiên
                vm.SelectedPageSetup = vm.PageSetups[0];
            }
        }
    }
}
