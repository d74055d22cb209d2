using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows tree view control with ex template.
    /// </summary>
    public class UXTreeView : TreeView
    {
        static UXTreeView()
        {
            // Makes the theme look up a style keyed by UXTreeView instead of the TreeView style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXTreeView), new FrameworkPropertyMetadata(typeof(UXTreeView)));
        }
    }
}
