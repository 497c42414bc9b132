/*
 * Code-behind for the info window. It uses the shared app icon, drags the window on any
 * left-button press, and closes when its button is clicked.
 */
#region

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

#endregion

namespace LanvoRo.ThisApp;

public partial class PluginInfo
{
    public PluginInfo()
    {
        InitializeComponent();
        Icon = AppConfig.Instance.IconWindow;
        MouseLeftButtonDown += (s, e) => DragMove();
    }

    private void HandleRequestNavigate1(object sender, RequestNavigateEventArgs e)
    {
        // Shell execution lets the default browser open the link, and Handled stops other handlers
        // from acting on the event.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
