using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows list view control with ex template.
    /// </summary>
    public class UXListView : ListView
    {
        static UXListView()
        {
            // Makes the theme look up a style keyed by UXListView instead of the ListView style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXListView), new FrameworkPropertyMetadata(typeof(UXListView)));
        }
    }
}
