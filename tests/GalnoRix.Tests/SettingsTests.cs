/*
 * Tests the settings stores: TCCHSystemSecurity writes an encrypted sectioned file,
 * TCCHUserSecurity reads and writes a plain ini file, and TCCHSecurConfiguration layers several
 * such files for one namespace. Most tests write through one object, save, and read back through a
 * new object loaded from the same file. WithConfiguration builds a resource compound and three
 * layer files in a fresh namespace folder under application data, loads the configuration and
 * hands it to a test, then deletes that folder. The last test drives the static TraceLog and
 * resets its global state in finally.
 */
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
            // Initialize binds the file and Load reads it; a missing file loads without error, as
            // the second test shows.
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
            // SetKeyEnable marks the key disabled, and the flag is saved and read back together
            // with the value.
            Assert.True(security.SetKeyEnable("General", "DefaultLanguage", false));
            Assert.True(security.SetData("Options", "Value", "plain"));
            Assert.True(security.Save());

            // Not even the key name appears in the raw file, so names are stored encrypted along
            // with the values.
            Assert.DoesNotContain("UnlockKey", File.ReadAllText(file));
            var reloaded = Open(file);
            string value = "";
            Assert.True(reloaded.GetData("Application", "UnlockKey", ref value));
            Assert.Equal("ABC-123", value);
            // A key stays enabled unless it was disabled explicitly.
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
            // Removing the only key of B leaves it absent, and setting it again afterwards
            // succeeds.
            security.RemoveKey("A", "Gone");
            security.SetData("B", "Only", "x");
            security.RemoveKey("B", "Only");
            Assert.False(security.KeyExists("B", "Only"));
            Assert.True(security.SetData("B", "Only", "y"));
            security.Save();

            var reloaded = Open(file);
            string value = "default";
            // A failed GetData leaves the ref value untouched, so callers can preset a default.
            Assert.False(reloaded.GetData("A", "Gone", ref value));
            Assert.Equal("default", value);
            Assert.True(reloaded.KeyExists("A", "Kept"));

            // Loading a file that doesn't exist gives an empty store rather than an exception.
            var missing = Open(Path.Combine(dir, "none.dat"));
            Assert.False(missing.GetData("A", "Kept", ref value));

            var list = new TCCHPropertiesList();
            list.AddSection("A").SetString("k1", "v1");
            list.AddSection("B").SetString("k2", "v2");
            // An empty section still survives a save and load through a stream.
            list.AddSection("Empty");
            var stream = new TCCHMemoryStream();
            list.SaveToStream(stream);
            var back = new TCCHPropertiesList();
            Assert.True(back.LoadFromStream(stream));
            Assert.True(back.SectionExist("Empty"));
        }

        [Fact]
        public void PlainPreferencesAreReadFromAnIniFileWithComments()
        {
            string file = Path.Combine(dir, "prefs.ini");
            // The file mixes ; and # comment lines with the section, and the reader has to skip
            // them to find Left.
            File.WriteAllText(file, "; comment\r\n[Window]\r\n# another\r\nLeft=10\r\nTop=20\r\n");
            ICCHBasicSecurity prefs = new TCCHUserSecurity();
            prefs.Initialize(file);
            prefs.Load();

            string left = "";
            Assert.True(prefs.GetData("Window", "Left", ref left));
            Assert.Equal("10", left);
            Assert.True(prefs.SetData("Window", "Top", "30"));
            prefs.RemoveKey("Window", "Left");
            // A save that cannot write leaves the changes to the next save.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.ThrowsAny<IOException>(() => prefs.Save());
            // The earlier Save threw an IOException because the file was held open for reading;
            // this second Save writes both the new Top and the removal of Left.
            Assert.True(prefs.Save());

            Assert.Contains("Top=30", File.ReadAllText(file));
            Assert.DoesNotContain("Left", File.ReadAllText(file));
        }
    
        private static void WriteLayer(ICCHOrganizedSecurity layer, string file, params string[] sectionKeyValues)
        {
            layer.Initialize(file);
            // Values come as section, key, value triples; a count that isn't a multiple of three
            // would index past the end of the array.
            for (int i = 0; i < sectionKeyValues.Length; i += 3)
                layer.SetData(sectionKeyValues[i], sectionKeyValues[i + 1], sectionKeyValues[i + 2]);
            layer.Save();
        }

        /// <summary>
        /// Runs test with a layered configuration of a new namespace: System.Software.dat,
        /// User.ApplicationSystem.dat and User.Local.ini in its folder under the shell's application
        /// data.
        /// </summary>
        private void WithConfiguration(Action<TCCHSecurConfiguration, ICCHResMan> test)
        {
            // A fresh namespace per call keeps each test's layer files in their own folder under
            // application data.
            string ns = "GalnoRixTest" + Guid.NewGuid().ToString("N");
            string resFile = Path.Combine(dir, "AppResource.rsc");
            using (var compound = new TCompound(resFile, TFileMode.fmCreate))
            {
                var action = new TActionOnCompound(compound);
                // The resource supplies the namespace and executable name constants and reaches
                // the configuration through resMan.
                action.Write(TActionOnCompound.cstSTR, "UUSSU".ToCharArray(), @"VersionConstant\REGISTRY_NAME_SPACE", @"Software\GalnoRixTests\" + ns);
                action.Write(TActionOnCompound.cstSTR, "UUSSU".ToCharArray(), @"VersionConstant\PRODUCT_EXE_NAME", "none.exe");
            }
            ShellFolders.ShellGetFolderPath(ShellFolders.CSIDL_APPDATA, out string appData);
            string systemDir = appData + "\\" + ns + "\\";
            Directory.CreateDirectory(systemDir);
            try
            {
                var system = new TCCHSystemSecurity();
                // Locked\Key is written here and disabled on the next line, so the layered
                // configuration has to refuse changes to it.
                WriteLayer(system, systemDir + "System.Software.dat",
                    "General", "Title", "system", "General", "Shared", "system", "Locked", "Key", "1");
                system.SetKeyEnable("Locked", "Key", false);
                system.Save();
                // The user layer overrides General\Shared and sets SoftwareUriType, which the uri
                // test reads back as utMAP.
                WriteLayer(new TCCHNetworkSecurity(), systemDir + "User.ApplicationSystem.dat",
                    "General", "Shared", "user", "General", "SoftwareUriType", "utMAP");
                // An empty local ini completes the set of three layer files.
                File.WriteAllText(systemDir + "User.Local.ini", "");

                using (var resMan = new TCCHResManLite(resFile))
                {
                    // CompleteLoad is false; the handlers ignore missing files, create a missing
                    // workspace folder and resolve the workspace path through
                    // TCCHWorkspaceConnection.
                    var config = new TCCHSecurConfiguration(enumSecurityModeManager.sUserNoUI, enumLevelType.ltUserConfiguration, ns, resMan)
                    {
                        CompleteLoad = false,
                        OnFileNotFound = (object sender, enumFileType type, ref string file, ref bool stop) => { },
                        OnWorkspaceNotFound = (info, force) => Directory.CreateDirectory(info.WorkspaceDir),
                        OnGetWorkspacePath = (file, info) => new TCCHWorkspaceConnection().GetCurrentWorkspacePath(file, info)
                    };
                    config.Load();
                    test(config, resMan);
                }
            }
            finally
            {
                // Only the namespace folder is removed here; the resource file lives in dir and is
                // deleted by Dispose.
                Directory.Delete(systemDir, true);
            }
        }

        [Fact]
        public void TheLayeredConfigurationReadsEachValueFromItsLayerAndRespectsDisabledKeys()
        {
            WithConfiguration((config, resMan) =>
            {
                // Title exists only in the system layer and is read from there, while Shared, set
                // in both layers, reads the user layer's value.
                Assert.Equal("system", config.AsString("General", "Title", ""));
                Assert.Equal("user", config.AsString("General", "Shared", ""));
                // The disabled key refuses the write and keeps its value 1.
                Assert.False(config.SetString("Locked", "Key", "2"));
                Assert.Equal("1", config.AsString("Locked", "Key", ""));
                Assert.True(config.SetString("General", "Added", "v"));
                Assert.Equal("v", config.AsString("General", "Added", ""));

                // CloneEx gives an independent copy: changing it leaves the original at v until
                // ReAttatch takes over the clone's value w.
                var clone = (TCCHSecurConfiguration)config.CloneEx();
                clone.SetString("General", "Added", "w");
                Assert.Equal("v", config.AsString("General", "Added", ""));
                Assert.True(config.ReAttatch(clone));
                Assert.Equal("w", config.AsString("General", "Added", ""));

                string systemFile = ((ICCHOrganizedSecurity)config.GetSecurityLayerByName("System.Software.dat")).getPath();
                // Restore reports false here and leaves the system layer file in place.
                Assert.False(config.Restore());
                Assert.True(File.Exists(systemFile));
            });
        }

        [Fact]
        public void TheLanguageAndUriTypePreferencesFollowTheirSettings()
        {
            WithConfiguration((config, resMan) =>
            {
                config.SetMRULanguage("1");
                // The helper returns the stored recent language 1 rather than the default 0 passed
                // in.
                Assert.Equal("1", new TCCHLanguageHelper(config, resMan).GetMRULanguage("0"));

                // The configuration also serves as the uri helper and takes utMAP from the user
                // layer.
                Assert.Equal(enumUriType.utMAP, ((ICCHUriHelper)config).GetUriType());
            });
        }

        [Fact]
        public void UserLevelWritesRestoreTheLevelAfterwards()
        {
            WithConfiguration((config, resMan) =>
            {
                config.SetLevelType(enumLevelType.ltApplicationSystem);
                // The write goes through the user level, yet the level set just before,
                // ltApplicationSystem, is back afterwards and the value can be read.
                ConfigurationUserAccessUtils.UserConfigSetString(config, "General", "ByUser", "u");

                Assert.Equal(enumLevelType.ltApplicationSystem, config.GetLevelType());
                Assert.Equal("u", config.AsString("General", "ByUser", ""));
            });
        }

        [Fact]
        public void WorkspacesAreListedSelectedAndTheOthersLoaded()
        {
            WithConfiguration((config, resMan) =>
            {
                ICCHWorkspace workspaces = config;
                // The workspace folder named by the configuration is created before the two ini
                // files are put in it.
                string wsDir = config.WorkspaceInfo.WorkspaceDir;
                Directory.CreateDirectory(wsDir);
                File.WriteAllText(Path.Combine(wsDir, "alpha.ini"), "[General]\r\nColor=red\r\n");
                File.WriteAllText(Path.Combine(wsDir, "beta.ini"), "[General]\r\nColor=blue\r\n");

                // Both ini files count as workspaces.
                Assert.Equal(2, workspaces.getWorkspaces(new ShineOn.Rtl.TStringList()));
                Assert.True(workspaces.SelectWorkspace(Path.Combine(wsDir, "alpha.ini")));
                Assert.True(workspaces.getCurrentWorkspaceName(out string name));
                // The current name is the file name without its folder or .ini extension.
                Assert.Equal("alpha", name);

                var others = new ShineOn.Rtl.TInterfaceList();
                workspaces.OtherWorkspaces(others);
                // Every workspace except the selected one is loaded, here only beta with Color
                // blue.
                Assert.Equal(1, others.Count);
                string color = "";
                Assert.True(((ICCHBasicSecurity)others[0]).GetData("General", "Color", ref color));
                Assert.Equal("blue", color);
                Assert.True(workspaces.NewWorkspace("gamma"));
            });
        }

        [Fact]
        public void TheTraceLogWritesItsLevelAndKeepsTheEarlierLogs()
        {
            // TraceLog is static, so its folder, level and logging are reset in finally to keep
            // other tests unaffected.
            TraceLog.SetTraceLogFolder(dir);
            TraceLog.EnableTraces(TRACE_LEVEL.TRACE_NORMAL);
            try
            {
                TraceLog.EnableTraceLogging(true, "Test-TraceLog.txt");
                // Trace formats printf style, %s and %d, behind the bracketed procedure name;
                // DeepTrace output is dropped at TRACE_NORMAL.
                TraceLog.Trace("Proc", "visible %s %d", "x", 7);
                TraceLog.DeepTrace("Proc", "hidden");
                TraceLog.CloseTraceLogFile();
                string first = File.ReadAllText(Path.Combine(dir, "Test-TraceLog.txt"));
                Assert.Contains("[Proc] visible x 7", first);
                Assert.DoesNotContain("hidden", first);

                // Tracing after the close starts a new log, and the first session's text moves
                // unchanged to the backup file named by FBaseLogFileNameBak.
                TraceLog.Trace("Proc", "second session");
                TraceLog.CloseTraceLogFile();
                Assert.Contains("second session", File.ReadAllText(Path.Combine(dir, "Test-TraceLog.txt")));
                Assert.Equal(first, File.ReadAllText(TraceLog.GetLogFullPath(TraceLog.FBaseLogFileNameBak)));
                // A folder that cannot name a file leaves the earlier log alone.
                TraceLog.SetTraceLogFolder(dir + "\0");
                // The null character makes the folder unusable as a path, so this trace goes
                // nowhere without throwing, and the existing log still holds the second session.
                TraceLog.Trace("Proc", "nowhere");
                TraceLog.SetTraceLogFolder(dir);
                Assert.Contains("second session", File.ReadAllText(Path.Combine(dir, "Test-TraceLog.txt")));

                string[] args = TraceLog.CommandLineArgs;
                // The option name matches regardless of case, and the value is all text after the
                // first =, so the later = in logs=cmd stays part of it.
                TraceLog.CommandLineArgs = new[] { "prog", "/TraceLogFolder=" + dir + "/logs=cmd" };
                string value = "";
                Assert.True(TraceLog.GetCmdLineValue("tracelogfolder", ref value));
                TraceLog.CommandLineArgs = args;
                // The original arguments were restored before this assert, so a failure here
                // leaves no altered global state behind.
                Assert.Equal(dir + "/logs=cmd", value);
            }
            finally
            {
                TraceLog.EnableTraceLogging(false);
                TraceLog.EnableTraces(TRACE_LEVEL.TRACE_NONE);
                TraceLog.CloseTraceLogFile();
            }
        }
    }
}
