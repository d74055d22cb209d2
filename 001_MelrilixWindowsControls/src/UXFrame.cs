using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows frame control with ex template.
    /// </summary>
    public class UXFrame : Frame
    {
        static UXFrame()
        {
            // Makes the theme look up a style keyed by UXFrame instead of the Frame style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXFrame), new FrameworkPropertyMetadata(typeof(UXFrame)));
        }
    }
}
