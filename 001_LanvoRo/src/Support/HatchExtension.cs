namespace LanvoRo.Support;

/// <summary>
/// Wraps a hatch for a selectable list of hatch patterns; FullName is the hatch's pattern name.
/// </summary>
public class HatchExtension : ViewModelBase
{
    public Hatch HatchObj { get; set; }
    public string FullName { get; set; }
    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (value == _isSelected) return;
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public HatchExtension(Hatch hatch)
    {
        HatchObj = hatch;
        FullName = hatch.PatternName;
    }
}
