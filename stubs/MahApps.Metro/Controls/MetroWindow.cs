// Stand-in for MahApps.Metro (not served by any registry): a plain WPF window under the
// library's name and XAML namespace, so that MITEMEX's views compile and show as ordinary windows.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.None)]

namespace MahApps.Metro.Controls
{
    /// <summary>A plain window standing in for the Metro-styled window.</summary>
    public class MetroWindow : Window
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>Result of a message dialog (the namespace is imported by MITEMEX).</summary>
    public enum MessageDialogResult
    {
        Canceled = -1,
        Negative = 0,
        Affirmative = 1
    }
}
