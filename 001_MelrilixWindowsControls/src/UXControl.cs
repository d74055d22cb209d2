using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows control with ex template.
    /// </summary>
    public class UXControl : Control
    {
        static UXControl()
        {
            // Makes the theme look up a style keyed by UXControl instead of the Control style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXControl), new FrameworkPropertyMetadata(typeof(UXControl)));
        }
    }
}
