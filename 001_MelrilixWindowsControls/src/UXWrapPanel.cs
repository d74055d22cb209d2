using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows wrap panel control with ex template.
    /// </summary>
    public class UXWrapPanel : WrapPanel
    {
        static UXWrapPanel()
        {
            // Makes the theme look up a style keyed by UXWrapPanel instead of the WrapPanel style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXWrapPanel), new FrameworkPropertyMetadata(typeof(UXWrapPanel)));
        }
    }
}
