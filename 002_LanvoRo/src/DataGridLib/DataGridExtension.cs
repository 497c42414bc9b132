using System.Windows;
using System.Windows.Media;

namespace LanvoRo.DataGridLib
{
    public static class DataGridExtension
    {
        /// <summary>The nearest visual ancestor of type T (a cell's DataGridRow, for example), or null.</summary>
        public static T GetParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null && parent is not T) parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }
    }
}
