/*
 * Subclasses RepeatButton and overrides the default style key, so WPF applies a theme style keyed
 * to UXRepeatButton instead of the base style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXRepeatButton : RepeatButton
    {
        #region Constructors

        static UXRepeatButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXRepeatButton), new FrameworkPropertyMetadata(typeof(UXRepeatButton)));
        }

        #endregion
    }
}
