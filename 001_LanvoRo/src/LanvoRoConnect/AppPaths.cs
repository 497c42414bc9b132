/*
 * Builds every folder and file path the add-in uses under a LanvoRo folder in the user's local
 * application data. Each path is computed when it is read rather than stored, so it follows the
 * config object's current AppName and AppId. MergeSheets, About and Language sit directly under
 * LanvoRo and are shared by every app. Settings, logs and the usage file go in a per-app folder,
 * and licence files go in a per-AppId folder under About.
 */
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
        // --- Constants for File Names ---
        public const string LicenseFileName = "LanvoRoKey.json";
        public const string LsFileName = "LanvoRoLsKey.json";
        /// <summary>
        /// These file names, like the licence name above, are public constants. They are copied
        /// into the assemblies that use them, so renaming one needs those assemblies rebuilt too.
        /// </summary>
        public const string DonateFileName = "Donate.json";
        public const string TrialFileName = "LanvoRoTrial.json";
        public const string LsTrialFileName = "LsLanvoRoTrial.json";
        public const string AutodeskLicFileName = "AutodeskLic.json";
        public const string RateUsFileName = "rateus.json";
        public const string LanguageFileName = "language.json";

        /// <summary>
        /// Only AppName and AppId are read from it, and only when a property that depends on them
        /// is read. If either value is null, Path.Combine throws at that moment, not in the
        /// constructor.
        /// </summary>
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
        /// itself. With AppName A this resolves to LocalAppData\LanvoRo\A, and every per-app
        /// settings, log and usage path below it follows.
        /// </summary>
        public string AppFolderPath =>
            Path.Combine(LanvoRoPath, _config.AppName);

        /// <summary>
        /// License files are kept per AppId under About, so several apps can share the About folder
        /// without clashing.
        /// Licence folders are keyed by AppId, not AppName, so two configs with the same AppId read
        /// the same key, trial and Store files.
        /// </summary>
        public string LicenseFolderPath =>
            Path.Combine(AboutPath, _config.AppId);

        public string DonateFolderPath =>
            Path.Combine(AboutPath, "Donate Apps");

        /// <summary>
        /// The usage counter file lives in the per-app folder, so each app keeps its own count.
        /// </summary>
        public string RateUsFilePath =>
            Path.Combine(AppFolderPath, RateUsFileName);
        public string LogPath => Path.Combine(AppFolderPath, "Logs");
        public string SortSettingsPath => Path.Combine(AppFolderPath, "sort_settings.json");

        // --- Derived File Paths using Constants ---
        public string LanguageFilePath =>
            Path.Combine(LanguagePath, LanguageFileName);

        public string AppLicenseFilePath => Path.Combine(LicenseFolderPath, LicenseFileName);
        public string TrialFilePath => Path.Combine(LicenseFolderPath, TrialFileName);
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
        /// This sits under the shared LanvoRo folder and not the per-app folder, so every app
        /// reads the same AutoCAD script, scale and printer files.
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
        public string ScaleList => Path.Combine(MergeSheetsPath, "ScaleList.json");
        public string ScaleSettings => Path.Combine(MergeSheetsPath, "ScaleSettings.json");

        public string MultilayoutsSetFile =>
            Path.Combine(MergeSheetsPath, "AppSettings.json");

        public string AcadScriptFile =>
            Path.Combine(MergeSheetsPath, "acadCommand.scr");
        public string AcadQuickScriptFile => Path.Combine(MergeSheetsPath, "acadQuickCommand.scr");

        public string AcadShortcutFile =>
            Path.Combine(MergeSheetsPath, "acadShortcut.lnk");

        public string PrinterSettingsFile =>
            Path.Combine(MergeSheetsPath, "PrinterSettings.json");
    }

}
