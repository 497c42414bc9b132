/*
 * Backs the batch print dialog: it exposes the page setup names for binding and holds the chosen
 * setup and output folder. IsFolderSelectionEnabled is computed from the device name mapped to the
 * chosen setup. It is re-announced whenever SelectedPageSetup changes, so bound controls refresh
 * together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LanvoRo.BatchPrint
{
    public class BatchPrintViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept by reference from the caller; it maps each page setup name to its device name.
        /// </summary>
        private readonly Dictionary<string, string> _pageSetupPrinters;

        public System.Collections.ObjectModel.ObservableCollection<string> PageSetups { get; set; }

        private string _selectedPageSetup;
        public string SelectedPageSetup
        {
            get => _selectedPageSetup;
            set
            {
                _selectedPageSetup = value;
                OnPropertyChanged(nameof(SelectedPageSetup));
                // The enabled flag depends on the selected setup, so its change notification is
                // raised alongside it.
                OnPropertyChanged(nameof(IsFolderSelectionEnabled));
            }
        }

        private string _selectedFolderPath;
        public string SelectedFolderPath
        {
            get => _selectedFolderPath;
            set
            {
                _selectedFolderPath = value;
                OnPropertyChanged(nameof(SelectedFolderPath));
            }
        }

        public bool IsFolderSelectionEnabled
        {
            get
            {
                // Returns false when nothing is selected or the name is not in the map. For
                // example, a setup mapped to "DWG To PDF.pc3" yields true, while one mapped to a
                // system printer name yields false.
                if (string.IsNullOrEmpty(SelectedPageSetup) || !_pageSetupPrinters.ContainsKey(SelectedPageSetup)) return false;
                string printerName = _pageSetupPrinters[SelectedPageSetup];

                // Chỉ bật lên nếu máy in thật sự là PDF/DWF native file (.pc3) chứ không phải mấy máy in đĩa ảo phần mềm Autodesk
                return !string.IsNullOrEmpty(printerName) && printerName.ToLower().EndsWith(".pc3");
            }
        }

        public BatchPrintViewModel(Dictionary<string, string> pageSetups)
        {
            _pageSetupPrinters = pageSetups;
            PageSetups = new System.Collections.ObjectModel.ObservableCollection<string>(pageSetups.Keys.ToList());

            if (PageSetups.Count > 0)
            {
                // The first setup is preselected so that Print works without the user opening the
                // list.
                SelectedPageSetup = PageSetups[0];
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
