using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows expander control with ex template.
    /// </summary>
    public class UXExpander : Expander
    {
        static UXExpander()
        {
            // Makes the theme look up a style keyed by UXExpander instead of the Expander style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXExpander), new FrameworkPropertyMetadata(typeof(UXExpander)));
        }
    }
}
