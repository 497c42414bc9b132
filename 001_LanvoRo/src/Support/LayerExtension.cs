using System.Windows.Media;

namespace LanvoRo.Support;

/// <summary>
/// Wraps a layer for a selectable list, with its color as a brush and the states the converter
/// shows. The values are copied when it is created.
/// </summary>
public class LayerExtension : ViewModelBase
{
    public LayerTableRecord Layer { get; set; }
    public string FullName { get; set; }
    public Brush ColorBrush { get; set; }
    public bool IsFrozen { get; set; }
    public bool IsHidden { get; set; }
    public bool IsLocked { get; set; }
    public LineWeight LineWeight { get; set; }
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
    public ObjectId LayerId { get; set; }

    public LayerExtension(LayerTableRecord layer)
    {
        Layer = layer;
        FullName = layer.Name;
        var color = layer.Color.ColorValue;
        ColorBrush = new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
        IsFrozen = layer.IsFrozen;
        IsHidden = layer.IsHidden;
        IsLocked = layer.IsLocked;
        LineWeight = layer.LineWeight;
        LayerId = layer.Id;
    }
}
