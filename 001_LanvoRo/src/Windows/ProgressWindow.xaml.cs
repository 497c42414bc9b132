/*
 * Progress window with two modes fixed at construction. In the AutoCAD mode it shows an
 * interaction warning and lets clicks pass through once its handle exists. From Loaded it checks
 * every second on a thread-pool timer for AutoCAD error windows, and warns and closes itself when
 * one appears. The other mode shows Cancel while data is bound. UpdateProgress works from any
 * thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using LanvoRo.Localization;
using LanvoRo.LanvoRoMessageBox;

namespace LanvoRo.Windows
{
    public partial class ProgressWindow : Window
    {
        private static readonly string[] _crashTitles = { "AutoCAD Error Report", "AutoCAD Alert", "AutoCAD Error Aborting" };

        /// <summary>
        /// Exists only in the AutoCAD mode; it is created stopped and started by Loaded.
        /// </summary>
        private Timer _backgroundCrashTimer;

        private const uint WM_CLOSE = 0x0010;
        private const uint WM_KEYDOWN = 0x0100;
        private const uint WM_KEYUP = 0x0101;
        private const int VK_RETURN = 0x0D;
        private const int VK_ESCAPE = 0x1B;
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_LAYERED = 0x00080000;

        /// <summary>
        /// With a null class name, FindWindow matches top-level windows on their whole title alone
        /// and returns zero when none has it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        private static extern nint FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(nint hWnd);

        [DllImport("user32.dll", EntryPoint = "PostMessage", SetLastError = true)]
        private static extern bool PostMessage(nint hWnd, uint Msg, nint wParam, nint lParam);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(nint hwnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(nint hwnd, int index, int newStyle);

        /// <summary>
        /// False for the Revit callers: no AutoCAD warning or crash watch, and the window takes
        /// clicks.
        /// </summary>
        private readonly bool _forAutoCad;

        public ProgressWindow() : this(true)
        {
        }

        /// <summary>
        /// The Revit flavour (forAutoCad false) shows the Status and Percent of the progress data it
        /// is bound to (its DataContext), and a Cancel button once it is bound; the caller handles
        /// the click.
        /// </summary>
        public ProgressWindow(bool forAutoCad)
        {
            InitializeComponent();
            _forAutoCad = forAutoCad;
            if (forAutoCad)
            {
                SetupLanguage();
                // An infinite due time and period create the timer stopped, so no check runs
                // before the window has loaded.
                _backgroundCrashTimer = new Timer(CheckForCrash_Callback, null, Timeout.Infinite, Timeout.Infinite);
                Loaded += ProgressWindow_Loaded;
            }
            else
            {
                lblWarningInteraction.Visibility = Visibility.Collapsed;
                // Keeps the Status binding, which replaces this text once data is bound.
                TbProgress.SetCurrentValue(System.Windows.Controls.TextBlock.TextProperty, TranslationManager.Translate("Msg_Preparing", "Preparing..."));
                BtnCancel.Content = TranslationManager.Translate("Common_BtnCancel", "CANCEL");
                // Cancel is visible only while a DataContext is set; setting it back to null hides
                // the button again.
                DataContextChanged += (s, e) => BtnCancel.Visibility = e.NewValue == null ? Visibility.Collapsed : Visibility.Visible;
            }
            Closed += ProgressWindow_Closed;
        }

        private void SetupLanguage()
        {
            lblWarningInteraction.Text = TranslationManager.Translate("Msg_AvoidInteraction", "Avoid interacting with AutoCAD until the task is finished to prevent it from crashing.");
            TbProgress.Text = TranslationManager.Translate("Msg_Preparing", "Preparing...");
        }

        private void ProgressWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The first check runs one second after load, then every second; callbacks run on
            // thread-pool threads, so UI work goes through the Dispatcher.
            _backgroundCrashTimer.Change(1000, 1000);
        }

        private void ProgressWindow_Closed(object sender, EventArgs e)
        {
            _backgroundCrashTimer?.Dispose();
        }

        private void CheckForCrash_Callback(object state)
        {
            // Every exception is swallowed, since one escaping a thread-pool timer callback would
            // end the process.
            try
            {
                if (CheckForCrashDialog())
                {
                    // Invoke runs on the UI thread and blocks this callback until it is done; the
                    // timer is stopped before Close so no further check starts, and Closed then
                    // disposes it.
                    Dispatcher.Invoke(() =>
                    {
                        _backgroundCrashTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        Close();
                    });
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true at the first listed title found, after showing the MyMsgBox warning on the
        /// calling thread; returns false when none is open.
        /// </summary>
        public static bool CheckForCrashDialog()
        {
            foreach (string title in _crashTitles)
            {
                nint handle = FindWindow(null, title);
                if (handle != IntPtr.Zero)
                {
                    MyMsgBox.Show("AutoCAD crashing...", "WARNING!!!", MessageBoxButton.OK, MessageBoxImage.Error);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Off the UI thread it calls itself again through Dispatcher.Invoke, so the caller waits
        /// for the update. A null or empty message keeps the text: UpdateProgress(40) only moves
        /// the bar.
        /// </summary>
        public void UpdateProgress(double percent, string message = null)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => UpdateProgress(percent, message));
            }
            else
            {
                ProgressBar.Value = percent;
                if (!string.IsNullOrEmpty(message))
                {
                    TbProgress.Text = message;
                }
            }
        }

        /// <summary>
        /// The native handle first exists here, so click-through cannot be set in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (_forAutoCad) EnableClickThrough();
        }

        /// <summary>
        /// OR adds WS_EX_TRANSPARENT and keeps the other extended style bits, so mouse input goes
        /// to the windows beneath; DisableClickThrough clears just that bit with AND NOT.
        /// </summary>
        public void EnableClickThrough()
        {
            nint hwnd = new WindowInteropHelper(this).Handle;
            int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_TRANSPARENT);
        }

        public void DisableClickThrough()
        {
            nint hwnd = new WindowInteropHelper(this).Handle;
            int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle & ~WS_EX_TRANSPARENT);
        }
    }
}
