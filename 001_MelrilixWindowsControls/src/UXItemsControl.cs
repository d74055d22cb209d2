using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows items control with ex template.
    /// </summary>
    public class UXItemsControl : ItemsControl
    {
        static UXItemsControl()
        {
            // Makes the theme look up a style keyed by UXItemsControl instead of the ItemsControl
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXItemsControl), new FrameworkPropertyMetadata(typeof(UXItemsControl)));
        }
    }
}
