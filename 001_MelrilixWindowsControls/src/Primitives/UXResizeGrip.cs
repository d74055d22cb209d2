/*
 * Subclasses ResizeGrip and overrides the default style key, so the theme style keyed to
 * UXResizeGrip is used instead of the base one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXResizeGrip : ResizeGrip
    {
        #region Constructors

        static UXResizeGrip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXResizeGrip), new FrameworkPropertyMetadata(typeof(UXResizeGrip)));
        }

        #endregion
    }
}
