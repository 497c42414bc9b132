/*
 * Progress window whose bar is stretched to the primary screen's full width when constructed.
 */
using System.Windows;

namespace LanvoRo.ThisApp
{
    public partial class ProgressBarWd : Window
    {
        private static string _getSheetName;

        public ProgressBarWd()
        {
            InitializeComponent();
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            ProgressBar.Width = screenWidth;
        }
    }
}
