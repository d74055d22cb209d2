using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows user control control with ex template.
    /// </summary>
    public class UXUserControl : UserControl
    {
        static UXUserControl()
        {
            // Makes the theme look up a style keyed by UXUserControl instead of the UserControl
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXUserControl), new FrameworkPropertyMetadata(typeof(UXUserControl)));
        }
    }
}
