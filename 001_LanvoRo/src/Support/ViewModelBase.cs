/*
 * Raises PropertyChanged for bindable classes; with no name given, the calling member's name is
 * sent.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanvoRo.Support;

public class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
