/*
 * Lets the user pick an AutoCAD plot device and paper size and stores the choice as JSON in
 * AcadAppFolder.PrinterSettings. The constructor fills PrinterList from PlotConfigManager with a
 * "-Default-" entry first, then ReadPrinterSettings restores a saved printer and size. Choosing a
 * printer rebuilds the paper list from the device's media names, keeping display and canonical
 * names at matching indices. OK and closing both call WritePrinterSettings, which deletes the file
 * when "-Default-" is chosen.
 */
using LanvoRo.Lib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AutoCADApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.SettingWindow
{
    public partial class PrinterSettingsWd : INotifyPropertyChanged
    {
        private List<string> _paperSizeList = new();
        private List<string> _printerList = new();
        /// <summary>
        /// Canonical media names of the chosen printer, index-aligned with PaperSizeList, which
        /// holds the localized display names.
        /// </summary>
        private readonly List<string> _mediaList = new();
        private readonly string _default = Localization.TranslationManager.Translate("Opt_Default", "-Default-");
        /// <summary>
        /// Filled only by ReadPrinterSettings; WritePrinterSettings derives its own SeMedia from
        /// the current selection.
        /// </summary>
        public string SeMedia;

        public PrinterSettingsWd()
        {
            InitializeComponent();
            DataContext = this;
            Icon = new BitmapImage(new Uri(Path.Combine(AppConfig.Instance.ImageFolder, "About.ico")));
            // Order matters: the printer list must exist before ReadPrinterSettings checks whether
            // the saved printer is still installed.
            SetupLanguage();
            ListPlotDevices();
            ReadPrinterSettings();
        }

        private void SetupLanguage()
        {
            Title = Localization.TranslationManager.Translate("Print_WinTitle", "AUTOCAD PRINTER SETTINGS");
            lblPrinter.Text = Localization.TranslationManager.Translate("Print_LblPrinter", "Printer:");
            lblPaperSize.Text = Localization.TranslationManager.Translate("Print_LblPaperSize", "Paper size:");
            btnOK.Content = Localization.TranslationManager.Translate("Common_BtnOK", "OK");
        }
        private void ListPlotDevices()
        {
            var devices = Autodesk.AutoCAD.PlottingServices.PlotConfigManager.Devices;
            foreach (Autodesk.AutoCAD.PlottingServices.PlotConfigInfo device in devices)
            {
                PrinterList.Add(device.DeviceName);
            }
            // "-Default-" comes first, before every device.
            PrinterList.Insert(0, _default);
            SePrinter = PrinterList.First();
            SeSize = _default;
        }
        private void PrinterSets_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PaperSizeList = new List<string>();
            _mediaList.Clear();
            var psv = Autodesk.AutoCAD.DatabaseServices.PlotSettingsValidator.Current;
            var doc = AutoCADApp.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // With no specific printer there are no papers to offer, so the size box is disabled
            // and both lists stay empty.
            if(SePrinter == _default)
            {
                PrinterSize.IsEnabled = false;
                return;
            }

            PrinterSize.IsEnabled = true;
            using (var ps = new Autodesk.AutoCAD.DatabaseServices.PlotSettings(true))
            {
                Autodesk.AutoCAD.DatabaseServices.PlotSettingsValidator acPlSetVdr =
                    Autodesk.AutoCAD.DatabaseServices.PlotSettingsValidator.Current;
                acPlSetVdr.SetPlotConfigurationName(ps, SePrinter, null);
                int index = 0;
                // The same index feeds GetLocaleMediaName, so entry i in PaperSizeList is the
                // display name of canonical entry i in _mediaList; for example, picking the third
                // display name later maps to _mediaList[2].
                foreach (string mediaName in acPlSetVdr.GetCanonicalMediaNameList(ps))
                {
                    PaperSizeList.Add(acPlSetVdr.GetLocaleMediaName(ps, index));
                    _mediaList.Add(mediaName);
                    index += 1;
                }

                PrinterSize.ItemsSource = PaperSizeList;
            }

            // A size that the chosen printer does not offer, such as "-Default-" from
            // ListPlotDevices, gives way to the printer's first paper.
            if (!PaperSizeList.Contains(SeSize))
            {
                PrinterSize.SelectedItem = SeSize = PaperSizeList.FirstOrDefault();
            }
        }

        private void WritePrinterSettings()
        {
            if (SePrinter == _default)
            {
                // With the file gone, a later read fails and is swallowed, so the window reopens
                // on the defaults from ListPlotDevices.
                if(File.Exists(AcadAppFolder.PrinterSettings)) File.Delete(AcadAppFolder.PrinterSettings);
                return;
            }
            var pt = new AcadPrinters
            {
                Printers = PrinterList,
                SePrinter = SePrinter,
                PaperSizeList = PaperSizeList,
                SeSize = SeSize,
                MediaList = _mediaList,
                TurnOnPrinterSettings = false
            };
            if (SePrinter != _default)
            {
                // SeSize is one of PaperSizeList, since choosing a printer selects its first
                // paper when the size is not among its papers.
                pt.SeMedia = _mediaList[PaperSizeList.IndexOf(SeSize)];
            }

            var json = JsonConvert.SerializeObject(pt, Formatting.Indented);
            // Overwrites any earlier file; this runs from both OK and Closing, and since setting
            // DialogResult closes the window, an OK writes twice with the same data.
            File.WriteAllText(AcadAppFolder.PrinterSettings, json);
        }

        private void ReadPrinterSettings()
        {
            try
            {
                // A missing or unreadable file, or bad JSON, lands in the empty catch and leaves
                // the values set by ListPlotDevices.
                string json = File.ReadAllText(AcadAppFolder.PrinterSettings);
                var acadPrinters = JsonConvert.DeserializeObject<AcadPrinters>(json);
                SePrinter = acadPrinters.SePrinter;
                if (SePrinter == _default) return;
                // A saved printer that is no longer among the installed devices falls back to the
                // first list entry, which is "-Default-".
                if (PrinterList.Contains(SePrinter))
                {
                    SeSize = acadPrinters.SeSize;
                    SeMedia = acadPrinters.SeMedia;
                }
                else
                {
                    SePrinter = PrinterList.First();
                    SeSize = PaperSizeList.First();
                    SeMedia = _mediaList.First();
                }
            }
            catch (Exception) { }
        }

        public List<string> PrinterList
        {
            get => _printerList;
            set
            {
                _printerList = value;
                OnPropertyChanged();
            }
        }

        public string SePrinter { get; set; }

        public List<string> PaperSizeList
        {
            get => _paperSizeList;
            set
            {
                _paperSizeList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Static, so the selected size is shared by all instances; each new window resets it to
        /// "-Default-" in ListPlotDevices before the saved size is read.
        /// </summary>
        public static string SeSize { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            WritePrinterSettings();
            DialogResult = true;
        }

        /// <summary>
        /// Saves on every close, including the title-bar close button, not only on OK.
        /// </summary>
        private void PrinterSettingsWd_OnClosing(object sender, CancelEventArgs e)
        {
            WritePrinterSettings();
        }
    }
}
