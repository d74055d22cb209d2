using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows progress bar control with ex template.
    /// </summary>
    public class UXProgressBar : ProgressBar
    {
        static UXProgressBar()
        {
            // Makes the theme look up a style keyed by UXProgressBar instead of the ProgressBar
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXProgressBar), new FrameworkPropertyMetadata(typeof(UXProgressBar)));
        }
    }
}
