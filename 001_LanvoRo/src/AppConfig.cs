/*
 * Concrete settings for the add-in: one shared Instance supplies the app name, the assembly
 * version and an AppPaths object, which AppInitializer sets up once.
 */
using System.Reflection;
using LanvoRo.LanvoRoConnect;

namespace LanvoRo
{
    public class AppConfig : AppConfigBase
    {
        public int CountAbout { get; set; } = 1000;

        public int TanSuatAbout { get; set; } = 1000;

        public int CountWeb { get; set; } = 1000;

        public int TanSuatWeb { get; set; } = 1000;

        /// <summary>
        /// The base constructor runs first and sets every folder property, so this instance already
        /// has them when AppPaths receives it.
        /// </summary>
        public AppConfig()
        {
            Paths = new AppPaths(this);
            AppInitializer.Initialize(Paths);
        }

        public AppPaths Paths { get; }

        public override string AppId => "YOUR_AUTODESK_APP_ID";

        public override string AppName => "ExportSheetsToDwg";

        public static string AssemVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public static AppConfig Instance { get; } = new AppConfig();
    }
}
