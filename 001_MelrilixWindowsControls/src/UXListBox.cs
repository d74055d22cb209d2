using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows list box control with ex template.
    /// </summary>
    public class UXListBox : ListBox
    {
        static UXListBox()
        {
            // Makes the theme look up a style keyed by UXListBox instead of the ListBox style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXListBox), new FrameworkPropertyMetadata(typeof(UXListBox)));
        }
    }
}
