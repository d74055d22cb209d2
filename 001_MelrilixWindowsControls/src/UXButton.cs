using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows button control with ex template.
    /// </summary>
    public class UXButton : Button
    {
        static UXButton()
        {
            // Makes the theme look up a style keyed by UXButton instead of the Button style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXButton), new FrameworkPropertyMetadata(typeof(UXButton)));
        }
    }
}
