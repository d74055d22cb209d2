/*
 * Tests the user and group server stored under a temporary folder, the global network provider
 * that locates it, and offline logon from a local profile. The constructor builds a resource
 * compound with two network table scripts and a namespace constant, then opens one TCCHResManLite
 * that every TServer and provider call shares; Dispose closes it before deleting the folder. A
 * TServer is created with true and reopened with false to check what was written. Groups and users
 * are changed in cursor style: Insert or Locate moves the current item, then Edit, the setters and
 * Post or Cancel follow.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using GalnoRix;
using Xunit;

namespace GalnoRix.Tests
{
    public class ServerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "galnorix-" + Guid.NewGuid().ToString("N"));
        private readonly string serverPath;
        private readonly TCCHResManLite resMan;

        public ServerTests()
        {
            Directory.CreateDirectory(dir);
            // The test checks serverPath + Data\Users.dat, so the path keeps its backslashes and
            // trailing separator.
            serverPath = dir + "\\Server\\";
            string resFile = Path.Combine(dir, "AppResource.rsc");
            using (var compound = new TCompound(resFile, TFileMode.fmCreate))
            {
                var action = new TActionOnCompound(compound);
                foreach (var script in new[] { @"Application\Network\Tables", @"Application\Network\Table2" })
                    action.Write(TActionOnCompound.cstSTR, "UUBBU".ToCharArray(), script, "CREATE TABLE \"NetworkConsole\\Server.dat\";");
                // The namespace value is the folder name the network provider test puts after
                // Program Files.
                action.Write(TActionOnCompound.cstSTR, "UUSSU".ToCharArray(), @"VersionConstant\DIRECTORY_NAME_SPACE", "TestProduct");
            }
            // Opened only after the compound above is disposed, and kept open for the whole test.
            resMan = new TCCHResManLite(resFile);
        }

        public void Dispose()
        {
            resMan.Dispose();
            Directory.Delete(dir, true);
        }

        private static int AddGroup(IServer server, string name, eGroupCredential level)
        {
            IGroups groups = server.Groups();
            // Insert makes the new row the current item, so CurrentItem returns the group just
            // added.
            groups.Insert();
            var group = (IGroup)groups.CurrentItem();
            group.Edit();
            group.SetDisplayName(name);
            group.SetLevel(level);
            // GetID is read after Post, once the group has been stored.
            group.Post();
            return group.GetID();
        }

        private static void AddUser(IServer server, string name, string password, int group)
        {
            IUsers users = server.Users();
            users.Insert();
            var user = (IUser)users.CurrentItem();
            user.Edit();
            user.SetName(name);
            // The user is tied to its group by the numeric ID that AddGroup returned.
            user.SetGroup(group);
            user.SetPassword(password);
            user.SetDisabled(false);
            user.Post();
        }

        private enumAccountError Validate(IServer server, string user, string password)
        {
            // group is a ref output this helper ignores; only the account result is returned.
            int group = 0;
            return server.ValidateAccount(user, password, ref group, true);
        }

        [Fact]
        public void ANewServerKeepsItsGroupsAndUsersAndChecksPasswords()
        {
            using (var server = new TServer(serverPath, "Data", resMan, true))
            {
                int group = AddGroup(server, "Accounting", eGroupCredential.gcUser);
                AddUser(server, "alice", "secret1", group);
                var alice = (IUser)server.Users().CurrentItem();
                // Nobody is editing alice right after Post, so EditedBy is null.
                Assert.Null(alice.EditedBy());
                alice.Edit();
                alice.SetEmail("typo@example");
                // Cancel drops the pending email, which is checked here and again after reopening.
                alice.Cancel();
                Assert.NotEqual("typo@example", alice.GetEmail());
                server.Edit();
                server.SetName("Renamed");
                server.Cancel();
            }

            Assert.True(File.Exists(serverPath + "Data\\Users.dat"));
            // false opens the existing server instead of creating a new one.
            using (var server = new TServer(serverPath, "Data", resMan, false))
            {
                // The created server holds no admin account of its own.
                Assert.False(server.Users().Locate("admin"));
                Assert.NotEqual("Renamed", server.GetName());
                Assert.True(server.Users().Locate("alice"));
                Assert.NotEqual("typo@example", ((IUser)server.Users().CurrentItem()).GetEmail());
                Assert.True(server.Groups().LocateByName("Accounting"));
                // A known user with the right password gets aeOK, a wrong password gets
                // aePasswordError, and an unknown name gets aeAccountError whatever the password.
                Assert.Equal(enumAccountError.aeOK, Validate(server, "alice", "secret1"));
                Assert.Equal(enumAccountError.aePasswordError, Validate(server, "alice", "wrong"));
                Assert.Equal(enumAccountError.aeAccountError, Validate(server, "nobody", "secret1"));
            }
        }
    
        private static string UserNames(IUsers users)
        {
            string names = "";
            // First, IsDone and Next walk the list in its stored order; each name is followed by a
            // space, so two users give a string such as "ann cid ".
            for (users.First(); !users.IsDone(); users.Next())
                names += ((IUser)users.CurrentItem()).GetName() + " ";
            return names;
        }

        [Fact]
        public void AGroupListsAndTakesAlongOnlyItsOwnUsers()
        {
            using (var server = new TServer(serverPath, "Data", resMan, true))
            {
                int clerks = AddGroup(server, "Clerks", eGroupCredential.gcUser);
                int bosses = AddGroup(server, "Bosses", eGroupCredential.gcAdmin);
                int temps = AddGroup(server, "Temps", eGroupCredential.gcUser);
                AddUser(server, "ann", "secret1", clerks);
                AddUser(server, "bob", "secret1", bosses);
                AddUser(server, "cid", "secret1", clerks);
                AddUser(server, "tia", "secret1", temps);
                AddUser(server, "tom", "secret1", temps);
                bool allow = true;
                Assert.True(server.Users().Locate("bob"));
                ((TGroups)server.Groups()).pasteQuery(server.Users().CurrentItem(), ref allow);
                Assert.False(allow);
                using (var other = new TServer(dir + "\\Other\\", "Data", resMan, true))
                {
                    AddUser(other, "zed", "secret1", AddGroup(other, "Guests", eGroupCredential.gcUser));
                    Assert.True(other.Users().Locate("zed"));
                    allow = true;
                    // A user from a different server is accepted and allow stays true; the final
                    // check after reopening shows zed among this server's users.
                    Assert.True(((TGroups)server.Groups()).pasteQuery(other.Users().CurrentItem(), ref allow));
                    Assert.True(allow);
                }

                Assert.True(server.Groups().Locate(clerks));
                var group = (IGroup)server.Groups().CurrentItem();
                // The group lists only its own users, ann and cid, in the order they were added.
                Assert.Equal("ann cid ", UserNames(group.Users()));

                Assert.True(server.Users().Locate("cid"));
                var cid = (IUser)server.Users().CurrentItem();
                Assert.True(server.Users().Locate("ann"));
                // Deleting ann through the server's list leaves the reference held to cid
                // untouched.
                Assert.True(((IUser)server.Users().CurrentItem()).delete());
                Assert.Equal("cid", cid.GetName());

                // Deleting the group also removes its remaining user cid, who is missing after
                // reopening.
                Assert.True(((TGroup)group).Delete());
                // The list returned by Users is disposed by the caller.
                group.Users().Dispose();

                Assert.True(server.Groups().Locate(temps));
                IUsers tempUsers = ((IGroup)server.Groups().CurrentItem()).Users();
                var tia = (IUser)tempUsers.CurrentItem();
                // Deletes the current user of the temps list, tia, so deleting tia again through
                // the held reference fails.
                Assert.True(tempUsers.delete());
                // A delete that fails leaves the user free for other threads.
                Assert.False(tia.delete());
                // The retry runs on another thread and has to finish within ten seconds, which it
                // cannot while the failed delete still holds the user.
                Task<bool> again = Task.Run(() => tia.delete());
                Assert.True(again.Wait(10000));
                tempUsers.Dispose();
            }

            using (var server = new TServer(serverPath, "Data", resMan, false))
                Assert.Equal("bob zed ", UserNames(server.Users()));
        }

        [Fact]
        public void LockedDisabledAndShortPasswordsAndALockedServerAreRefused()
        {
            using (var server = new TServer(serverPath, "Data", resMan, true))
            {
                int users = AddGroup(server, "Users", eGroupCredential.gcUser);
                int admins = AddGroup(server, "Admins", eGroupCredential.gcAdmin);
                AddUser(server, "locked", "secret1", users);
                AddUser(server, "disabled", "secret1", users);
                AddUser(server, "short", "abc", users);
                AddUser(server, "boss", "secret1", admins);

                // LockOut locks the named account, and validation then reports aeLockOut even with
                // the right password.
                Assert.True(server.LockOut("locked"));
                Assert.Equal(enumAccountError.aeLockOut, Validate(server, "locked", "secret1"));
                Assert.True(server.Users().Locate("locked"));
                var lockedUser = (IUser)server.Users().CurrentItem();
                Assert.True(server.Users().Locate("boss"));
                // The lock lasts 15 minutes here, and the held lockedUser still names locked
                // although Locate moved the current item to boss.
                Assert.Equal(15, lockedUser.GetRemainingLockOutMinutes());
                Assert.Equal("locked", lockedUser.GetName());

                Assert.True(server.Users().Locate("disabled"));
                var disabled = (IUser)server.Users().CurrentItem();
                disabled.Edit();
                disabled.SetDisabled(true);
                disabled.Post();
                // A disabled account is refused with aeDisabled though its password is right.
                Assert.Equal(enumAccountError.aeDisabled, Validate(server, "disabled", "secret1"));

                server.Edit();
                server.SetMinPasswordLength(5);
                server.SetAcceptConnection(false);
                server.Post();
                // While connections are refused, short gets aeApplicationLocked before its
                // three-character password meets the minimum of 5, yet boss in the admin group
                // still gets aeOK.
                Assert.Equal(enumAccountError.aeApplicationLocked, Validate(server, "short", "abc"));
                Assert.Equal(enumAccountError.aeOK, Validate(server, "boss", "secret1"));

                server.Edit();
                server.SetAcceptConnection(true);
                server.Post();
                // Once connections are accepted again, the 3-character password fails the minimum
                // length of 5.
                Assert.Equal(enumAccountError.aePasswordErrorMinLength, Validate(server, "short", "abc"));
            }
        }
    
        [Fact]
        public void TheNetworkProviderFindsTheServerOfAnInstalledFolder()
        {
            using (var server = new TServer(serverPath, "Data", resMan, true))
                AddGroup(server, "Accounting", eGroupCredential.gcUser);

            // THENetworkProvider is a shared global instance, so finally resets it and removes it
            // for later tests.
            INetworkProvider provider = NetWorkProvider.THENetworkProvider;
            try
            {
                provider.SetResMan(resMan);
                // From an installation path ending in the resource's namespace folder, the
                // provider finds the server created at serverPath above it.
                provider.SetPath(serverPath + @"Installation\Program Files\TestProduct\");
                IServer found = provider.GetServer();
                Assert.NotNull(found);
                Assert.True(found.Groups().LocateByName("Accounting"));
                provider.ResetServer();
                // The same path in lower case still finds the server, so the match ignores case.
                provider.SetPath(serverPath + @"installation\program files\testproduct\");
                Assert.NotNull(provider.GetServer());

                // After ResetServer the last path is kept, and GetServer finds the server again
                // without a new SetPath.
                provider.ResetServer();
                Assert.NotNull(provider.GetServer());
                provider.ResetServer();
                // A path that ends in the namespace folder but has no server in front of it gives
                // null.
                provider.SetPath(dir + @"\Empty\Installation\Program Files\TestProduct\");
                Assert.Null(provider.GetServer());

                provider.SetPath(serverPath + @"Elsewhere\");
                // A path without the namespace folder throws instead of returning null.
                Assert.Throws<EQualifiedDirectoriesNameSpaceNotFound>(() => provider.GetServer());
            }
            finally
            {
                provider.ResetServer();
                NetWorkProvider.RemoveNetworkProvider();
            }
        }

        [Fact]
        public void AnOfflineLogonFollowsTheLocalProfile()
        {
            string ns = "TestProduct";
            // The local profile lives in a folder named by the namespace under the shell's
            // application data folder; finally deletes that folder.
            ShellFolders.ShellGetFolderPath(ShellFolders.CSIDL_APPDATA, out string appData);
            string profileDir = appData + "\\" + ns + "\\";
            Directory.CreateDirectory(profileDir);
            try
            {
                // Null arguments suffice for the local profile checks, and the namespace is set
                // directly.
                var helper = new TNetworkConnectionHelper(null, null) { __Namespace = ns };
                // No profile file exists yet, so local validation gives avAccountError.
                Assert.Equal(enumAccountValidation.avAccountError, helper.Validate("bob", "pw", enumProfileType.pLocal));

                ICCHOrganizedSecurity profile = new TCCHSystemSecurity();
                profile.Initialize(profileDir + "User.local.dat");
                profile.SetData("User", "Name", "bob");
                profile.SetData("User", "Password", "pw");
                profile.SetData("User", "Group", "3");
                profile.SetData("User", "AllowLocalProfil", "1");
                profile.SetData("User", "RunOffline", "0");
                profile.Save();
                // The right name and password still fail with avDenyRunOffline while RunOffline is
                // 0.
                Assert.Equal(enumAccountValidation.avDenyRunOffline, helper.Validate("bob", "pw", enumProfileType.pLocal));

                profile.SetData("User", "RunOffline", "1");
                profile.Save();
                // With RunOffline set to 1 the logon succeeds, and GroupName takes the stored
                // Group value as the number 3.
                Assert.Equal(enumAccountValidation.avOK, helper.Validate("bob", "pw", enumProfileType.pLocal));
                Assert.Equal(3, helper.GroupName);
                // A wrong password against the profile gives avPasswordError.
                Assert.Equal(enumAccountValidation.avPasswordError, helper.Validate("bob", "other", enumProfileType.pLocal));

                // The logon classes find the profile of the product's namespace.
                NetWorkProvider.THENetworkProvider.SetPath(serverPath + @"Installation\Program Files\" + ns + @"\");
                var logon = new TNetworkInteractiveLogon();
                logon.Initialize(new TCCHSecurConfiguration(enumSecurityModeManager.sUserNoUI, enumLevelType.ltUserConfiguration, ns, resMan), resMan, eLanguage.lEnglish);
                var profileType = enumProfileType.pLocal;
                string user = "bob", password = "pw";
                // Execute takes the profile type, user and password by ref and returns avOK for
                // the profile saved above.
                Assert.Equal(enumAccountValidation.avOK, logon.Execute(ref profileType, ref user, ref password));
            }
            finally
            {
                NetWorkProvider.RemoveNetworkProvider();
                Directory.Delete(profileDir, true);
            }
        }
    }
}
