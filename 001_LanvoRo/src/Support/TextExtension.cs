/*
 * Wraps a text style record as a selectable list item; its name and id are copied once, at
 * construction.
 */
namespace LanvoRo.Support;

public class TextExtension : ViewModelBase
{
    public TextStyleTableRecord TextStyle { get; set; }
    public string FullName { get; set; }
    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Notifies only on a real change.
            if (value == _isSelected) return;
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }
    public ObjectId TextStyleId { get; set; }
    

    public TextExtension(TextStyleTableRecord textStyle)
    {
        TextStyle = textStyle;
        FullName = textStyle.Name;
        TextStyleId = textStyle.Id;
    }
}
