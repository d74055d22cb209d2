using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows virtualizing stack panel control with ex template.
    /// </summary>
    public class UXVirtualizingStackPanel : VirtualizingStackPanel
    {
        static UXVirtualizingStackPanel()
        {
            // Makes the theme look up a style keyed by UXVirtualizingStackPanel instead of the
            // VirtualizingStackPanel style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXVirtualizingStackPanel), new FrameworkPropertyMetadata(typeof(UXVirtualizingStackPanel)));
        }
    }
}
