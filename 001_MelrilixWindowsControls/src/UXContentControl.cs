using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows content control with ex template.
    /// </summary>
    public class UXContentControl : ContentControl
    {
        static UXContentControl()
        {
            // Makes the theme look up a style keyed by UXContentControl instead of the
            // ContentControl style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXContentControl), new FrameworkPropertyMetadata(typeof(UXContentControl)));
        }
    }
}
