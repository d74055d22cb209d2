/*
 * Checks that MelrilixWindowsControls.dll, found beside the test assembly, embeds
 * themes/generic.baml in its g.resources. Only the resource keys are listed.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Melrilix.Tests
{
    public class ThemeTests
    {
        [Fact]
        public void TheControlsThemeIsCompiledWhereWpfLooksForIt()
        {
            // Read without loading its types, which need WPF.
            Assembly controls = Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(typeof(ThemeTests).Assembly.Location), "MelrilixWindowsControls.dll"));
            // Keys in g.resources are lowercased relative paths, so the exact string
            // "themes/generic.baml" is compared.
            using (var reader = new ResourceReader(controls.GetManifestResourceStream("MelrilixWindowsControls.g.resources")))
                Assert.Contains("themes/generic.baml", reader.Cast<DictionaryEntry>().Select(e => (string)e.Key));
        }
    }
}
