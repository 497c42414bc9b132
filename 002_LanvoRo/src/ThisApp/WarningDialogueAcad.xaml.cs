/*
 * Code-behind for an OK/Cancel warning dialog. OK sets DialogResult to true and Cancel sets it to
 * false, which closes the window and becomes the return value of ShowDialog.
 */
#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

#endregion

namespace LanvoRo.ThisApp;

public partial class WarningDialogueAcad
{
    public WarningDialogueAcad()
    {
        InitializeComponent();
        AppConfig conf = new();
        Icon = conf.IconWindow;
        WarningIcon.Source = new BitmapImage(new Uri(Path.Combine(conf.ImageFolder, "general-warning-sign-96.png")));
    }

    private void btnRestart_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
    
    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }    
}
