/*
 * Subclasses ScrollBar and overrides the default style key, so the theme style keyed to
 * UXScrollBar is used instead of the base one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXScrollBar : ScrollBar
    {
        #region Constructors

        static UXScrollBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXScrollBar), new FrameworkPropertyMetadata(typeof(UXScrollBar)));
        }

        #endregion
    }
}
