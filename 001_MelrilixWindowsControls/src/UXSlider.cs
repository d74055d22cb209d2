using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows slider control with ex template.
    /// </summary>
    public class UXSlider : Slider
    {
        static UXSlider()
        {
            // Makes the theme look up a style keyed by UXSlider instead of the Slider style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXSlider), new FrameworkPropertyMetadata(typeof(UXSlider)));
        }
    }
}
