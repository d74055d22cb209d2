using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows text block control with ex template.
    /// </summary>
    public class UXTextBlock : TextBlock
    {
        static UXTextBlock()
        {
            // Makes the theme look up a style keyed by UXTextBlock instead of the TextBlock style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXTextBlock), new FrameworkPropertyMetadata(typeof(UXTextBlock)));
        }
    }
}
