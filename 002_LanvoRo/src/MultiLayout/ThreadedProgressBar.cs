/*
 * Shows a progress window on its own STA thread with its own dispatcher, so the window stays
 * responsive while the caller's thread does the export work. The caller writes status and percent
 * into the shared Data object, which the window is bound to. Cancel only sets a flag on Data, so
 * the caller has to poll it.
 */
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using LanvoRo.Windows;

namespace LanvoRo.MultiLayout
{
    public class ThreadedProgressBar
    {
        private Thread _uiThread;
        private ProgressWindow _window;
        public ProgressData Data { get; private set; }

        public ThreadedProgressBar(int maxItems)
        {
            Data = new ProgressData();

            _uiThread = new Thread(() =>
            {
                // The Revit flavour: it takes clicks, so Cancel can be pressed.
                _window = new ProgressWindow(false);
                _window.DataContext = Data; // Bind to the data object
                _window.ProgressBar.Maximum = 100;
                _window.BtnCancel.Click += (s, e) =>
                {
                    // Nothing here stops the work, so the exporting loop must check
                    // Data.IsCancelled between steps; the button is disabled so the flag is raised
                    // only once.
                    Data.IsCancelled = true;
                    Data.Status = "Canceling... Please wait for current step.";
                    _window.BtnCancel.IsEnabled = false;
                };
                // This runs on the window's thread, so it shuts down that thread's dispatcher,
                // which lets Dispatcher.Run return and the thread end.
                _window.Closed += (s, e) => Dispatcher.CurrentDispatcher.InvokeShutdown();
                _window.Show();
                Dispatcher.Run(); // Start the message pump for this thread
            });
            _uiThread.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the host process alive if the window is
            // never closed.
            _uiThread.IsBackground = true;
            _uiThread.Start();
        }

        public void Update(string message, double currentItem, double totalItems)
        {
            if (Data == null) return;
            Data.Status = message;
            // Item 3 of 12 gives 25, which matches the bar's Maximum of 100. The division is in
            // double, so a zero total gives infinity or NaN instead of throwing.
            Data.Percent = (currentItem / totalItems) * 100.0;
        }

        public void Close()
        {
            // Waits for the window thread to have made the window, so an early Close is not lost.
            SpinWait.SpinUntil(() => _window != null || !_uiThread.IsAlive);
            if (_window != null && _uiThread.IsAlive)
                _window.Dispatcher.Invoke(() => _window.Close());
        }
    }
}
