/*
 * Checks how GalnoRix builds a user's configuration, describes login error codes and reads group
 * rights. Each test instance has its own resource file and namespace folder. The constructor
 * writes a compound resource file whose version constants name a fresh namespace, opens it through
 * TCCHResManLite, and creates that namespace's folder under the application data folder. Tests
 * then write System.Software.dat and User.Local.ini there before asking ApplicationDataAPI for a
 * configuration. Dispose closes the resource manager and removes both folders.
 */
using System;
using System.IO;
using GalnoRix;
using Xunit;

namespace GalnoRix.Tests
{
    public class LogonTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "galnorix-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A new namespace per test instance keeps the files and namespace entries of one test
        /// apart from every other run.
        /// </summary>
        private readonly string ns = "GalnoRixTest" + Guid.NewGuid().ToString("N");
        private readonly string systemDir;
        private readonly TCCHResManLite resMan;

        public LogonTests()
        {
            Directory.CreateDirectory(dir);
            string resFile = Path.Combine(dir, "AppResource.rsc");
            using (var compound = new TCompound(resFile, TFileMode.fmCreate))
            {
                var action = new TActionOnCompound(compound);
                action.Write(TActionOnCompound.cstSTR, "UUSSU".ToCharArray(), @"VersionConstant\REGISTRY_NAME_SPACE", @"Software\GalnoRixTests\" + ns);
                action.Write(TActionOnCompound.cstSTR, "UUSSU".ToCharArray(), @"VersionConstant\DIRECTORY_NAME_SPACE", ns);
                action.Write(TActionOnCompound.cstSTR, "UUSSU".ToCharArray(), @"VersionConstant\PRODUCT_EXE_NAME", "none.exe");
                action.Write(TActionOnCompound.cstSTR, "UUSSU".ToCharArray(), @"EN\LoginManager\LoginScreenError\03", "Wrong password");
            }
            resMan = new TCCHResManLite(resFile);
            ShellFolders.ShellGetFolderPath(ShellFolders.CSIDL_APPDATA, out string appData);
            // The system folder is the application data folder joined with the namespace written
            // as DIRECTORY_NAME_SPACE. It ends in a backslash so that file names can be appended
            // directly.
            systemDir = appData + "\\" + ns + "\\";
            Directory.CreateDirectory(systemDir);
        }

        public void Dispose()
        {
            resMan.Dispose();
            Directory.Delete(systemDir, true);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TheConfigurationOfANamespaceNeedsItsUserPreferences()
        {
            // Without its system file, the application's configuration is a result code.
            Assert.Equal(0, ApplicationDataAPI.GetApplicationConfiguration(out ICCHConfiguration none, enumSecurityModeManager.sUserNoUI, resMan, null));

            ICCHOrganizedSecurity system = new TCCHSystemSecurity();
            system.Initialize(systemDir + "System.Software.dat");
            system.SetData("General", "Title", "from system");
            system.Save();

            // A saved system file alone is not enough: with no User.Local.ini for the local
            // profile, the lookup answers avIniNotThere.
            Assert.Equal((int)enumAccountValidation.avIniNotThere,
                ApplicationDataAPI.GetConfigurationByNameSpace(out ICCHConfiguration missing, ns, resMan, enumProfileType.pLocal));

            File.WriteAllText(systemDir + "User.Local.ini", "[Window]\r\nLeft=10\r\n");
            // Once the user file exists, the configuration answers from both files: the title from
            // the system file and Window.Left from the user ini.
            Assert.Equal(0, ApplicationDataAPI.GetConfigurationByNameSpace(out ICCHConfiguration config, ns, resMan, enumProfileType.pLocal));
            Assert.Equal("from system", config.AsString("General", "Title", ""));
            Assert.Equal(10, config.AsInteger("Window", "Left", 0));
        }

        [Fact]
        public void ErrorCodesHaveTheirDescription()
        {
            // The only text in the resource file is written under LoginScreenError\03, and it
            // serves as avPasswordError's description. avOK has none and gives an empty string.
            Assert.Equal("Wrong password", ApplicationDataAPI.GetErrorDescription((int)enumAccountValidation.avPasswordError, resMan));
            Assert.Equal("", ApplicationDataAPI.GetErrorDescription((int)enumAccountValidation.avOK, resMan));
        }
    
        [Fact]
        public void GroupRightsComeFromTheConfiguration()
        {
            ICCHOrganizedSecurity system = new TCCHSystemSecurity();
            system.Initialize(systemDir + "System.Software.dat");
            // Edition rights are stored per template kind under EditionRight followed by the
            // kind's number, with the right's number as text.
            system.SetData(TCCHGroupAccess.GroupAccessSection, "EditionRight" + (int)TCCHTemplateKind.tkPrintFormat, ((int)TCCHFileEditionRights.feReadOnly).ToString());
            system.SetData(TCCHGroupAccess.GroupAccessSection, "EditionRight" + (int)TCCHTemplateKind.tkClientFilter, ((int)TCCHFileEditionRights.feNone).ToString());
            system.SetData(TCCHGroupAccess.GroupAccessSection, "Service5", "0");
            system.Save();
            // An empty user file lets the lookup find both files; its result code is not checked
            // here.
            File.WriteAllText(systemDir + "User.Local.ini", "");
            ApplicationDataAPI.GetConfigurationByNameSpace(out ICCHConfiguration config, ns, resMan, enumProfileType.pLocal);

            var access = new TCCHGroupAccess(config, resMan);

            // Read-only editing refuses new templates of that kind but allows existing ones, and
            // feNone refuses existing ones too. A kind with no entry, such as tkRatesTable, is
            // allowed, as is a service with no entry, such as 6. Service5=0 is refused.
            Assert.Equal(TCCHFileEditionRights.feReadOnly, access.getEditionRight(TCCHTemplateKind.tkPrintFormat));
            Assert.Equal(TCCHPermissionRights.prDisallow, access.getNewTemplateRight(TCCHTemplateKind.tkPrintFormat));
            Assert.Equal(TCCHPermissionRights.prAllow, access.getExistingTemplateRightsById(TCCHTemplateKind.tkPrintFormat, "id"));
            Assert.Equal(TCCHPermissionRights.prDisallow, access.getExistingTemplateRightsById(TCCHTemplateKind.tkClientFilter, "id"));
            Assert.Equal(TCCHPermissionRights.prAllow, access.getNewTemplateRight(TCCHTemplateKind.tkRatesTable));
            Assert.Equal(TCCHPermissionRights.prDisallow, access.getServiceRight(5));
            Assert.Equal(TCCHPermissionRights.prAllow, access.getServiceRight(6));
        }
    }
}
