/*
 * Lists the AutoCAD color index, 1 to 255, each number beside its color, for the color numbers of
 * a layer text file. The picked number shows below the list, where it can be copied.
 */
using System.Linq;
using System.Windows;

namespace LanvoRo.Settings
{
    public partial class AciColorList : Window
    {
        public AciColorList()
        {
            InitializeComponent();
            Icon = AppConfig.Instance.IconWindow;
            ColorList.ItemsSource = Enumerable.Range(1, 255).Select(i => new AciColor(i)).ToList();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

    /// <summary>
    /// One color of the index: 1-6 the primary hues, 7 white, 8 and 9 grays, 10-249 a hue every 15
    /// degrees in five shades (odd numbers paler), 250-255 grays.
    /// </summary>
    public class AciColor
    {
        private static readonly int[] Shades = { 255, 204, 153, 127, 76 };
        private static readonly int[] Grays = { 51, 80, 105, 130, 190, 255 };

        public AciColor(int index)
        {
            Index = index;
            int[] rgb;
            if (index >= 7 && index <= 9 || index >= 250)
            {
                int gray = index == 7 ? 255 : index == 8 ? 128 : index == 9 ? 192 : Grays[index - 250];
                rgb = new[] { gray, gray, gray };
            }
            else
            {
                double hue = index < 7 ? (index - 1) * 60 : (index / 10 - 1) * 15;
                double value = index < 7 ? 255 : Shades[index % 10 / 2];
                double saturation = index >= 10 && index % 2 == 1 ? .5 : 1;
                int Channel(int n)
                {
                    double k = (n + hue / 60) % 6;
                    return (int)(value - value * saturation * System.Math.Max(0, System.Math.Min(System.Math.Min(k, 4 - k), 1)));
                }
                rgb = new[] { Channel(5), Channel(3), Channel(1) };
            }
            Rgb = $"#{rgb[0]:X2}{rgb[1]:X2}{rgb[2]:X2}";
        }

        public int Index { get; }

        /// <summary>"#RRGGBB", which the list's swatches take as their brush.</summary>
        public string Rgb { get; }
    }
}
