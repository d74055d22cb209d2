using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows separator control with ex template.
    /// </summary>
    public class UXSeparator : Separator
    {
        static UXSeparator()
        {
            // Makes the theme look up a style keyed by UXSeparator instead of the Separator style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXSeparator), new FrameworkPropertyMetadata(typeof(UXSeparator)));
        }
    }
}
