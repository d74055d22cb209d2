/*
 * Subclasses StatusBar and overrides the default style key, so the theme style keyed to
 * UXStatusBar is used instead of the base one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXStatusBar : StatusBar
    {
        #region Constructors

        static UXStatusBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXStatusBar), new FrameworkPropertyMetadata(typeof(UXStatusBar)));
        }

        #endregion
    }
}
