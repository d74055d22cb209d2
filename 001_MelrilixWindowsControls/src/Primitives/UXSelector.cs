/*
 * Subclasses Selector and overrides the default style key, so the theme style keyed to UXSelector
 * is used instead of the base one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXSelector : Selector
    {
        #region Constructors

        static UXSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXSelector), new FrameworkPropertyMetadata(typeof(UXSelector)));
        }

        #endregion
    }
}
