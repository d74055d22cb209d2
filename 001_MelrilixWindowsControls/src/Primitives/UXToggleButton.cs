/*
 * Subclasses ToggleButton and overrides the default style key, so WPF applies a theme style keyed
 * to UXToggleButton instead of the base style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXToggleButton : ToggleButton
    {
        #region Constructors

        static UXToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXToggleButton), new FrameworkPropertyMetadata(typeof(UXToggleButton)));
        }

        #endregion
    }
}
