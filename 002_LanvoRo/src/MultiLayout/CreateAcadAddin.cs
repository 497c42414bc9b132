/*
 * Hands the AutoCAD add-in (LanvoRo.dll) to AutoCAD for the export windows. It finds the installed
 * AutoCAD versions in the registry and in the Autodesk program folder, and installs the add-in as an
 * autoload bundle in the user's ApplicationPlugins folder (the "built-in", free add-in), so that the
 * merge commands are there when an export starts AutoCAD. It tells whether a separately installed
 * ("premium") bundle of the add-in is present and recent enough, waits until AutoCAD is closed, and
 * removes the built-in bundle again when Revit closes. With no AutoCAD found nothing is installed,
 * and the windows then mark the add-in unavailable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.SendError;
using LanvoRo.Settings;
using LanvoRo.ThisApp;
using Microsoft.Win32;

namespace LanvoRo.MultiLayout
{
    public static class CreateAcadAddin
    {
        private const string AddinDll = "LanvoRo.dll";
        private const string BuiltInBundleName = "LanvoRoMergeSheets.bundle";
        private const string PackageContents = "PackageContents.xml";

        /// <summary>
        /// What the add-in needs beside it in AutoCAD: its library and the language table. Its
        /// Resources folder goes beside the bundle's Contents folder, where AppConfigBase looks.
        /// </summary>
        private static readonly string[] BundleFiles = { AddinDll, "Newtonsoft.Json.dll", "Languages.csv" };

        /// <summary>The commands that the export's AutoCAD scripts run.</summary>
        private static readonly string[] HandOverCommands = { "MSMERGE", "MSQUICKMERGE" };

        /// <summary>The per-user folder that AutoCAD's autoloader reads at start-up.</summary>
        private static string UserPluginsFolder => PluginsFolder(Environment.SpecialFolder.ApplicationData);

        /// <summary>The folder for every user, where an installer puts the premium add-in.</summary>
        private static string CommonPluginsFolder => PluginsFolder(Environment.SpecialFolder.CommonApplicationData);

        private static string BuiltInBundle => Path.Combine(UserPluginsFolder, BuiltInBundleName);

        private static string ProgramFilesFolder => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        private static string PluginsFolder(Environment.SpecialFolder root) =>
            Path.Combine(Environment.GetFolderPath(root), "Autodesk", "ApplicationPlugins");

        /// <summary>
        /// The installed AutoCAD versions, newest first: their names for the window's list, their
        /// years, and through realAcadPaths the acad.exe of each, index-aligned with the names.
        /// </summary>
        public static (List<string>, List<int>) GetAcadTemplates(ref List<string> realAcadPaths)
        {
            List<(string Name, string ExePath, int Year)> installs = FindAutoCad(ProgramFilesFolder);
            realAcadPaths = installs.Select(i => i.ExePath).ToList();
            return (installs.Select(i => i.Name).ToList(), installs.Select(i => i.Year).ToList());
        }

        /// <summary>
        /// Writes the built-in bundle when an AutoCAD is installed. If it cannot be written, the
        /// error is logged and the user is told where to get the premium add-in.
        /// </summary>
        public static void Install()
        {
            try
            {
                if (FindAutoCad(ProgramFilesFolder).Count == 0) return;
                WriteBundle(BuiltInBundle, AppConfig.Instance.DllFolder, AppConfig.Instance.ResourcesFolder, AppConfig.AssemVersion);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, AppConfig.Instance.Paths.LogPath);
                new WarningDialogue().ShowDialog();
            }
        }

        public static bool CheckBuiltInAcadAddinExist() => BundleExists(BuiltInBundle);

        /// <summary>
        /// Removes a built-in bundle left from an earlier session so that a fresh one, or the
        /// premium add-in, takes its place. False when it cannot be removed, for instance while an
        /// AutoCAD still holds its library.
        /// </summary>
        public static bool ForceToRemoveBuiltin()
        {
            try
            {
                RemoveBundle(BuiltInBundle);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Called when Revit closes; a bundle that cannot be removed stays.</summary>
        public static void SilentRemoveBuiltin()
        {
            try
            {
                RemoveBundle(BuiltInBundle);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        public static bool CheckPremiumAcadAddinExist() =>
            FindPremiumBundle(BuiltInBundle, CommonPluginsFolder, UserPluginsFolder) != null;

        /// <summary>
        /// The premium add-in must not be older than this one, since its merge reads what this
        /// export writes. An older one is reported and refused; a version it does not state is
        /// taken as it is.
        /// </summary>
        public static bool CheckPremiumAcadVersion()
        {
            string premiumVersion = FindPremiumBundle(BuiltInBundle, CommonPluginsFolder, UserPluginsFolder)?.Root?.Attribute("AppVersion")?.Value;
            if (!Version.TryParse(premiumVersion, out Version premium) || premium >= Version.Parse(AppConfig.AssemVersion))
                return true;
            MyMsgBox.Show($"The AutoCAD Merge Sheets add-in installed on this computer (version {premiumVersion}) is older than this add-in (version {AppConfig.AssemVersion}).\nPlease update it, then export again.",
                "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>
        /// True once no AutoCAD is running. While one runs, the wait dialog offers Retry after a
        /// countdown; Cancel, or closing it, gives false.
        /// </summary>
        public static bool EnsureAutoCadClosed()
        {
            while (Process.GetProcessesByName("acad").Length > 0)
            {
                var waitDialog = new WaitAutoCadDialog();
                waitDialog.ShowDialog();
                if (!waitDialog.IsRetry) return false;
            }
            return true;
        }

        /// <summary>
        /// Installs found in the registry (each product's AcadLocation), then the AutoCAD folders
        /// under programFiles\Autodesk that the registry did not name. Only folders that hold
        /// acad.exe count. The year is the four-digit year in the name, or 0.
        /// </summary>
        internal static List<(string Name, string ExePath, int Year)> FindAutoCad(string programFiles)
        {
            var found = new List<(string Name, string ExePath)>();
            try
            {
                using RegistryKey acadKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Autodesk\AutoCAD");
                foreach (string release in acadKey?.GetSubKeyNames() ?? new string[0])
                {
                    using RegistryKey releaseKey = acadKey.OpenSubKey(release);
                    foreach (string product in releaseKey?.GetSubKeyNames() ?? new string[0])
                    {
                        using RegistryKey productKey = releaseKey.OpenSubKey(product);
                        if (productKey?.GetValue("AcadLocation") is string location && productKey.GetValue("ProductName") is string name)
                            found.Add((name, Path.Combine(location, "acad.exe")));
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }

            string autodeskFolder = string.IsNullOrEmpty(programFiles) ? null : Path.Combine(programFiles, "Autodesk");
            if (autodeskFolder != null && Directory.Exists(autodeskFolder))
            {
                found.AddRange(Directory.GetDirectories(autodeskFolder, "AutoCAD*")
                    .Select(folder => (Path.GetFileName(folder), Path.Combine(folder, "acad.exe"))));
            }

            return found
                .Where(i => File.Exists(i.ExePath))
                .GroupBy(i => Path.GetFullPath(i.ExePath), StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .Select(i => (i.Name, i.ExePath, Year: int.TryParse(Regex.Match(i.Name, @"\b(19|20)\d\d\b").Value, out int year) ? year : 0))
                .OrderByDescending(i => i.Year)
                .ToList();
        }

        /// <summary>
        /// Writes the bundle: the add-in's files from dllFolder into Contents, the resources folder
        /// beside it, and a PackageContents.xml that loads the add-in when AutoCAD starts and names
        /// the hand-over commands.
        /// </summary>
        internal static void WriteBundle(string bundleFolder, string dllFolder, string resourcesFolder, string version)
        {
            string contents = Path.Combine(bundleFolder, "Contents");
            Directory.CreateDirectory(contents);
            foreach (string file in BundleFiles)
            {
                File.Copy(Path.Combine(dllFolder, file), Path.Combine(contents, file), true);
            }

            foreach (string file in Directory.GetFiles(resourcesFolder, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(bundleFolder, "Resources", file.Substring(resourcesFolder.Length).TrimStart('\\', '/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }

            new XDocument(
                new XElement("ApplicationPackage",
                    new XAttribute("SchemaVersion", "1.0"),
                    new XAttribute("AppVersion", version),
                    new XAttribute("Name", "LanvoRo Merge Sheets"),
                    new XAttribute("Description", "Merges the sheets exported from Revit"),
                    new XAttribute("ProductCode", "{6A1F3C52-8E0B-4D7A-9C41-2F5B7E9D0A13}"),
                    new XElement("CompanyDetails", new XAttribute("Name", "LanvoRo")),
                    new XElement("Components",
                        new XElement("RuntimeRequirements", new XAttribute("OS", "Win64"), new XAttribute("Platform", "AutoCAD*")),
                        new XElement("ComponentEntry",
                            new XAttribute("AppName", "LanvoRo"),
                            new XAttribute("ModuleName", "./Contents/" + AddinDll),
                            new XAttribute("LoadOnAutoCADStartup", "True"),
                            new XElement("Commands", new XAttribute("GroupName", "LanvoRo"),
                                HandOverCommands.Select(c => new XElement("Command", new XAttribute("Global", c), new XAttribute("Local", c))))))))
                .Save(Path.Combine(bundleFolder, PackageContents));
        }

        internal static bool BundleExists(string bundleFolder) =>
            File.Exists(Path.Combine(bundleFolder, PackageContents)) && File.Exists(Path.Combine(bundleFolder, "Contents", AddinDll));

        internal static void RemoveBundle(string bundleFolder)
        {
            if (Directory.Exists(bundleFolder)) Directory.Delete(bundleFolder, true);
        }

        /// <summary>
        /// The package description of a bundle, other than the built-in one, that loads the
        /// add-in's library from one of the plug-in folders; null when there is none.
        /// </summary>
        internal static XDocument FindPremiumBundle(string builtInBundle, params string[] pluginFolders)
        {
            foreach (string bundle in pluginFolders.Where(Directory.Exists).SelectMany(f => Directory.GetDirectories(f, "*.bundle")))
            {
                string description = Path.Combine(bundle, PackageContents);
                if (string.Equals(Path.GetFullPath(bundle), Path.GetFullPath(builtInBundle), StringComparison.OrdinalIgnoreCase) || !File.Exists(description))
                    continue;
                try
                {
                    XDocument package = XDocument.Load(description);
                    // Module names are written with either slash.
                    if (package.Descendants("ComponentEntry").Any(e => string.Equals(Path.GetFileName(((string)e.Attribute("ModuleName") ?? "").Replace('\\', '/')), AddinDll, StringComparison.OrdinalIgnoreCase)))
                        return package;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
            }
            return null;
        }
    }
}
