/*
 * Subclasses Popup and overrides the default style key, so the theme style keyed to UXPopup is
 * used instead of the base one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXPopup : Popup
    {
        #region Constructors

        static UXPopup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXPopup), new FrameworkPropertyMetadata(typeof(UXPopup)));
        }

        #endregion
    }
}
