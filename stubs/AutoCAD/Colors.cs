// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Colors), written for this project's build and
// tests; it is not Autodesk's library. See stubs/README.md.
namespace Autodesk.AutoCAD.Colors
{
    /// <summary>An AutoCAD color index: 1-255, 256 = by layer, 0 = by block.</summary>
    public sealed class Color
    {
        private Color(short colorIndex)
        {
            ColorIndex = colorIndex;
        }

        public short ColorIndex { get; }

        internal static Color FromIndex(short colorIndex) => new Color(colorIndex);

        /// <summary>
        /// The index's RGB in the host's palette: 1-6 the primary hues, 7 white, 8 and 9 grays,
        /// 10-249 a hue every 15 degrees in five shades (odd indexes paler), 250-255 grays. By layer
        /// and by block read white.
        /// </summary>
        public System.Drawing.Color ColorValue
        {
            get
            {
                int i = ColorIndex is >= 1 and <= 255 ? ColorIndex : 7;
                if (i >= 7 && i <= 9 || i >= 250)
                {
                    int gray = i == 7 ? 255 : i == 8 ? 128 : i == 9 ? 192 : System.Math.Min(255, 51 + (i - 250) * 41);
                    return System.Drawing.Color.FromArgb(gray, gray, gray);
                }

                double hue = i < 7 ? (i - 1) * 60 : (i / 10 - 1) * 15;
                double value = i < 7 ? 255 : new[] { 1, .8, .6, .5, .3 }[i % 10 / 2] * 255;
                double saturation = i >= 10 && i % 2 == 1 ? .5 : 1;
                int Channel(int n)
                {
                    double k = (n + hue / 60) % 6;
                    return (int)System.Math.Round(value - value * saturation * System.Math.Max(0, System.Math.Min(System.Math.Min(k, 4 - k), 1)));
                }

                return System.Drawing.Color.FromArgb(Channel(5), Channel(3), Channel(1));
            }
        }
    }
}
