using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows combo box control with ex template.
    /// </summary>
    public class UXComboBox : ComboBox
    {
        static UXComboBox()
        {
            // Makes the theme look up a style keyed by UXComboBox instead of the ComboBox style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXComboBox), new FrameworkPropertyMetadata(typeof(UXComboBox)));
        }
    }
}
