using System.Windows.Forms;

namespace LanvoRo.LanvoRoMessageBox
{
    /// <summary>
    /// A message box that shows its text and closes itself after the given milliseconds (or when
    /// the user closes it); the constructor returns once it is closed.
    /// </summary>
    public class AutoClosingMessageBox
    {
        public AutoClosingMessageBox(string text, string caption, int timeout)
        {
            using (var form = new Form
            {
                Text = caption,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                TopMost = true
            })
            using (var timer = new Timer { Interval = timeout })
            {
                form.Controls.Add(new Label { Text = text, AutoSize = true, Padding = new Padding(20) });
                timer.Tick += (sender, e) => form.Close();
                form.Shown += (sender, e) => timer.Start();
                form.ShowDialog();
            }
        }
    }
}
