/*
 * Code-behind for the warning window. It sets the shared app icon, opens the hl01 hyperlink's
 * target through the shell, and closes in ButtonBase_OnClick.
 */
#region

using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

#endregion

namespace LanvoRo.ThisApp;

public partial class WarningDialogue : INotifyPropertyChanged
{
    public WarningDialogue(string waringText =
        "The [AutoCAD] Merge Sheets add-in could not be automatically installed (free version).\nPlease download the premium version (trial) at:")
    {
        InitializeComponent();
        Icon = AppConfig.Instance.IconWindow;
        MainWarning.Text = waringText;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void HandleRequestNavigate1(object sender, RequestNavigateEventArgs e)
    {
        // The address is read from hl01 itself, not from the event arguments.
        var add = hl01.NavigateUri.ToString();
        Process.Start(new ProcessStartInfo(add) { UseShellExecute = true });
        e.Handled = true;
    }
    
    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
