using System.Windows;
using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;

namespace Melrilix.Windows.Controls
{
	/// <summary>
	/// Represents a button that has rich content capabilities.
	/// </summary>
	public class UXCommandLink : UXButton
	{
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "FxCop rule bug : it cannot detect if the static constructor is legitimate (i.e. static method call inside).")]
		static UXCommandLink()
		{
			// Makes the theme look up a style keyed by UXCommandLink instead of the UXButton
			// style.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXCommandLink), new FrameworkPropertyMetadata(typeof(UXCommandLink)));
		}


		#region Icon

		/// <summary>
		/// Identifies the Icon dependency property.
		/// </summary>
		public static readonly DependencyProperty IconProperty =
			DependencyProperty.Register(
			"Icon",
			typeof(ImageSource),
			typeof(UXCommandLink),
			new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Gets or sets the image.
		/// </summary>
		/// <value>The image.</value>
		public ImageSource Icon
		{
			// The template reads this value; setting it has no effect on the button's own Content.
			get { return (ImageSource)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

		#endregion

		#region Title

		/// <summary>
		/// Identifies the Title dependency property.
		/// </summary>
		public static readonly DependencyProperty TitleProperty =
			DependencyProperty.Register(
			"Title",
			typeof(string),
			typeof(UXCommandLink),
			new FrameworkPropertyMetadata(null));


		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title
		{
			// This is a plain string, shown separately from Title by the template.
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		#endregion

		#region Description

		/// <summary>
		/// Identifies the Description dependency property.
		/// </summary>
		public static readonly DependencyProperty DescriptionProperty =
			DependencyProperty.Register(
			"Description",
			typeof(string),
			typeof(UXCommandLink),
			new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Gets or sets the hint.
		/// </summary>
		/// <value>The hint.</value>
		public string Description
		{
			// A template bound here should expect null when no description is set.
			get { return (string)GetValue(DescriptionProperty); }
			set { SetValue(DescriptionProperty, value); }
		}

		#endregion

	}
}
