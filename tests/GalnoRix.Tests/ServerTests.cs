using System;
using System.IO;
using System.Text;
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
            serverPath = dir + "\\Server\\";
            string resFile = Path.Combine(dir, "AppResource.rsc");
            using (var compound = new TCompound(resFile, TFileMode.fmCreate))
            {
                var action = new TActionOnCompound(compound);
                foreach (var script in new[] { @"Application\Network\Tables", @"Application\Network\Table2" })
                    action.Write(TActionOnCompound.cstSTR, "UUBBU".ToCharArray(), script, "CREATE TABLE \"NetworkConsole\\Server.dat\";");
            }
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
            groups.Insert();
            var group = (IGroup)groups.CurrentItem();
            group.Edit();
            group.SetDisplayName(name);
            group.SetLevel(level);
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
            user.SetGroup(group);
            user.SetPassword(password);
            user.SetDisabled(false);
            user.Post();
        }

        private enumAccountError Validate(IServer server, string user, string password)
        {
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
            }

            Assert.True(File.Exists(serverPath + "Data\\Users.dat"));
            using (var server = new TServer(serverPath, "Data", resMan, false))
            {
                Assert.True(server.Groups().LocateByName("Administrators"));
                Assert.True(server.Groups().LocateByName("Accounting"));
                Assert.Equal(enumAccountError.aeOK, Validate(server, "alice", "secret1"));
                Assert.Equal(enumAccountError.aePasswordError, Validate(server, "alice", "wrong"));
                Assert.Equal(enumAccountError.aeAccountError, Validate(server, "nobody", "secret1"));
            }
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

                Assert.True(server.LockOut("locked"));
                Assert.Equal(enumAccountError.aeLockOut, Validate(server, "locked", "secret1"));

                Assert.True(server.Users().Locate("disabled"));
                var disabled = (IUser)server.Users().CurrentItem();
                disabled.Edit();
                disabled.SetDisabled(true);
                disabled.Post();
                Assert.Equal(enumAccountError.aeDisabled, Validate(server, "disabled", "secret1"));

                server.Edit();
                server.SetMinPasswordLength(5);
                server.SetAcceptConnection(false);
                server.Post();
                Assert.Equal(enumAccountError.aeApplicationLocked, Validate(server, "short", "abc"));
                Assert.Equal(enumAccountError.aeOK, Validate(server, "boss", "secret1"));

                server.Edit();
                server.SetAcceptConnection(true);
                server.Post();
                Assert.Equal(enumAccountError.aePasswordErrorMinLength, Validate(server, "short", "abc"));
            }
        }
    }
}
