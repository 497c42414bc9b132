/*
 * The "Single Layout" window: the chosen sheets end up in one DWG file with a single layout. OK puts
 * a copy of each chosen sheet, side by side, on one new sheet (SingleLayoutSheet) and exports that
 * sheet with the chosen export setup to the file in Pathx. The command rolls its transaction group
 * back when the window closes, so the new sheet and its view copies leave the project again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using LanvoRo.LanvoRoConnect;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.OneLayout;
using LanvoRo.Settings;

namespace LanvoRo.SheetList
{
    public partial class PribenexSheetsTo1DwgWd : Window
    {
        private readonly PribenexSheetsTo1DwgVm _viewModel;

        public PribenexSheetsTo1DwgWd(PribenexSheetsTo1DwgVm viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            Icon = AppConfig.Instance.IconWindow;
            MainWindow.Title = "SHEETS TO ONE LAYOUT - VER: " + AppConfig.AssemVersion;
            _viewModel.ReadJson();
        }

        /// <summary>The sheet list ticks the chosen sheets in AllViewsExtension, by hand or by sheet set.</summary>
        private bool SelectSheets()
        {
            var sheetListWpf = new SheetListWpf(_viewModel, false) { Owner = this };
            bool picked = sheetListWpf.ShowDialog() == true;
            Activate();
            return picked;
        }

        private void Select_Views(object sender, RoutedEventArgs e) => SelectSheets();

        private void btnBr_Click(object sender, RoutedEventArgs e) => _viewModel.BrownSavePath();

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sheet list opens when nothing is ticked yet; a sheet that cannot be printed
                // holds no views to copy.
                if (!_viewModel.AllViewsExtension.Any(s => s.IsSelected) && !SelectSheets()) return;
                List<ViewSheet> sheets = _viewModel.AllViewsExtension.Where(s => s.IsSelected && s.View.CanBePrinted).Select(s => s.View).ToList();
                if (!sheets.Any())
                {
                    MyMsgBox.Show("Please select any sheet that can be exported!", "WARNING!!!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // Pathx holds a prompt, not a path, until a file is chosen.
                if (!Path.IsPathRooted(_viewModel.Pathx ?? "") && !_viewModel.BrownSavePath()) return;

                SingleLayoutSheet layout;
                using (var transaction = new Transaction(_viewModel.Doc))
                {
                    transaction.Start("Single layout");
                    layout = new SingleLayoutSheet(_viewModel.Doc);
                    for (int i = 0; i < sheets.Count; i++)
                    {
                        layout.Add(sheets[i]);
                        ShowProgress(100.0 * (i + 1) / sheets.Count, $"{sheets[i].SheetNumber} ({i + 1}/{sheets.Count})");
                    }
                    transaction.Commit();
                }
                ShowProgress(100, "Exporting...");
                new ExportDWGoption(DWGExportOptions.GetPredefinedOptions(_viewModel.Doc, _viewModel.SelectedSL), _viewModel,
                    layout.Sheet.Id, Path.GetDirectoryName(_viewModel.Pathx), Path.GetFileNameWithoutExtension(_viewModel.Pathx));
                ShowProgress(100, "Done");
                // ReadJson recreates this folder and restores the options saved after it.
                _viewModel.DirPath = Path.GetDirectoryName(_viewModel.Pathx);
                _viewModel.WriteJson();
                if (_viewModel.OpenFile) Process.Start(new ProcessStartInfo(_viewModel.Pathx) { UseShellExecute = true });
                DialogResult = true;
            }
            catch (Exception ex)
            {
                Close();
                new ShowError(ex).Show();
            }
        }

        private void ShowProgress(double percent, string text)
        {
            _viewModel.Percent = percent;
            _viewModel.PercentFinish = text;
            // Lets the window draw the new values before the next step blocks it again.
            Dispatcher.Invoke(delegate { }, DispatcherPriority.ContextIdle);
        }
    }
}
