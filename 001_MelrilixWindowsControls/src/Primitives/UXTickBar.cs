/*
 * Subclasses TickBar and overrides the default style key, so the theme style keyed to UXTickBar is
 * used instead of the base one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXTickBar : TickBar
    {
        #region Constructors

        static UXTickBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXTickBar), new FrameworkPropertyMetadata(typeof(UXTickBar)));
        }

        #endregion
    }
}
