/*
 * Runs a dialog for managing the layer mapping of the document's DWG export setups. With no setups
 * listed, it shows only a panel for naming and creating one; otherwise it shows the export panel.
 * Exporting writes the selected setup's layer table to a tab-separated text file and opens it.
 * Importing reads a chosen text file into that setup, saves it in a transaction, closes the dialog
 * and posts Revit's Export DWG command. The window shares the setup list and the selected name
 * with the view model through _vm.SettingList and _vm.SelectedSL.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LanvoRo.SheetList;
using LanvoRo.ThisApp;

namespace LanvoRo.Settings
{
    /// <summary>
    /// Interaction logic for ExportLayerTxt.xaml
    /// </summary>
    public partial class ExportLayerTxt //EXPORT DWG LAYERS
    {
        private readonly PribenexSheetsTo1DwgVm _vm;

        public ExportLayerTxt(PribenexSheetsTo1DwgVm vm)
        {
            InitializeComponent();
            _vm = vm;
            DataContext = vm;
            Icon = AppConfig.Instance.IconWindow;
            MainWindow.Title = "DWG LAYERS - VER: " + AppConfig.AssemVersion;

            // Whether SettingList has any entries when the window opens decides which panel shows.
            if (_vm.SettingList.Any())
            {
                NewSettingPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                NewStMsg.Text = "No export settings available. Please create a new one.\n" +
                             "<in-session export setup> setting is not counted!";
                NewSettingName.SelectAll();
                ExportImportPanel.Visibility = Visibility.Collapsed;
            }

        }

        //Export Layer#1. Export layers in revit setting to Txt
        private void ExportLayers_btn(object sender, RoutedEventArgs e)
        {
            // Returns false when the user cancels; otherwise the chosen path is read afterwards
            // from BrownSavePath.ExportFileTxt.
            var stt = new BrownSavePath().BrownSaveLayerFile(_vm.SelectedSL);
            if (!stt) return;
            //select Save location

            var sb = new StringBuilder();
            // Header lines start with '#' and end in four tab characters.
            sb.AppendLine("# LanvoRo - Revit Export Layers\t\t\t\t");
            sb.AppendLine("# Maps Categories and Subcategories to layer names and color numbers\t\t\t\t");
            sb.AppendLine("# Category <> Subcategory <> Layer name <> Color number <> " +
                                "Cut layer name <> Cut color number\t\t\t\t");
            sb.AppendLine("# -----------------------------------------------------\t\t\t\t");


            var dwgExportOptions = DWGExportOptions.GetPredefinedOptions(_vm.Doc, _vm.SelectedSL);
            var exportLayerTable = dwgExportOptions.GetExportLayerTable();
            foreach (var exportLayerKey in exportLayerTable.GetKeys())
            {
                // Entries with a color number of -1 are skipped. Each written row is
                // tab-separated. With no subcategory, subCate is a lone tab, so the row reads
                // category, empty field, layer, color. Cut layer and cut color are appended only
                // when a cut layer name exists.
                if (exportLayerTable[exportLayerKey].ColorNumber > -1)
                {
                    var subCate = string.IsNullOrEmpty(exportLayerKey.SubCategoryName) ? "\t" : "\t" + exportLayerKey.SubCategoryName;
                    var layerName = "\t" + exportLayerTable[exportLayerKey].LayerName;
                    var colorNumber = "\t" + exportLayerTable[exportLayerKey].ColorNumber;
                    var cutLayerName = string.Empty;
                    var cutColorNumber = string.Empty;
                    if (!string.IsNullOrEmpty(exportLayerTable[exportLayerKey].CutLayerName))
                    {
                        cutLayerName = "\t" + exportLayerTable[exportLayerKey].CutLayerName;
                        cutColorNumber = "\t" + exportLayerTable[exportLayerKey].CutColorNumber;
                    }

                    sb.AppendLine($"{exportLayerKey.CategoryName}{subCate}{layerName}{colorNumber}{cutLayerName}{cutColorNumber}");
                }
            }

            // WriteAllText replaces any file already at that path.
            System.IO.File.WriteAllText(BrownSavePath.ExportFileTxt, sb.ToString());

            var startInfo = new ProcessStartInfo
            {
                FileName = BrownSavePath.ExportFileTxt,
                UseShellExecute = true
            };
            // UseShellExecute lets Windows open the text file with its associated program.
            Process.Start(startInfo);
        }

        //Import Layer#2. Import layers to revit setting
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Returns false on cancel; otherwise BrownSavePath.ExportFileTxt holds the path of the
            // chosen file.
            var stt = new BrownSavePath().BrownOpenLayerFile();
            if (!stt) return;               //Select txt file

            var dwgExportOptions = DWGExportOptions.GetPredefinedOptions(_vm.Doc, _vm.SelectedSL);
            using (var trans = new Transaction(_vm.Doc))
            {
                trans.Start("New LayerMapping");
                // LayerMapping is set to the chosen file's path before the table is read and set
                // back on the same options.
                dwgExportOptions.LayerMapping = BrownSavePath.ExportFileTxt;
                var exportLayerTable = dwgExportOptions.GetExportLayerTable();
                dwgExportOptions.SetExportLayerTable(exportLayerTable);
                // Get the selected export setting
                var exportSetting = ExportDWGSettings.FindByName(_vm.Doc, _vm.SelectedSL);
                // The named setup keeps the imported table only once SetDWGExportOptions writes
                // the options back inside the transaction.
                exportSetting.SetDWGExportOptions(dwgExportOptions);

                trans.Commit();
            }
            
            // DialogResult closes this dialog, and PostCommand queues the Export DWG command,
            // which Revit runs after the current command returns.
            DialogResult = true;

            _vm.UiDoc.Application.PostCommand(
                RevitCommandId.LookupPostableCommandId(PostableCommand.ExportDWG));
        }

        // Create new Setting
        private void CreateNewSt_btn(object sender, RoutedEventArgs e)
        {   // Show error if the setting name is in use.
            try
            {
                using (var trans = new Transaction(_vm.Doc))
                {
                    trans.Start("New LayerMapping");
                    // Create throws when the name is already in use. The catch shows that message,
                    // and leaving the using block without Commit rolls the transaction back.
                    var dwgSettings = ExportDWGSettings.Create(_vm.Doc, _vm.NewSettingName);
                    _vm.SettingList.Add(dwgSettings.Name);
                    _vm.SelectedSL = dwgSettings.Name;
                    // The create panel is shown only when SettingList was empty at startup, so
                    // FirstOrDefault picks the setup just added.
                    SelectSetting.ItemsSource = _vm.SettingList;
                    SelectSetting.SelectedItem = _vm.SettingList.FirstOrDefault();
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                LanvoRoMessageBox.MyMsgBox.Show(
                    ex.Message,
                    "LanvoRo Notification!",
                    MessageBoxButton.OK,
                    MessageBoxImage.None);
                return;
            }
            NewSettingPanel.Visibility = Visibility.Collapsed;
            ExportImportPanel.Visibility = Visibility.Visible;
        }

        //Open Color Index list
        private void ColorIndex_btn(object sender, RoutedEventArgs e)
        {
            // The color index list opens modally, owned by this window.
            var aci = new AciColorList {Owner = MainWindow};
            aci.ShowDialog();
        }
    }
}
