/*
 * Tests the AutoCAD hand-over helpers, the error log and the update check against files made in a
 * per-instance temporary folder. Make builds any path under that folder as an empty file and
 * creates its parent folders, so tests can lay out fake program and plug-in trees. Dispose removes
 * the folder only if some test created it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LanvoRo.MultiLayout;
using LanvoRo.SendError;
using LanvoRo.Update;
using Xunit;

namespace LanvoRo.Tests
{
    /// <summary>
    /// The Revit add-in's start services: the AutoCAD hand-over bundle, the error log and the update
    /// check. Everything is written to a temporary folder.
    /// </summary>
    public class RevitStartTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), $"lanvoro-{Guid.NewGuid():N}");

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        private string Make(string relativePath)
        {
            string path = Path.Combine(_folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "");
            return path;
        }

        [Fact]
        public void AutoCadInstallsAreFoundInTheProgramFolderNewestFirst()
        {
            // Only folders holding acad.exe count, so the 2022 folder with just a readme and the
            // Revit folder are skipped. The results come newest year first, each with its name,
            // exe path and year.
            string acad2023 = Make("Program Files/Autodesk/AutoCAD 2023/acad.exe");
            string acad2024 = Make("Program Files/Autodesk/AutoCAD 2024/acad.exe");
            Make("Program Files/Autodesk/AutoCAD 2022/readme.txt");
            Make("Program Files/Autodesk/Revit 2024/Revit.exe");

            var installs = CreateAcadAddin.FindAutoCad(Path.Combine(_folder, "Program Files"));

            Assert.Equal(new[] { ("AutoCAD 2024", acad2024, 2024), ("AutoCAD 2023", acad2023, 2023) }, installs);
            // A root that does not exist yields an empty list rather than an error.
            Assert.Empty(CreateAcadAddin.FindAutoCad(Path.Combine(_folder, "none")));
        }

        [Fact]
        public void TheBuiltInBundleLoadsTheAddinAtStartupAndIsNoPremiumOne()
        {
            string plugins = Path.Combine(_folder, "ApplicationPlugins");
            string builtIn = Path.Combine(plugins, "LanvoRoMergeSheets.bundle");
            Make("Resources/Image/About.ico");

            CreateAcadAddin.WriteBundle(builtIn, AppDomain.CurrentDomain.BaseDirectory, Path.Combine(_folder, "Resources"), "1.2.0.0");

            Assert.True(CreateAcadAddin.BundleExists(builtIn));
            Assert.True(File.Exists(Path.Combine(builtIn, "Contents", "Languages.csv")));
            Assert.True(File.Exists(Path.Combine(builtIn, "Resources", "Image", "About.ico")));
            XDocument package = XDocument.Load(Path.Combine(builtIn, "PackageContents.xml"));
            XElement entry = package.Descendants("ComponentEntry").Single();
            Assert.Equal("./Contents/LanvoRo.dll", (string)entry.Attribute("ModuleName"));
            Assert.Equal("True", (string)entry.Attribute("LoadOnAutoCADStartup"));
            // The manifest loads ./Contents/LanvoRo.dll at startup and registers exactly the
            // MSMERGE and MSQUICKMERGE global commands; the bundle just written is not reported as
            // a premium one.
            Assert.Equal(new[] { "MSMERGE", "MSQUICKMERGE" }, entry.Descendants("Command").Select(c => (string)c.Attribute("Global")));
            Assert.Null(CreateAcadAddin.FindPremiumBundle(builtIn, plugins));

            CreateAcadAddin.RemoveBundle(builtIn);
            Assert.False(Directory.Exists(builtIn));
        }

        [Fact]
        public void APremiumBundleIsOneThatLoadsTheAddinLibrary()
        {
            string plugins = Path.Combine(_folder, "ApplicationPlugins");
            File.WriteAllText(Make("ApplicationPlugins/Other.bundle/PackageContents.xml"),
                "<ApplicationPackage AppVersion=\"3.0\"><Components><ComponentEntry ModuleName=\"./Contents/Other.dll\" /></Components></ApplicationPackage>");
            Make("ApplicationPlugins/Broken.bundle/PackageContents.xml");
            // A bundle that loads another library and one with an empty manifest are both passed
            // over, and an extra search folder that does not exist is tolerated, giving null.
            Assert.Null(CreateAcadAddin.FindPremiumBundle(Path.Combine(plugins, "LanvoRoMergeSheets.bundle"), plugins, Path.Combine(_folder, "missing")));

            File.WriteAllText(Make("ApplicationPlugins/MergeSheets.bundle/PackageContents.xml"),
                "<ApplicationPackage AppVersion=\"2.1.0.0\"><Components><ComponentEntry ModuleName=\".\\Contents\\Win64\\LanvoRo.dll\" /></Components></ApplicationPackage>");

            // A module path written with backslashes under Contents\Win64 still names LanvoRo.dll,
            // so this bundle is found and its manifest is returned with its AppVersion.
            XDocument premium = CreateAcadAddin.FindPremiumBundle(Path.Combine(plugins, "LanvoRoMergeSheets.bundle"), plugins);
            Assert.Equal("2.1.0.0", (string)premium.Root.Attribute("AppVersion"));
        }

        [Fact]
        public void ErrorsOfOneDayAreAppendedToOneDatedLogFile()
        {
            string logDir = Path.Combine(_folder, "Logs");

            Logger.LogError(new InvalidOperationException("first failure"), logDir);
            Logger.LogError(new ArgumentException("second failure"), logDir, "Export", "");

            // Both errors go to one file named after today's date in the order they were logged,
            // and the second entry shows System.ArgumentException: second failure.
            string log = Assert.Single(Directory.GetFiles(logDir));
            Assert.Equal($"Log_{DateTime.Now:yyyy-MM-dd}.txt", Path.GetFileName(log));
            string text = File.ReadAllText(log);
            Assert.True(text.IndexOf("first failure", StringComparison.Ordinal) < text.IndexOf("Export", StringComparison.Ordinal));
            Assert.Contains("System.ArgumentException: second failure", text);
        }

        [Fact]
        public void OnlyAHigherListedVersionOfThisAppIsOffered()
        {
            const string list = "[{\"plugin\":\"OTHER\",\"version\":\"9.0.0.0\"},{\"plugin\":\"APP\",\"version\":\"1.2.0\"}]";

            Assert.Equal("1.2.0", CheckUpdate.NewerVersion(list, "APP", "1.1.9.0"));
            Assert.Null(CheckUpdate.NewerVersion(list, "APP", "1.2.0.0"));
            Assert.Null(CheckUpdate.NewerVersion(list, "APP", "1.10.0.0"));
            Assert.Null(CheckUpdate.NewerVersion(list, "MISSING", "1.0.0.0"));
            Assert.Null(CheckUpdate.NewerVersion("[{\"plugin\":\"APP\",\"version\":\"latest\"}]", "APP", "1.0.0.0"));
        }
    }
}
