using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Melrilix.Windows.Controls
{
    /// <summary>Helpers of FlowDocument.</summary>
    public static class FlowDocumentExtensions
    {
        /// <summary>True when the document has no blocks or only blank text.</summary>
        public static bool IsEmpty(this FlowDocument document)
        {
            return document.Blocks.Count == 0
                || string.IsNullOrWhiteSpace(new TextRange(document.ContentStart, document.ContentEnd).Text);
        }

        /// <summary>A copy of the document, made through its XAML.</summary>
        public static FlowDocument Clone(this FlowDocument document)
        {
            using (var stream = new MemoryStream())
            {
                XamlWriter.Save(document, stream);
                stream.Position = 0;
                return (FlowDocument)XamlReader.Load(stream);
            }
        }
    }
}
