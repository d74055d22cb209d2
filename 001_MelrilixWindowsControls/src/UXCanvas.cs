/*
 * A canvas that, unlike a plain canvas, asks for enough room to hold the bounding box of its
 * children measured from its own origin. It also takes its default style from a style keyed to its
 * own type.
 */
using System.Windows;
using System.Windows.Controls;

using S = System;

namespace Melrilix.Windows.Controls
{
    /// <summary>
    /// Represents a Windows canvas panel control with ex template.
    /// </summary>
    public class UXCanvas : Canvas
    {
        static UXCanvas()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXCanvas), new FrameworkPropertyMetadata(typeof(UXCanvas)));
        }

        /// <summary>
        /// <see cref="M:System.Windows.FrameworkElement.MeasureOverride(System.Windows.Size)"/> 
        /// </summary>
        protected override System.Windows.Size MeasureOverride(Size constraint)
        {
            Size desiredSize = new Size();

            // Each child gets unlimited space, because a child's position and size on the canvas
            // do not depend on the panel's constraint.
            Size parentMeasure = new Size(double.PositiveInfinity, double.PositiveInfinity);

            foreach (UIElement child in InternalChildren)
            {
                if (child != null)
                {
                    // Measure desired size for each child
                    child.Measure(parentMeasure);

                    double childLeft = GetLeft(child);
                    // An unset Left or Top reads as NaN, so it counts as 0; a child 40 wide with
                    // no Left then widens the result to 40.
                    if (double.IsNaN(childLeft)) childLeft = 0;
                    double childTop = GetTop(child);
                    if (double.IsNaN(childTop)) childTop = 0;

                    // Maximize total Canvas size based on this child's bounds
                    desiredSize.Width = S.Math.Max(desiredSize.Width, (childLeft + child.DesiredSize.Width));
                    desiredSize.Height = S.Math.Max(desiredSize.Height, (childTop + child.DesiredSize.Height));
                }
            }

            // The constraint is ignored, so the result may exceed it; since the size starts at 0
            // and only grows, negative offsets never push it below zero.
            return desiredSize;
        }
    }
}
