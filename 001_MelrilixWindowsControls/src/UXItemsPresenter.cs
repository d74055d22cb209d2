using System.Windows;
using System.Windows.Controls;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows items presenter control with ex template.
    /// </summary>
    public class UXItemsPresenter : ItemsPresenter
    {
        static UXItemsPresenter()
        {
            // Makes the theme look up a style keyed by UXItemsPresenter instead of the
            // ItemsPresenter style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXItemsPresenter), new FrameworkPropertyMetadata(typeof(UXItemsPresenter)));
        }
    }
}
