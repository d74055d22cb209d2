using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows grid splitter control with ex template.
    /// </summary>
    public class UXGridSplitter : GridSplitter
    {
        static UXGridSplitter()
        {
            // Makes the theme look up a style keyed by UXGridSplitter instead of the GridSplitter
            // style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXGridSplitter), new FrameworkPropertyMetadata(typeof(UXGridSplitter)));
        }
    }
}
