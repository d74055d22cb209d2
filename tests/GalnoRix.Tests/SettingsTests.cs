using System;
using System.IO;
using GalnoRix;
using Xunit;

namespace GalnoRix.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "galnorix-" + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private ICCHOrganizedSecurity Open(string file)
        {
            ICCHOrganizedSecurity security = new TCCHSystemSecurity();
            security.Initialize(file);
            security.Load();
            return security;
        }

        [Fact]
        public void AnOrganizedSettingsFileIsSavedEncryptedAndReadBackByANewObject()
        {
            string file = Path.Combine(dir, "System.Installer.dat");
            ICCHOrganizedSecurity security = new TCCHSystemSecurity();
            security.Initialize(file);
            Assert.True(security.SetData("Application", "UnlockKey", "ABC-123"));
            Assert.True(security.SetData("General", "DefaultLanguage", "1"));
            Assert.True(security.SetKeyEnable("General", "DefaultLanguage", false));
            Assert.True(security.SetData("Options", "Value", "plain"));
            Assert.True(security.Save());

            Assert.DoesNotContain("UnlockKey", File.ReadAllText(file));
            var reloaded = Open(file);
            string value = "";
            Assert.True(reloaded.GetData("Application", "UnlockKey", ref value));
            Assert.Equal("ABC-123", value);
            Assert.True(reloaded.KeyEnable("Application", "UnlockKey"));
            Assert.False(reloaded.KeyEnable("General", "DefaultLanguage"));
            Assert.True(reloaded.GetData("Options", "Value", ref value));
            Assert.Equal("plain", value);
        }

        [Fact]
        public void RemovedKeysAndMissingFilesReadAsAbsent()
        {
            string file = Path.Combine(dir, "Local.dat");
            ICCHOrganizedSecurity security = new TCCHSystemSecurity();
            security.Initialize(file);
            security.SetData("A", "Kept", "1");
            security.SetData("A", "Gone", "2");
            security.RemoveKey("A", "Gone");
            security.Save();

            var reloaded = Open(file);
            string value = "default";
            Assert.False(reloaded.GetData("A", "Gone", ref value));
            Assert.Equal("default", value);
            Assert.True(reloaded.KeyExists("A", "Kept"));

            var missing = Open(Path.Combine(dir, "none.dat"));
            Assert.False(missing.GetData("A", "Kept", ref value));
        }

        [Fact]
        public void PlainPreferencesAreReadFromAnIniFileWithComments()
        {
            string file = Path.Combine(dir, "prefs.ini");
            File.WriteAllText(file, "; comment\r\n[Window]\r\n# another\r\nLeft=10\r\nTop=20\r\n");
            ICCHBasicSecurity prefs = new TCCHUserSecurity();
            prefs.Initialize(file);
            prefs.Load();

            string left = "";
            Assert.True(prefs.GetData("Window", "Left", ref left));
            Assert.Equal("10", left);
            Assert.True(prefs.SetData("Window", "Top", "30"));
            Assert.True(prefs.Save());

            Assert.Contains("Top=30", File.ReadAllText(file));
        }
    }
}
