/*
 * Guide window that binds to itself and caps its guide text at the primary screen's width.
 */
using System.Windows;

namespace LanvoRo.Windows
{
    public partial class GuideWD : Window
    {
        public GuideWD()
        {
            InitializeComponent();
            DataContext = this;
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            GuideText.MaxWidth = screenWidth;
        }
    }
}
