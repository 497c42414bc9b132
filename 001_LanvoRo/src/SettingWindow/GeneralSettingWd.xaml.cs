using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using LanvoRo.Lib;
using Newtonsoft.Json;

namespace LanvoRo.SettingWindow
{
    public partial class GeneralSettingWd
    {
        public bool MergeLayers { get; set; }
        public bool AutoAudit { get; set; }
        public bool GenSheetSetManager { get; set; }
        /// <summary>The shared settings file as last read, so that writing keeps its other fields.</summary>
        private ExportSheetsClassForAcad _settings = new ExportSheetsClassForAcad();
        public GeneralSettingWd()
        {
            InitializeComponent();
            this.Icon = new BitmapImage(new Uri(Path.Combine(AppConfig.Instance.ImageFolder, "About.ico")));
            MainWindow.Title = "SETTINGS - VER: " + AppConfig.AssemVersion;
            MergeLayers = true;
            AutoAudit = true;
            GenSheetSetManager = true;
            ReadJson();
            // The window binds to its own properties, which raise no change notice, so the
            // binding starts once they are read. Defaults of true apply when the settings file is
            // missing or unreadable, since ReadJson ignores every error.
            this.DataContext = this;
        }

        /// <summary>Set by Cancel, so that closing writes nothing.</summary>
        private bool _cancelled;

        private void SaveSettingsClick(object sender, RoutedEventArgs e)
        {
            // Closing also raises the Closed event, so Save writes the file twice. Cancel does
            // not write it.
            WriteJSon();
            this.Close();
        }

        private void GeneralSettingsWD_OnClosed(object sender, EventArgs e)
        {
            if (!_cancelled) WriteJSon();
        }

        public void ReadJson()
        {
            try
            {
                // Shares the same JSON file used for export settings; only these three flags are
                // read and changed, and the other fields are written back as they were read.
                var jsonString = File.ReadAllText(AcadAppFolder.AcadCmd);
                var myStatus = JsonConvert.DeserializeObject<ExportSheetsClassForAcad>(jsonString);
                MergeLayers = myStatus.MergeLayers;
                AutoAudit = myStatus.AutoAudit;
                GenSheetSetManager = myStatus.GenSheetSetManager;
                _settings = myStatus;
            }
            catch (Exception)
            {
            }
        }

        public void WriteJSon()
        {
            var myStatus = _settings;
            myStatus.MergeLayers = MergeLayers;
            myStatus.AutoAudit = AutoAudit;
            myStatus.GenSheetSetManager = GenSheetSetManager;
            // The unattended-run flag is written off, as it always was here.
            myStatus.RunAcadVisible = false;
            string json = JsonConvert.SerializeObject(myStatus, Formatting.Indented);
            File.WriteAllText(AcadAppFolder.AcadCmd, json);
        }

        private void Cancel_btn(object sender, RoutedEventArgs e)
        {
            _cancelled = true;
            this.Close();
        }
    }
}
