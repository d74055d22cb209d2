/*
 * Subclasses Thumb and overrides the default style key, so the theme style keyed to UXThumb is
 * used instead of the base one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXThumb : Thumb
    {
        #region Constructors

        static UXThumb()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXThumb), new FrameworkPropertyMetadata(typeof(UXThumb)));
        }

        #endregion
    }
}
