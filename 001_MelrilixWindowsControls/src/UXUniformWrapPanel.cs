using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace Melrilix.Windows.Controls
{
	/// <summary>
	/// Represents a special layout where each cell is of uniform size, the panel be either
	/// the width or height of the largest child element that it contains.
	/// </summary>
	public class UXUniformWrapPanel : UXWrapPanel
	{
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "FxCop rule bug : it cannot detect if the static constructor is legitimate (i.e. static method call inside).")]
		static UXUniformWrapPanel()
		{
			// Makes the theme look up a style keyed by UXUniformWrapPanel instead of the inherited
			// wrap panel style.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXUniformWrapPanel), new FrameworkPropertyMetadata(typeof(UXUniformWrapPanel)));
		}


		#region ItemOrdering

		/// <summary>
		/// Identifies the ItemOrdering dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemOrderingProperty =
			DependencyProperty.Register(
			"ItemOrdering", 
			typeof(Orientation), 
			typeof(UXUniformWrapPanel), 
			new PropertyMetadata(Orientation.Horizontal));

		/// <summary>
		/// Gets or sets the item ordering direction. Horizontal wrap is Left-to-Right, Top-to-Bottom. 
		/// Vertical wrap is Top-to-Bottom Left-to-Right. Default Orientation is Horizontal.
		/// </summary>
		/// <value>The orientation. Horizontal or Vertical. Default is Horizontal.</value>
		public Orientation ItemOrdering
		{
			get { return (Orientation)GetValue(ItemOrderingProperty); }
			set { SetValue(ItemOrderingProperty, value); }
		}

		#endregion

		#region ActualItemWidth


		/// <summary>
		/// Identifies the ActualItemWidth dependency property.
		/// </summary>
		private static readonly DependencyPropertyKey ActualItemWidthKey =
			DependencyProperty.RegisterReadOnly(
			"ActualItemWidth", 
			typeof(double), 
			typeof(UXUniformWrapPanel), 
			new FrameworkPropertyMetadata(0.0));

		/// <summary>
		/// Identifies the ActualItemWidth dependency property.
		/// </summary>
		public static readonly DependencyProperty ActualItemWidthProperty =
			ActualItemWidthKey.DependencyProperty;


		/// <summary>
		/// Gets the width of the item.
		/// </summary>
		/// <value>The width of the item.</value>
		public double ActualItemWidth
		{
			get { return (double)GetValue(ActualItemWidthProperty); }
			private set { SetValue(ActualItemWidthKey, value); }
		}

		#endregion

		#region ActualItemHeight

		/// <summary>
		/// Identifies the ActualItemHeight dependency property.
		/// </summary>
		private static readonly DependencyPropertyKey ActualItemHeightKey =
			DependencyProperty.RegisterReadOnly(
			"ActualItemHeight",
			typeof(double),
			typeof(UXUniformWrapPanel),
			new FrameworkPropertyMetadata(0.0));

		/// <summary>
		/// Identifies the ActualItemHeight dependency property.
		/// </summary>
		public static readonly DependencyProperty ActualItemHeightProperty =
			ActualItemHeightKey.DependencyProperty;


		/// <summary>
		/// Gets the height of the item.
		/// </summary>
		/// <value>The height of the item.</value>
		public double ActualItemHeight
		{
			get { return (double)GetValue(ActualItemHeightProperty); }
			private set { SetValue(ActualItemHeightKey, value); }
		}

		#endregion


		/// <summary>
		/// <see cref="M:System.Windows.FrameworkElement.ArrangeOverride(System.Size)"/> 
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Cells are filled in ItemOrdering order. Column and row counts divide by
			// ActualItemWidth and ActualItemHeight, which are set in MeasureOverride, so arrange
			// relies on a measure pass having run first.
			int currentColumn = 0;
			int currentRow = 0;
			int nbColumns = GetNbColumns(finalSize);
			int nbRows = GetNbRows(finalSize);
			foreach (UIElement child in InternalChildren)
			{
				// Only the offsets are rounded, not the cell sizes. For example, column 3 with an
				// item width of 33.4 gives x = Math.Round(100.2) = 100.
				double x = Math.Round(currentColumn * ActualItemWidth);
				double y = Math.Round(currentRow * ActualItemHeight);
				child.Arrange(new Rect(x, y, ActualItemWidth, ActualItemHeight));
				if (ItemOrdering == Orientation.Vertical)
				{
					// Vertical ordering fills a column top to bottom, then starts the next column
					// to the right.
					if (++currentRow >= nbRows) 
					{
						currentRow = 0; ++currentColumn;
					}
				}
				else
				{
					// Horizontal ordering fills a row left to right, then wraps to the next row.
					if (++currentColumn >= nbColumns) 
					{
						currentColumn = 0; ++currentRow;
					}
				}
			}
			// Returns the size of the cell grid rather than finalSize.
			return 
				new Size(
					ActualItemWidth * nbColumns,
					ActualItemHeight * nbRows);
		}

		/// <summary>
		/// <see cref="M:System.Windows.FrameworkElement.MeasureOverride(System.Windows.Size)"/> 
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			// Keeps the widest width and the tallest height separately, so the two maxima may come
			// from different children.
			Size totalChildSize = new Size(0, 0);
			foreach (UIElement child in InternalChildren)
			{
				child.Measure(constraint);
				totalChildSize.Width = Math.Max(totalChildSize.Width, child.DesiredSize.Width);
				totalChildSize.Height = Math.Max(totalChildSize.Height, child.DesiredSize.Height);
			}
			// An ItemHeight of zero or NaN means the height is taken from the tallest child and
			// rounded up, so 20.3 becomes 21.
			ActualItemHeight = (ItemHeight != 0 && !Double.IsNaN(ItemHeight))
				? ItemHeight
				: Math.Ceiling(totalChildSize.Height);
			// Follows the same rule for width: zero or NaN takes the widest child, rounded up.
			ActualItemWidth = (ItemWidth != 0 && !Double.IsNaN(ItemWidth))
				? ItemWidth
				: Math.Ceiling(totalChildSize.Width);
			// This must come after both item sizes are assigned, because the counts are computed
			// from them.
			int nbColumns = GetNbColumns(constraint);
			int nbRows = GetNbRows(constraint);
			return new Size(nbColumns * ActualItemWidth, nbRows * ActualItemHeight);
		}

		/// <summary>
		/// Branches on the inherited Orientation, not on ItemOrdering. In the horizontal case, the
		/// count is how many cells fit across, clamped to between 1 and the child count. For
		/// example, width 250, item width 60 and 10 children give 4 columns. Otherwise the count is
		/// derived from the row count, rounded up.
		/// </summary>
		private int GetNbColumns(Size constraint)
		{
			double nbChildren = InternalChildren.Count;
			if (Orientation == Orientation.Horizontal)
			{
				return (int)Math.Max(1, Math.Min(nbChildren, constraint.Width / ActualItemWidth));
			}
			else
			{
				int nbRows = GetNbRows(constraint);
				return (int)Math.Ceiling(nbChildren / nbRows);
			}
		}

		/// <summary>
		/// Horizontal rows are the ceiling of children divided by columns, so 10 children in 4
		/// columns give 3 rows. In the vertical case, the count is how many cells fit downward,
		/// with a minimum of 1.
		/// </summary>
		private int GetNbRows(Size constraint)
		{
			double nbChildren = InternalChildren.Count;
			if (Orientation == Orientation.Horizontal)
			{
				int nbColumns = GetNbColumns(constraint);
				return (int)Math.Ceiling(nbChildren / nbColumns);
			}
			else
			{
				return (int)Math.Max(1, Math.Min(nbChildren, constraint.Height / ActualItemHeight));
			}
		}

	}
}
