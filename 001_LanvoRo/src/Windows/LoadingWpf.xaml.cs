/*
 * Loading window whose only code loads its XAML-defined content.
 */
using System.Windows;

namespace LanvoRo.Windows
{
    public partial class LoadingWpf : Window
    {
        public LoadingWpf()
        {
            InitializeComponent();
        }
    }
}
