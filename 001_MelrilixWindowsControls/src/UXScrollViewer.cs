using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows scroll viewer control with ex template.
    /// </summary>
    public class UXScrollViewer : ScrollViewer
    {
        static UXScrollViewer()
        {
            // Makes the theme look up a style keyed by UXScrollViewer instead of the ScrollViewer
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXScrollViewer), new FrameworkPropertyMetadata(typeof(UXScrollViewer)));
        }
    }
}
