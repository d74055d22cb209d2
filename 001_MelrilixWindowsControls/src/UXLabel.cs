using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows label control with ex template.
    /// </summary>
    public class UXLabel : Label
    {
        static UXLabel()
        {
            // Makes the theme look up a style keyed by UXLabel instead of the Label style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXLabel), new FrameworkPropertyMetadata(typeof(UXLabel)));
        }
    }
}
