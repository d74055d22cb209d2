/*
 * Tests that ProductInstallation, given a braced product id, finds an Inno Setup-style uninstall
 * key under the current user's registry. Each instance uses a fresh GUID so test runs never share
 * a key, and Dispose deletes whatever key was written. The tests expect four outcomes: a written
 * key reports IsInstalled with its location, source and parsed version; an absent key gives not
 * installed with a null version; an unparsable DisplayVersion gives 0.0.0.0.
 */
using System;
using Microsoft.Win32;
using MITEMEX.Taxprep;
using Xunit;

namespace MITEMEX.Tests
{
    // Reads the Inno Setup uninstall keys that these tests write into Mono's registry.
    public class ProductInstallationTests : IDisposable
    {
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// The braces are part of the id handed to ProductInstallation but are trimmed in KeyName,
        /// so the key reads as uppercase GUID followed by _is1.
        /// </summary>
        private readonly string productId = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";

        private string KeyName => UninstallKey + productId.Trim('{', '}') + "_is1";

        private void WriteUninstallKey(string displayVersion)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                key.SetValue("InstallLocation", "/opt/product");
                key.SetValue("DisplayVersion", displayVersion);
                key.SetValue("Inno Setup: App Path", "/opt/source");
            }
        }

        public void Dispose()
        {
            // Passing false stops the call from throwing when the key is absent, so the test that
            // never writes one still cleans up.
            Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
        }

        [Fact]
        public void FindsAnInstalledProductThroughItsUninstallKey()
        {
            WriteUninstallKey("2023.4.1.7");

            var installation = new ProductInstallation(productId);

            Assert.True(installation.IsInstalled);
            Assert.Equal("/opt/product", installation.InstallLocation);
            // The stored App Path has no trailing separator, but the source is expected to end
            // with one, so on Unix "/opt/source" becomes "/opt/source/".
            Assert.Equal("/opt/source" + System.IO.Path.DirectorySeparatorChar, installation.InstallSource);
            Assert.Equal(new Version(2023, 4, 1, 7), installation.ProductVersion);
        }

        [Fact]
        public void AMissingKeyLeavesTheProductNotInstalled()
        {
            var installation = new ProductInstallation(productId);

            Assert.False(installation.IsInstalled);
            Assert.Null(installation.ProductVersion);
        }

        [Fact]
        public void ABadVersionReadsAsZero()
        {
            WriteUninstallKey("not a version");

            var installation = new ProductInstallation(productId);

            Assert.True(installation.IsInstalled);
            Assert.Equal(new Version(0, 0, 0, 0), installation.ProductVersion);
        }
    }
}
