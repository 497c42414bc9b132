/*
 * Keeps its Retry button disabled for five seconds, counting the remaining seconds down on the
 * button, then enables it. The caller reads IsRetry after the dialog closes to tell Retry from
 * Cancel.
 */
using System.Windows;
using System.Windows.Threading;

namespace LanvoRo.Settings
{
    public partial class WaitAutoCadDialog : Window
    {
        /// <summary>
        /// Stays false when the window is closed from its title bar, so that case counts as Cancel.
        /// </summary>
        public bool IsRetry { get; private set; } = false;
        private int _countdown = 5;
        private readonly DispatcherTimer _timer;

        public WaitAutoCadDialog()
        {
            InitializeComponent();

            _timer = new DispatcherTimer();
            _timer.Interval = System.TimeSpan.FromSeconds(1); // mỗi giây giảm 1
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private void Timer_Tick(object sender, System.EventArgs e)
        {
            _countdown--;
            if (_countdown > 0)
            {
                BtnRetry.Content = $"Retry ({_countdown})";
            }
            else
            {
                _timer.Stop();
                BtnRetry.Content = $"Retry";
                BtnRetry.IsEnabled = true;
            }
        }

        private void BtnRetry_Click(object sender, RoutedEventArgs e)
        {
            IsRetry = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsRetry = false;
            Close();
        }
    }
}
