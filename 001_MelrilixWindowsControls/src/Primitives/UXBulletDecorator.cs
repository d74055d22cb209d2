/*
 * Subclasses BulletDecorator and overrides the default style key, so WPF looks up a theme style
 * keyed to UXBulletDecorator instead of the base type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Melrilix.Windows.Controls.Primitives
{
    public class UXBulletDecorator : BulletDecorator
    {
        #region Constructors

        static UXBulletDecorator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UXBulletDecorator), new FrameworkPropertyMetadata(typeof(UXBulletDecorator)));
        }

        #endregion
    }
}
