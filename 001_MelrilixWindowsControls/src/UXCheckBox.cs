using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows check box control with ex template.
    /// </summary>
    public class UXCheckBox : CheckBox
    {
        static UXCheckBox()
        {
            // Makes the theme look up a style keyed by UXCheckBox instead of the CheckBox style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXCheckBox), new FrameworkPropertyMetadata(typeof(UXCheckBox)));
        }
    }
}
