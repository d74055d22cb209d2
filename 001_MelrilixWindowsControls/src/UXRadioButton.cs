using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows radio button control with ex template.
    /// </summary>
    public class UXRadioButton : RadioButton
    {
        static UXRadioButton()
        {
            // Makes the theme look up a style keyed by UXRadioButton instead of the RadioButton
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXRadioButton), new FrameworkPropertyMetadata(typeof(UXRadioButton)));
        }
    }
}
