using System;
using System.IO;


namespace LanvoRo.LanvoRoConnect
{
    /// <summary>
    /// This class holds no state beyond the config. Every path is recomputed on each read, so
    /// changes to AppName or AppId are picked up at once. The layout is
    /// LocalAppData\LanvoRo\{About\{AppId, Donate Apps}, Language, MergeSheets, AppName}.
    /// </summary>
    public class AppPaths
    {
        public const string LicenseFileName = "LanvoRoKey.json";
        public const string LsFileName = "LanvoRoLsKey.json";
        public const string DonateFileName = "Donate.json";
        public const string TrialFileName = "LanvoRoTrial.json";
        public const string LsTrialFileName = "LsLanvoRoTrial.json";
        public const string AutodeskLicFileName = "AutodeskLic.json";
        public const string RateUsFileName = "rateus.json";
        public const string LanguageFileName = "language.json";

        private readonly AppConfigBase _config;

        public AppPaths(AppConfigBase config)
        {
            _config = config;
        }
        public string LocalAppDataPath =>
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        
        public string LanvoRoPath =>
            Path.Combine(LocalAppDataPath, "LanvoRo");
        
        public string AboutPath =>
            Path.Combine(LanvoRoPath, "About");

        public string LanguagePath =>
            Path.Combine(LanvoRoPath, "Language");

        /// <summary>
        /// AppName comes from the config. If it is empty, this resolves to the LanvoRo folder
        /// itself.
        /// </summary>
        public string AppFolderPath =>
            Path.Combine(LanvoRoPath, _config.AppName);

        /// <summary>
        /// License files are kept per AppId under About, so several apps can share the About folder
        /// without clashing.
        /// </summary>
        public string LicenseFolderPath =>
            Path.Combine(AboutPath, _config.AppId);

        public string DonateFolderPath =>
            Path.Combine(AboutPath, "Donate Apps");

        public string RateUsFilePath =>
            Path.Combine(AppFolderPath, RateUsFileName);
        
        public string LanguageFilePath =>
            Path.Combine(LanguagePath, LanguageFileName);
        public string AppLicenseLsFilePath =>
            Path.Combine(LicenseFolderPath, LsFileName);

        public string LsTrialFilePath =>
            Path.Combine(LicenseFolderPath, LsTrialFileName);

        public string AutodeskLicFilePath =>
            Path.Combine(LicenseFolderPath, AutodeskLicFileName);

        public string DonateFilePath =>
            Path.Combine(DonateFolderPath, DonateFileName);
        /// <summary>
        /// MergeSheets is shared by all apps under LanvoRo and is not tied to AppName.
        /// </summary>
        public string MergeSheetsPath =>
            Path.Combine(LanvoRoPath, "MergeSheets");
        public string SheetListMemFile =>
            Path.Combine(AppFolderPath, "SheetListMem.json");

        public string OneLayoutFtFile =>
            Path.Combine(AppFolderPath, "ExportDWG.json");


        public string GeneralSettingsFile =>
            Path.Combine(AppFolderPath, "generalSet2.json");

        public string SheetListFile =>
            Path.Combine(AppFolderPath, "SheetList.json");

        public string AcadCmdFile =>
            Path.Combine(MergeSheetsPath, "AutoAcadCmd.json");

        public string MultilayoutsSetFile =>
            Path.Combine(MergeSheetsPath, "AppSettings.json");

        public string AcadScriptFile =>
            Path.Combine(MergeSheetsPath, "acadCommand.scr");

        public string AcadShortcutFile =>
            Path.Combine(MergeSheetsPath, "acadShortcut.lnk");

        public string PrinterSettingsFile =>
            Path.Combine(MergeSheetsPath, "PrinterSettings.json");
    }

}
