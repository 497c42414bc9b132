using LanvoRo.Support;

namespace LanvoRo.MultiLayout
{
    /// <summary>
    /// What ThreadedProgressBar's window is bound to: the status line and the percent shown, and
    /// the cancel flag its Cancel button raises for the export loop to poll.
    /// </summary>
    public class ProgressData : ViewModelBase
    {
        private string _status;
        private double _percent;

        public bool IsCancelled { get; set; }

        public string Status
        {
            get => _status;
            set { _status = value; OnPropertyChanged(); }
        }

        public double Percent
        {
            get => _percent;
            set { _percent = value; OnPropertyChanged(); }
        }
    }
}
