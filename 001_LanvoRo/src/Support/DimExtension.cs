namespace LanvoRo.Support;

/// <summary>
/// Wraps a dimension style for a selectable list. The name and id are copied when it is created.
/// </summary>
public class DimExtension : ViewModelBase
{
    public DimStyleTableRecord DimStyle { get; set; }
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
    public ObjectId DimStyleId { get; set; }

    public DimExtension(DimStyleTableRecord dimStyle)
    {
        DimStyle = dimStyle;
        FullName = dimStyle.Name;
        DimStyleId = dimStyle.Id;
    }
}
