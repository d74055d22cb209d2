using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows stack panel control with ex template.
    /// </summary>
    public class UXStackPanel : StackPanel
    {
        static UXStackPanel()
        {
            // Makes the theme look up a style keyed by UXStackPanel instead of the StackPanel
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXStackPanel), new FrameworkPropertyMetadata(typeof(UXStackPanel)));
        }
    }
}
