/*
 * Exercises TCCHUnlockCodeMgr's key checks against a resource file that each test instance writes
 * into its own temporary folder. The constructor writes two unlock categories, Product and Option,
 * plus demo entries. It then opens the file through TCCHResManLite and points the configuration at
 * System.Software.dat in the same folder. Each test builds a manager from these and asks it about
 * keys. Dispose closes the resource manager and deletes the folder.
 */
using System;
using System.IO;
using GalnoRix;
using Xunit;

namespace GalnoRix.Tests
{
    // The product's unlock tables are not part of this repository; these tests build small
    // tables of their own, so that the check's rules can be followed: keys it refuses, the demo key.
    public class UnlockCodeTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "galnorix-" + Guid.NewGuid().ToString("N"));
        private readonly TCCHResManLite resMan;
        private readonly ICCHOrganizedSecurity config = new TCCHSystemSecurity();

        public UnlockCodeTests()
        {
            Directory.CreateDirectory(dir);
            string resFile = Path.Combine(dir, "AppResource.rsc");
            using (var compound = new TCompound(resFile, TFileMode.fmCreate))
            {
                var action = new TActionOnCompound(compound);
                // Both helpers pass the same character array, so entries below differ only in
                // path, type and value.
                Action<string, int> writeInt = (path, value) => action.Write(TActionOnCompound.cstINT, "UUSSU".ToCharArray(), path, value);
                Action<string, string> writeString = (path, value) => action.Write(TActionOnCompound.cstSTR, "UUSSU".ToCharArray(), path, value);
                writeInt(@"Unlock\CategoryCount", 2);
                writeString(@"Unlock\Categories\0", "Product");
                writeString(@"Unlock\Categories\1", "Option");
                // Both categories get the same four settings, so they differ only by name and
                // position.
                foreach (var entry in new[] { "Product", "Option" })
                {
                    writeInt(@"Unlock\" + entry + @"\divider", 7);
                    writeInt(@"Unlock\" + entry + @"\nbItems", 4);
                    writeInt(@"Unlock\" + entry + @"\nbRange", 16);
                    writeInt(@"Unlock\" + entry + @"\DemoValue", 0);
                }
                writeInt(@"Unlock\Demo\DemoCategoryIndex", 0);
                writeInt(@"Unlock\Demo\ProductCategory", 0);
                writeInt(@"Unlock\ProductType\DemoValue", -1);
                writeString(@"VersionConstant\PRODUCT_EXE_NAME", "none.exe");
            }
            resMan = new TCCHResManLite(resFile);
            config.Initialize(Path.Combine(dir, "System.Software.dat"));
        }

        public void Dispose()
        {
            resMan.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MalformedKeysAreRefused()
        {
            ICCHUnlockCodeBasic unlock = new TCCHUnlockCodeMgr(resMan, null, config);

            // Each is refused: an empty key, a single group, groups of unequal length, and two
            // equal groups that the tables do not accept.
            Assert.Equal(TCCHValidateResult.vrInvalidKey, unlock.ValidateAllKeys("", false));
            Assert.Equal(TCCHValidateResult.vrInvalidKey, unlock.ValidateAllKeys("ABCD", false));
            Assert.Equal(TCCHValidateResult.vrInvalidKey, unlock.ValidateAllKeys("ABC-DEFG", false));
            Assert.Equal(TCCHValidateResult.vrInvalidKey, unlock.ValidateAllKeys("ZZZZ-ZZZZ", false));
        }

        [Fact]
        public void TheDemoKeyReportsDemo()
        {
            ICCHUnlockCodeBasic unlock = new TCCHUnlockCodeMgr(resMan, null, config);

            string demo = unlock.getDemoKey(-1);

            Assert.True(unlock.IsDemoVersion(demo));
            // A key assembled from one generated part per category, joined by a hyphen, is not
            // taken for the demo key.
            Assert.False(unlock.IsDemoVersion(unlock.generateAKey(0, 3) + "-" + unlock.generateAKey(1, 0)));
        }

        [Fact]
        public void ARefusedInstallerKeyFallsBackToTheDemoKey()
        {
            ICCHOrganizedSecurity installer = new TCCHSystemSecurity();
            installer.Initialize(Path.Combine(dir, "System.Installer.dat"));
            // The installer file sits in the same folder as the system file and holds a key that
            // the check refuses.
            installer.SetData("Application", "UnlockKey", "NOT-AKEY");
            installer.Save();
            var unlock = new TCCHUnlockCodeMgr(resMan, null, config);
            unlock.SetUseTempKey(true);

            // With the temporary key in use, retrieveExternalKey reports failure for the refused
            // key and hands back the demo key in its place.
            Assert.False(unlock.retrieveExternalKey(out string key));
            Assert.True(unlock.IsDemoVersion(key));
        }
    }
}
