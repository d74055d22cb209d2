using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows content presenter control with ex template.
    /// </summary>
    public class UXContentPresenter : ContentPresenter
    {
        static UXContentPresenter()
        {
            // Makes the theme look up a style keyed by UXContentPresenter instead of the
            // ContentPresenter style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXContentPresenter), new FrameworkPropertyMetadata(typeof(UXContentPresenter)));
        }
    }
}
