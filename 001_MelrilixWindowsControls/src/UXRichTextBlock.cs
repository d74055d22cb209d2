using System.Windows;

namespace Melrilix.Windows.Controls
{
	/// <summary>
	/// Represents a Windows rich text block control with ex template.
	/// </summary>
	public class UXRichTextBlock : UXRichTextBox
    {
        static UXRichTextBlock()
        {
            // Makes the theme look up a style keyed by UXRichTextBlock instead of the
            // UXRichTextBox style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UXRichTextBlock), new FrameworkPropertyMetadata(typeof(UXRichTextBlock)));
        }
    }
}
