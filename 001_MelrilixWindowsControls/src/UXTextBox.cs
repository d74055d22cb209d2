using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace Melrilix.Windows.Controls
{
	/// <summary>
	/// Represents a Windows text box control with ex template.
	/// </summary>
	public class UXTextBox : TextBox
	{
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "FxCop rule bug : it cannot detect if the static constructor is legitimate (i.e. static method call inside).")]
		static UXTextBox()
		{
			// Makes the theme look up a style keyed by UXTextBox instead of the TextBox style.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXTextBox), new FrameworkPropertyMetadata(typeof(UXTextBox)));
			// Hooks every Text change so that HasText stays in step. Without this, HasText would
			// stay at its false default.
			TextProperty.OverrideMetadata(typeof(UXTextBox), new FrameworkPropertyMetadata(TextPropertyChanged));
		}


		#region HasText

		/// <summary>
		/// Identifies the HasText dependency property.
		/// </summary>
		private static readonly DependencyPropertyKey HasTextKey =
			DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(UXTextBox), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the HasText dependency property.
		/// </summary>
		public static readonly DependencyProperty HasTextProperty =
			HasTextKey.DependencyProperty;


		/// <summary>
		/// Gets whether the Text value is not null or empty.
		/// </summary>
		public bool HasText
		{
			get { return (bool)GetValue(HasTextProperty); }
			// The setter is private, so only the text change callback updates this value, and
			// bindings can only read it.
			private set { SetValue(HasTextKey, value); }
		}

		#endregion

		#region Info

		/// <summary>
		/// Identifies the Info dependency property.
		/// </summary>
		public static readonly DependencyProperty InfoProperty =
			DependencyProperty.Register("Info", typeof(string), typeof(UXTextBox), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Gets or sets the info.
		/// </summary>
		/// <value>The info.</value>
		public string Info
		{
			get { return (string)GetValue(InfoProperty); }
			set { SetValue(InfoProperty, value); }
		}

		#endregion


		private static void TextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			// The cast is guarded because the callback is registered on the Text property, which
			// other types may also change.
			UXTextBox textBox = sender as UXTextBox;
			if (textBox != null)
			{
				// Null and empty text both count as no text. The value is written only when it
				// changes, which avoids redundant change notifications.
				bool hasText = !string.IsNullOrEmpty(textBox.Text); 
				if (hasText != textBox.HasText) textBox.HasText = hasText;
			}
		}
	}
}
