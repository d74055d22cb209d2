using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows grid panel control with ex template.
    /// </summary>
    public class UXGrid : Grid
    {
        static UXGrid()
        {
            // Makes the theme look up a style keyed by UXGrid instead of the Grid style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXGrid), new FrameworkPropertyMetadata(typeof(UXGrid)));
        }
    }
}
