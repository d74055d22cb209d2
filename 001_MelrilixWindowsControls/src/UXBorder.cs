using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows border control with ex template.
    /// </summary>
    public class UXBorder : Border
    {
        static UXBorder()
        {
            // Makes the theme look up a style keyed by UXBorder instead of the Border style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXBorder), new FrameworkPropertyMetadata(typeof(UXBorder)));
        }
    }
}
