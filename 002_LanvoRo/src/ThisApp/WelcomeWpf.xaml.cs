/*
 * Code-behind for the splash window. The constructor loads the app image from the image folder,
 * and ReadJson copies display settings from the general settings JSON into the public fields.
 * Those fields keep their default values until ReadJson runs.
 */
#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

#endregion

namespace LanvoRo.ThisApp;

public partial class WelcomeWpf
{
    public FontFamily CtFontFamily;
    public int CtFontSize;
    public FontStretch CtFontStretch;
    public FontStyle CtFontStyle;
    public FontWeight CtFontWeight;

    public string DestFileName;

    public int ImageHeight;
    public bool ImageSourceCheck;

    public int ImageWidth;
    public string LoadingText;

    public WelcomeWpf()
    {
        InitializeComponent();
        LoadingImage.Source =
            new BitmapImage(new Uri(Path.Combine(AppConfig.Instance.ImageFolder, "Icon app.png")));
    }

    /// <summary>
    /// The file is read on every call, and a missing file or malformed JSON throws to the caller.
    /// The file's ImageSourceCk value lands in ImageSourceCheck.
    /// </summary>
    public void ReadJson()
    {
        var jsonRead = File.ReadAllText(AppConfig.Instance.Paths.GeneralSettingsFile);
        var mtNames = JsonConvert.DeserializeObject<EvvaliaMayMan>(jsonRead);
        LoadingText = mtNames.LoadingText;
        ImageHeight = mtNames.ImageHeight;
        ImageWidth = mtNames.ImageWidth;
        DestFileName = mtNames.DestFileName;
        ImageSourceCheck = mtNames.ImageSourceCk;
        CtFontFamily = mtNames.CtFontFamily;
        CtFontStretch = mtNames.CtFontStretch;
        CtFontStyle = mtNames.CtFontStyle;
        CtFontWeight = mtNames.CtFontWeight;
        CtFontSize = mtNames.CtFontSize;
    }

    /// <summary>
    /// Mirrors the settings JSON. The font fields are WPF types, so Newtonsoft must be able to
    /// convert the stored values into them.
    /// </summary>
    public class EvvaliaMayMan
    {
        public FontFamily CtFontFamily;
        public int CtFontSize;
        public FontStretch CtFontStretch;
        public FontStyle CtFontStyle;
        public FontWeight CtFontWeight;
        public string DestFileName;
        public int ImageHeight;
        public bool ImageSourceCk;

        public int ImageWidth;
        public string LoadingText;
    }
}
