/*
 * Shows a modal message dialog with the given caption and text and returns which button was
 * pressed, like the standard WPF MessageBox. MyMsgBox.Show is the entry point: a call from a
 * non-UI thread is re-run on the application dispatcher and returns that call's result. Show then
 * builds a CustomMessageWindow, whose constructor picks the visible buttons and their Enter and
 * Escape roles from the MessageBoxButton value. It places the window, blocks in ShowDialog, and
 * reads Result, which only the button click handlers set.
 */
using System.Windows;

namespace LanvoRo.LanvoRoMessageBox
{
    public partial class CustomMessageWindow
    {
        /// <summary>
        /// Only the four button handlers change this, so closing the window any other way makes
        /// MyMsgBox.Show return None.
        /// </summary>
        public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

        public CustomMessageWindow(string message,
                                   string caption,
                                   MessageBoxButton buttons,
                                   MessageBoxImage icon)
        {
            InitializeComponent();

            Title = caption;
            txtMessage.Text = message;

            SetupButtons(buttons);
        }

        /// <summary>
        /// IsDefault picks the button that Enter triggers and IsCancel the one Escape triggers; the
        /// OK and YesNo cases set no cancel button, so Escape has no button to trigger there.
        /// </summary>
        private void SetupButtons(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    btnOK.Visibility = Visibility.Visible;
                    btnOK.IsDefault = true;
                    break;

                case MessageBoxButton.OKCancel:
                    btnOK.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    btnOK.IsDefault = true;
                    btnCancel.IsCancel = true;
                    break;

                case MessageBoxButton.YesNo:
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    btnYes.IsDefault = true;
                    break;

                case MessageBoxButton.YesNoCancel:
                    btnYes.Visibility = Visibility.Visible;
                    btnNo.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                    btnYes.IsDefault = true;
                    btnCancel.IsCancel = true;
                    break;
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Yes;
            // DialogResult is true for Yes and OK and false for No and Cancel, so callers needing
            // the exact choice must read Result.
            DialogResult = true;
            Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.No;
            DialogResult = false;
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            DialogResult = false;
            Close();
        }
    }

    public static class MyMsgBox
    {
        public static MessageBoxResult Show(
            string message,
            string caption = "LanvoRo Notification!",
            MessageBoxButton buttons = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None)
        {
            // Nếu chạy trên Application
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                // Gọi lại Show() trên thread UI
                return Application.Current.Dispatcher.Invoke(() =>
                    Show(message, caption, buttons, icon));
            }

            // Chạy trên UI thread
            var wnd = new CustomMessageWindow(message, caption, buttons, icon);

            // The owner is set only when the main window is visible; if assigning it throws, the
            // dialog still opens centred on the screen.
            if (Application.Current?.MainWindow is Window mainWindow &&
                mainWindow.IsVisible)
            {
                try
                {
                    wnd.Owner = mainWindow;
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                catch
                {
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            else
            {
                wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // With no visible owner the dialog is made topmost so that other windows do not
                // cover it.
                wnd.Topmost = true;
            }

            // ShowDialog blocks until a handler closes the window, so Result is final when it is
            // read.
            wnd.ShowDialog();
            return wnd.Result;
        }
    }
}
