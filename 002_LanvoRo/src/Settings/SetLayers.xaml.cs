/*
 * Backs the DWG layers window, whose buttons do one of three things: copy every CAD export setup
 * from another model into the active one, hand off to Revit's own export settings dialog, or open
 * the layer export window. All of them are driven by the view model passed in, which supplies the
 * application, the document and the list of existing setups. The transfer handler opens the chosen
 * file through BrownSavePath and OpenDocs, reads its ExportDWGSettings elements, and writes them
 * into the active document in one transaction. A waiting window stays up throughout the transfer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using System.IO;
using LanvoRo.Others;
using LanvoRo.SheetList;
using LanvoRo.Settings;
using LanvoRo.ThisApp;
using LanvoRo.Windows;


namespace LanvoRo.Settings
{
    public partial class SetLayers : Window
    {
        /// <summary>
        /// Shared with the windows opened from here; its UiApp, Doc, UiDoc, DWGSettings and
        /// SelectedSL feed every handler.
        /// </summary>
        private readonly PribenexSheetsTo1DwgVm _vm;

        public SetLayers(PribenexSheetsTo1DwgVm vm)
        {
            InitializeComponent();
            _vm = vm;
            DataContext = vm;
            // icon
            Icon = AppConfig.Instance.IconWindow;
            // version
            MainWindow.Title = $"DWG LAYERS - VER: {AppConfig.AssemVersion}";
            // import guide screenshot
            ImportGuide.Source = new BitmapImage(new Uri(System.IO.Path.Combine(AppConfig.Instance.ImageFolder, "ImportLayerGuide.png")));
        }
        
        /// <summary>
        /// Matches setups by name: a setup with the same name in the active model gets its options
        /// overwritten, and any other is created, so setups found only in the active model are
        /// kept. For example, source setups A and B against active A and C leave A updated, B added
        /// and C untouched.
        /// </summary>
        private void TransferDwgSettings(object sender, RoutedEventArgs e)
        {
            var waitWd = new LoadingWpf();
            // Owned by this window so it stays above it while the source file opens.
            waitWd.Owner = this;
            Document localDoc = null;
            try
            {
                waitWd.Show();
                waitWd.GuideText.Text = "Copy DWG settings...";
                // open local main revit file
                var open = new BrownSavePath().BrownOpenRevitFiles();
                // A false result means no file was chosen; on success the chosen path is read from
                // BrownSavePath.PathX below.
                if (!open)
                {
                    waitWd.Close();
                    return;
                }
                
                localDoc =
                 OpenDocs.OpenDocumentFile(_vm.UiApp, BrownSavePath.PathX, false);
                // Paths are compared so the active model cannot be picked as its own source.
                if (localDoc.PathName == _vm.Doc.PathName)
                {
                    waitWd.Close();
                    LanvoRoMessageBox.MyMsgBox.Show("The model cannot be transferred by itself!", "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                
                // collect settings
                var dwgSettings = new FilteredElementCollector(localDoc)
                    .OfClass(typeof(ExportDWGSettings))
                    .Cast<ExportDWGSettings>()
                    .ToList();
                // With no setups there is nothing to copy, so the source is closed without saving
                // and the active model is left unchanged.
                if (!dwgSettings.Any())
                {
                    waitWd.Close();
                    LanvoRoMessageBox.MyMsgBox.Show("No DWG settings are present in the .rvt file!", "", MessageBoxButton.OK, MessageBoxImage.Error);
                    localDoc.Close(false);
                    return;
                }

                // One transaction covers all setups, so if any copy throws, the transaction is
                // disposed uncommitted and none of the copies remain.
                using (var tran = new Transaction(_vm.Doc))
                {
                    tran.Start("Transfer DWG settings");
                    foreach (var dwgSetting in dwgSettings)
                    {
                        var item = _vm.DWGSettings.FirstOrDefault(s => s.Name == dwgSetting.Name);
                        if (item != null)
                        {
                            item.SetDWGExportOptions(dwgSetting.GetDWGExportOptions());
                        }
                        else
                        {
                            ExportDWGSettings.Create(_vm.Doc, dwgSetting.Name, dwgSetting.GetDWGExportOptions());
                        }
                    }
                    tran.Commit();
                }
                // close opened local file 
                if(!localDoc.IsLinked) localDoc.Close();
                
            }
            catch (Exception ex)
            {
                // Any failure, including one while opening the source file, is shown in a message
                // box instead of reaching Revit, and a source model left open is closed unsaved.
                LanvoRoMessageBox.MyMsgBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                if (localDoc != null && localDoc.PathName != _vm.Doc.PathName) localDoc.Close(false);
                
            }
            finally
            {
                waitWd.Close();
            }
        }

        /// <summary>
        /// The window closes first; the posted command runs only after control returns to Revit.
        /// </summary>
        private void DwgExportSettings_btn(object sender, RoutedEventArgs e)
        {
            Close();
            // open native export dwg settings dialog of Revit
            _vm.UiDoc.Application.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.ExportDWGSettings));
        }
        
        /// <summary>
        /// Closes this window and opens the layer export window modally with the same view model.
        /// </summary>
        private void ExportLayers_btn(object sender, RoutedEventArgs e)
        {
            Close();
            var st = new ExportLayerTxt(_vm);
            st.ShowDialog();
        }
        
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // import layer txt to the active dwg settings
            bool findLayerFile = new BrownSavePath().BrownOpenLayerFile();
            if (!findLayerFile)
            {
                return;
            }
            DWGExportOptions options;
            options = DWGExportOptions.GetPredefinedOptions(_vm.Doc, _vm.SelectedSL);
            using (Transaction tx = new Transaction(_vm.Doc))
            {
                // Save the new layer mapping information to the current DWG export settings of the Revit document.
                tx.Start("New LayerMapping");
                options.LayerMapping = BrownSavePath.ExportFileTxt;
                ExportLayerTable table = options.GetExportLayerTable();
                options.SetExportLayerTable(table);
                ExportDWGSettings dwgExportSetting = ExportDWGSettings.FindByName(_vm.Doc, _vm.SelectedSL);
                dwgExportSetting.SetDWGExportOptions(options);
                tx.Commit();
            }
            
            DialogResult = true;
            _vm.UiDoc.Application.PostCommand(
                RevitCommandId.LookupPostableCommandId(PostableCommand.ExportDWGSettings));
        }

        private void ColorIndex_btn(object sender, RoutedEventArgs e)
        {
            var wd = new AciColorList();
            wd.Owner = MainWindow;
            wd.ShowDialog();
        }
    }
}
