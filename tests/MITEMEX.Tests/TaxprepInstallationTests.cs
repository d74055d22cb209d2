/*
 * Tests that TaxprepInstallation locates its install directory through an uninstall key and reads
 * the unlock code from System.Installer.dat inside it. The constructor creates a unique temporary
 * directory and a matching key, and Dispose removes both. WriteInstallerFile stores one section
 * and key value through TCCHSystemSecurity before a TaxprepInstallation is constructed, so each
 * test controls what the installer file holds.
 */
using System;
using System.IO;
using GalnoRix;
using Microsoft.Win32;
using MITEMEX.Taxprep;
using Xunit;

namespace MITEMEX.Tests
{
    public class TaxprepInstallationTests : IDisposable
    {
        private readonly Guid productId = Guid.NewGuid();
        private readonly string installDir = Path.Combine(Path.GetTempPath(), "taxprep-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The "D" format gives the GUID without braces, which matches the GUID_is1 key name form.
        /// </summary>
        private string KeyName => @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + productId.ToString("D").ToUpperInvariant() + "_is1";

        public TaxprepInstallationTests()
        {
            Directory.CreateDirectory(installDir);
            using (var key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                key.SetValue("InstallLocation", installDir);
                key.SetValue("DisplayVersion", "2023.1.0.0");
                key.SetValue("Inno Setup: App Path", installDir);
            }
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
            Directory.Delete(installDir, true);
        }

        private void WriteInstallerFile(string section, string key, string value)
        {
            ICCHOrganizedSecurity security = new TCCHSystemSecurity();
            security.Initialize(Path.Combine(installDir, "System.Installer.dat"));
            security.SetData(section, key, value);
            security.Save();
        }

        [Fact]
        public void ReadsTheUnlockKeyOfTheInstalledProduct()
        {
            WriteInstallerFile("Application", "UnlockKey", "ABCD-1234");

            var installation = new TaxprepInstallation(productId, "t1_taxprep_2023");

            // The stored "ABCD-1234" is expected back lowercased. The name "taxprep t1 2023" is
            // expected from the code "t1_taxprep_2023".
            Assert.Equal("abcd-1234", installation.UnlockCode);
            Assert.Equal("taxprep t1 2023", installation.ProductName);
        }

        [Fact]
        public void NoInstallerFileOrNoKeyGivesAnEmptyUnlockCode()
        {
            Assert.Equal("", new TaxprepInstallation(productId, "t1_taxprep_2023").UnlockCode);

            WriteInstallerFile("Application", "Other", "x");
            // A file that exists but lacks an UnlockKey entry also yields "". For
            // "t2_gemini_2024-2" the expected name is "taxprep t2 2023", so it does not simply
            // repeat the parts of the code.
            Assert.Equal("", new TaxprepInstallation(productId, "t2_gemini_2024-2").UnlockCode);
            Assert.Equal("taxprep t2 2023", new TaxprepInstallation(productId, "t2_gemini_2024-2").ProductName);
        }
    }
}
