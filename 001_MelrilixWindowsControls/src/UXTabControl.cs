using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows tab control control with ex template.
    /// </summary>
    public class UXTabControl : TabControl
    {
        static UXTabControl()
        {
            // Makes the theme look up a style keyed by UXTabControl instead of the TabControl
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXTabControl), new FrameworkPropertyMetadata(typeof(UXTabControl)));
        }
    }
}
