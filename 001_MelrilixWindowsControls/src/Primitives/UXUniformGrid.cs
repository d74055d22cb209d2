/*
 * Subclasses UniformGrid and overrides the default style key, so WPF applies a theme style keyed
 * to UXUniformGrid instead of the base style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXUniformGrid : UniformGrid
    {
        #region Constructors

        static UXUniformGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXUniformGrid), new FrameworkPropertyMetadata(typeof(UXUniformGrid)));
        }

        #endregion
    }
}
