using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows dock panel control with ex template.
    /// </summary>
    public class UXDockPanel : DockPanel
    {
        static UXDockPanel()
        {
            // Makes the theme look up a style keyed by UXDockPanel instead of the DockPanel style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXDockPanel), new FrameworkPropertyMetadata(typeof(UXDockPanel)));
        }
    }
}
