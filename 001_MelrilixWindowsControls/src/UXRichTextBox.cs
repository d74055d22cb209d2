/*
 * A rich text box whose document can be bound through the BindableDocument dependency property,
 * and whose measure pass does not pass an infinite width to the base control. Each change to that
 * property runs a callback that writes the new value into Document.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics.CodeAnalysis;

using S = System;

namespace Melrilix.Windows.Controls
{
	/// <summary>
	/// Represents a Windows rich text box control with ex template.
	/// </summary>
	public class UXRichTextBox : RichTextBox
	{
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "FxCop rule bug : it cannot detect if the static constructor is legitimate (i.e. static method call inside).")]
		static UXRichTextBox()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXRichTextBox), new FrameworkPropertyMetadata(typeof(UXRichTextBox)));
		}


		#region BindableDocumentProperty

		/// <summary>
		/// Identifies the BindableDocument dependency property.
		/// </summary>
		public static readonly DependencyProperty BindableDocumentProperty =
			DependencyProperty.Register("BindableDocument", typeof(FlowDocument), typeof(UXRichTextBox), new FrameworkPropertyMetadata(BindableDocumentCallback));

		/// <summary>
		/// Gets or sets the bindable document.
		/// </summary>
		/// <value>The bindable document.</value>
		public FlowDocument BindableDocument
		{
			get { return (FlowDocument)GetValue(BindableDocumentProperty); }
			set { SetValue(BindableDocumentProperty, value); }
		}


		#endregion

		/// <summary>
		/// <see cref="M:System.Windows.FrameworkElement.MeasureOverride(System.Windows.Size)"/> 
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			// Only an infinite width is replaced, with the largest finite double; height passes
			// through unchanged.
			if (constraint.Width == S.Double.PositiveInfinity)
				constraint.Width = S.Double.MaxValue;

			return base.MeasureOverride(constraint);
		}

		private static void BindableDocumentCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			UXRichTextBox box = (UXRichTextBox)obj;
			FlowDocument document = (FlowDocument)e.NewValue;
			if (document == null)
			{
				// Null keeps the box's current document object and empties its blocks, rather than
				// assigning null to Document.
				document = box.Document;
				document.Blocks.Clear();
			}
			else if (document.Parent != null && document.Parent != box)
			{
				// A flow document can belong to only one parent, so one already hosted by another
				// element is replaced with the result of Clone. A document with no parent, or one
				// already owned by this box, is used as is.
				document = document.Clone();
			}
			box.Document = document;
		}

	}
}
