/*
 * Works out the add-in's folder layout from the location of its own DLL, and builds store, help
 * and website addresses from the AppId and AppName that each derived class supplies. The
 * constructor fixes all folders once; the window icon is read only when IconWindow is first used.
 * For a DLL at C:\App\bin\x.dll, DllFolder is C:\App\bin, ResourcesFolder is C:\App\Resources, and
 * Setting and Image sit inside Resources.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace LanvoRo
{
    public abstract class AppConfigBase
    {
        private readonly Lazy<BitmapImage> _iconWindowLazy;

        public abstract string AppId { get; }

        public abstract string AppName { get; }

        protected AppConfigBase()
        {
            // A null directory stops construction with this exception, so DllFolder is never null
            // afterwards.
            DllFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                ?? throw new DirectoryNotFoundException("Cannot find DLL directory.");
            // A folder with no parent, such as a drive root, puts Resources beside the DLL instead
            // of one level up.
            string parentFolder = Directory.GetParent(DllFolder)?.FullName ?? DllFolder;
            ResourcesFolder = Path.Combine(parentFolder, "Resources");
            SettingFolder = Path.Combine(ResourcesFolder, "Setting");
            ImageFolder = Path.Combine(ResourcesFolder, "Image");
            // Lazy puts off reading the file until IconWindow is first read, after the derived
            // class is fully built. It caches the result, even a null one, so a failed load is not
            // retried.
            _iconWindowLazy = new Lazy<BitmapImage>(LoadIconSafe);
        }

        public virtual string RibbonName => "LanvoRo";

        public virtual string IconFileName => "About.ico";

        public virtual string LanvoroWeb => "https://vendor.example/";

        public virtual string DonateWeb => "https://vendor.example/#don";

        public virtual string VersionWeb => "https://vendor.example/wp-json/lanvoro/data/";

        public virtual string LsHelp => "https://vendor.example/lanvoro-payment-help-faq/";

        /// <summary>
        /// LsHelp already ends in '/', so the anchor follows it directly.
        /// </summary>
        public virtual string LsHelpTrial => LsHelp + "#trial-activation";

        public virtual string LsTrialSub => "https://vendor.example/Lemon_Trial";

        public string DllFolder { get; }

        public string ResourcesFolder { get; }

        public string ImageFolder { get; }

        public string SettingFolder { get; }

        public BitmapImage IconWindow => _iconWindowLazy.Value;

        public string HelperPath => "https://apps.autodesk.com/RVT/en/Detail/HelpDoc?appId=" + AppId + "&appLang=en&os=Win64";

        public string AppWeb => "https://apps.autodesk.com/RVT/en/Detail/Index?id=" + AppId;

        public string InstallerName => AppName + ".msi";

        private BitmapImage LoadIconSafe()
        {
            try
            {
                string iconPath = Path.Combine(ImageFolder, IconFileName);
                if (!File.Exists(iconPath)) return null;

                Uri iconUri = new Uri(iconPath, UriKind.Absolute);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = iconUri;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch
            {
                return null;
            }
        }
    }
}
