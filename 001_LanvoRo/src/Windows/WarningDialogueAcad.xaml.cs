/*
 * Three-button dialog that stores the clicked button in the static WarningResultNumber and closes:
 * restart gives 1, continue 2, cancel 3.
 */
using System.Windows;

namespace LanvoRo.Windows
{
    public partial class WarningDialogueAcad : Window
    {
        /// <summary>
        /// Never reset here, so closing without a button keeps the previous value.
        /// </summary>
        public static int WarningResultNumber;

        public WarningDialogueAcad()
        {
            InitializeComponent();
        }

        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            WarningResultNumber = 1;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            WarningResultNumber = 3;
            Close();
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            WarningResultNumber = 2;
            Close();
        }
    }
}
