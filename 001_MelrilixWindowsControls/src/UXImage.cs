using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows image control with ex template.
    /// </summary>
    public class UXImage : Image
    {
        static UXImage()
        {
            // Makes the theme look up a style keyed by UXImage instead of the Image style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXImage), new FrameworkPropertyMetadata(typeof(UXImage)));
        }
    }
}
