/*
 * Subclasses TabPanel and overrides the default style key, so the theme style keyed to UXTabPanel
 * is used instead of the base one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXTabPanel : TabPanel
    {
        #region Constructors

        static UXTabPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXTabPanel), new FrameworkPropertyMetadata(typeof(UXTabPanel)));
        }

        #endregion
    }
}
