using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows group box control with ex template.
    /// </summary>
    public class UXGroupBox : GroupBox
    {
        static UXGroupBox()
        {
            // Makes the theme look up a style keyed by UXGroupBox instead of the GroupBox style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXGroupBox), new FrameworkPropertyMetadata(typeof(UXGroupBox)));
        }
    }
}
