/*
 * Wraps the server record in Server.dat, held as one live query, and gives Get/Set pairs over its
 * columns, with encrypted columns decrypted on read and encrypted on write. The constructor finds
 * or takes a resource manager and, for a new server, creates the database folder and runs two SQL
 * scripts. It then opens the query, sets Server to itself and creates the user and group
 * collections, which are made on first use and searched with Locate followed by CurrentItem.
 * ValidateAccount, ChangePassword and LockOut work on those collections. A lock file coordinates
 * instances: each holds a shared read handle, and exclusive mode means some holder opened it with
 * no sharing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ShineOn.Rtl;

namespace GalnoRix
{
    public class TServer : TServerSingleItem, IServer
    {
        /// <summary>
        /// Ends with a path delimiter once the constructor runs, so the database name and file
        /// names are appended directly.
        /// </summary>
        private String ServerPath = String.Empty;
        private IGroups FGroups = null;
        private IUsers FUsers = null;
        private Boolean FConnected = false;
        /// <summary>
        /// Set by ValidateAccount after a successful logon; Context looks the user up by it.
        /// </summary>
        private String FCurrentAccount = String.Empty;
        /// <summary>
        /// Kept open for as long as the resource manager built on it in InitializeCoumpound.
        /// </summary>
        private TCompound FSvrCompound = null;
        private ICCHResMan FSrvResMan = null;
        private Boolean FModeConvert = false;

        public ICCHResMan ResMan
        {
            set { FSrvResMan = value; }
            get { return FSrvResMan; }
        }
        public bool ModeConvert
        {
            set { FModeConvert = value; }
            get { return FModeConvert; }
        }


        /// <summary>
        /// Returns false when the group id is not found. Locate moves the shared group collection
        /// to the match, which CurrentItem then reads.
        /// </summary>
        public bool AllowLocalProfil(int aGroup)
        {
            bool Result;
            IServer vServer = this;
            Result = false;
            if (vServer.Groups().Locate(aGroup))
            {
                IGroup vGroup = (IGroup)vServer.Groups().CurrentItem();
                Result = vGroup.GetLocalProfil();
            }
            return Result;
        }

        /// <summary>
        /// The old password is checked through ValidateAccount. Besides aeOK, the outcomes
        /// aeOKPasswordChange and aePasswordErrorMinLength are accepted, so a user who is told to
        /// change the password can do it. Any other result, such as aeReadOnly or aeGroupDisabled,
        /// is returned unchanged.
        /// </summary>
        public enumAccountError ChangePassword(string aUser, string aOldPassword, string aNewPassword)
        {
            enumAccountError Result;
            int vGroup = 0;

            Result = ValidateAccount(aUser, aOldPassword, ref vGroup, false);
            if (Result == enumAccountError.aeOK ||
                Result == enumAccountError.aeOKPasswordChange ||
                Result == enumAccountError.aePasswordErrorMinLength)
            {
                IServer vServer = this;
                // The Locate result is not checked: ValidateAccount only returns one of the three
                // accepted outcomes when this account was found.
                vServer.Users().Locate(aUser);
                IUser vUsers = (IUser)vServer.Users().CurrentItem();
                if (vUsers.GetCannotChangePassword() == false)
                {
                    if (vUsers.Editable())
                    {
                        vUsers.Edit();
                        vUsers.SetPassword(aNewPassword);
                        // Clearing the flag stops the next ValidateAccount from returning
                        // aeOKPasswordChange for this reason.
                        vUsers.SetChangePasswordAtNextLogon(false);
                        vUsers.Post();
                        vUsers = null;
                        vServer = null;
                        Result = enumAccountError.aeOK;
                    }
                    else
                        Result = enumAccountError.aeUnderEdit;
                }
                else
                    Result = enumAccountError.aeCannotChangePassword;
            }
            return Result;
        }

        //******************************************************************************
        public IUser Context()
        {
            // Throws ENoContextFound when the current account, which is set only by a successful
            // ValidateAccount or by SetCurrentAccount, matches no user.
            IUser Result;
            if (Users().Locate(FCurrentAccount))
                Result = (IUser)Users().CurrentItem();
            else
                throw new ENoContextFound("function TServer.Context: IUser fail");
            return Result;
        }

        /// <summary>
        /// Loads a SQL script from the resource manager and replaces every case-sensitive
        /// occurrence of NetworkConsole with the target database name before running it. For
        /// example, with "Site1" each NetworkConsole in the script becomes Site1.
        /// </summary>
        public void ExecuteSQLNewServer(string aResource, string aDatabaseName)
        {
            TCCHVIOs vStream = FSrvResMan.GetStream(aResource);
            TDBISAMQuery vQuery = new TDBISAMQuery(ServerObjectImpl.Owner);
            vQuery.SQL.LoadFromStream(vStream);
            vQuery.SQL.Text = vQuery.SQL.Text.Replace("NetworkConsole", aDatabaseName);
            vQuery.ExecSQL();
            vQuery.Free();
            vStream.Free();
        }
        //******************************************************************************
        public TServer(String aServerPath, String aDatabaseName, ICCHResMan ResMan, Boolean aNewServer) :
            base(null, aDatabaseName, null)
        {
            FModeConvert = false;
            // The resource manager comes from the caller or, when none is given, from the first
            // AppResource.rsc found under the server path. InitializeCoumpound throws if that file
            // does not exist.
            ServerPath = NetUtils.AddTrailingPathDelimiter(aServerPath);
            if (ResMan == null)
            {
                //Initialize FSvrCompound
                TStrings FileList = new TStringList();
                NetUtils.GrepDirectories(aServerPath, "AppResource.rsc", FileList);
                InitializeCoumpound(FileList.Strings[0]);
                FileList.Free();
            }
            else
                FSrvResMan = ResMan;
            // Both collections start empty and are created by Users() and Groups() only after the
            // query is open.
            FUsers = null;
            FGroups = null;


            if (aNewServer)
            {
                //New Server
                String currdir = Directory.GetCurrentDirectory();

                // New server only: the database folder is created and the two scripts run in order
                // before Server.dat is opened below.
                Directory.CreateDirectory(ServerPath + aDatabaseName);
                ExecuteSQLNewServer("Application\\Network\\Tables", aDatabaseName);
                ExecuteSQLNewServer("Application\\Network\\Table2", aDatabaseName);

            }
            try
            {
                DatabaseName = aDatabaseName;

                // RequestLive makes the result set editable, so the Set methods can write back to
                // the record. With ServerPath "C:\Srv\" and database "Main", the statement is
                // Select * from "C:\Srv\Main\Server.dat";
                Table = new TDBISAMQuery(ServerObjectImpl.Owner);
                Table.RequestLive = true;
                Table.SQL.Add("Select * from \"" + ServerPath + DatabaseName + @"\Server.dat" + "\";");
                Table.Open();

                // Must come before Users(), which builds its collection from the Server property
                // rather than from this.
                Server = this;


                TraceLog.Trace("TServer.Create", "Table.Text={0}", new object[] { Table.Text });

                // appel au constructeur d'enfants afin de toquer l'appartenance des enfants ansi que la zone dde memoire
                Users().First();
                // Building both collections now surfaces engine or context errors during
                // construction. Both error types are rethrown as EDataServerCorrupt.
                Groups().First();
            }
            catch (EDBISAMEngineError e)
            {
                TraceLog.Trace("TServer.Create", "Exception: " + e.Message);
                throw new EDataServerCorrupt("TServer.Create exception: " + e.Message);
            }
            catch (ENoContextFound e)
            {
                TraceLog.Trace("TServer.Create", "Exception: " + e.Message);
                throw new EDataServerCorrupt("TServer.Create exception: " + e.Message);
            }
        }


        //******************************************************************************
        ~TServer()
        {
            // Runs the same cleanup as Dispose: it closes the lock handle, the query and both
            // collections.
            Dispose(false);
        }

        //******************************************************************************
        public void Reset()
        {
            // Frees the query and leaves Table null. Every field Get/Set below reads Table, and
            // Dispose skips it because of its null check.
            if (Table != null)
            {
                Table.Close();
                Table.Free();
                Table = null;
            }
        }

        //******************************************************************************
        public Boolean GetAcceptConnection()
        {
            // Like every column accessor below, this reads the current record of the query opened
            // in the constructor.
            return Table.FieldByName("AcceptConnection").AsBoolean;
        }
        public Int32 GetAccountLockoutDuration()
        {
            return Table.FieldByName("AccountLockoutDuration").AsInteger;
        }
        public Int32 GetAdminAccountLockoutDuration()
        {
            return Table.FieldByName("AdminAccountLockoutDuration").AsInteger;
        }
        public Int32 GetAccountThreshold()
        {
            return Table.FieldByName("AccountThreshold").AsInteger;
        }
        public Boolean GetAllowSavePassword()
        {
            return Table.FieldByName("AllowSavePassword").AsBoolean;
        }
        public Boolean GetConnected()
        {
            return FConnected;
        }
        public String GetCurrentAccount()
        {
            return FCurrentAccount;
        }
        public eLanguage GetDefaultLanguage()
        {
            // Any stored value other than exactly "FR", including an empty one, maps to English.
            if (Table.FieldByName("DefaultLanguage").AsString == "FR")
                return eLanguage.lFrench;
            else
                return eLanguage.lEnglish;
        }
        public Int32 GetMaxPasswordAge()
        {
            return Table.FieldByName("MaxPasswordAge").AsInteger;
        }
        public Int32 GetMinPasswordLength()
        {
            return Table.FieldByName("MinPasswordLength").AsInteger;
        }
        /// <summary>
        /// Searches the installation folder under the server path for *.msi and returns the first
        /// match, or an empty string when there is none. MSIVersion passes this result on as is.
        /// </summary>
        public String GetMSI()
        {
            String Result;
            TStrings FileList = new TStringList();
            NetUtils.GrepDirectories(ServerPath + "installation", "*.msi", FileList);
            Result = "";
            if (FileList.Count > 0)
                Result = FileList.Strings[0];

            TraceLog.Trace("TServer.GetMSI", "ServerPath={0} result={1}", new object[] { ServerPath, Result });
            return Result;
        }
        public String GetName()
        {
            return Table.FieldByName("Server").AsString;
        }
        public String GetPath()
        {
            return ServerPath;
        }

        /// <summary>
        /// Created on first call with the ModeConvert value current at that moment; setting
        /// ModeConvert later does not change a collection that already exists.
        /// </summary>
        public IGroups Groups()
        {
            if (FGroups == null)
            {
                FGroups = new TGroups(this, DatabaseName, FModeConvert);
                ((TGroups)FGroups).ResMan = ResMan;
            }
            return FGroups;
        }

        //******************************************************************************
        private void InitializeCoumpound(string aDir)
        {
            // The compound file is opened read-write, and a resource manager is built on top of
            // it.
            if (File.Exists(aDir))
                FSvrCompound = new TCompound(aDir, TFileMode.fmOpenReadWrite);
            else
                throw new ECoumpoundFileNotFound("Todo : jsmith implant MSI repair");

            if (FSvrCompound != null)
                FSrvResMan = new TCCHResManLite(FSvrCompound, false);
        }

        //******************************************************************************
        public Boolean LockOut(String account)
        {
            // Stamps the current time as the lock-out on the located user. Returns false when the
            // account is not found, the user cannot be edited, or the save fails with an exception
            // that MELRILIXShouldReRaise does not ask to rethrow.
            Boolean Result = false;
            IServer vServer = this;
            IUser vUser;
            if (vServer.Users().Locate(account))
            {
                vUser = (IUser)vServer.Users().CurrentItem();
                if (vUser.Editable())
                {
                    try
                    {
                        vUser.Edit();
                        vUser.SetLockedOut(DateTime.Now);
                        vUser.Post();
                        Result = true;
                    }
                    catch (Exception ex)
                    {
                        if (MELRILIXException.MELRILIXShouldReRaise(ex))
                            throw ex;
                        Result = false;
                    }
                }
            }
            vUser = null;
            vServer = null;
            return Result;
        }

        public String MSICommand(int aGroup)
        {
            String Result;
            IServer vServer = this;
            // An empty command is returned when the group id is not found.
            if (vServer.Groups().Locate(aGroup))
            {
                IGroup vGroup = (IGroup)vServer.Groups().CurrentItem();
                Result = vGroup.GetInstallerCommand();
            }
            else
                Result = "";
            return Result;
        }

        public String MSIVersion()
        {
            String Result = TWindowsInstallerBasic.GetWindowsInstallerPackageVersion(GetMSI());
            return Result;
        }

        /// <summary>
        /// The setters only change the field. ValidateAccount shows the pattern that writes a
        /// change: Editable, Edit, set the value, Post.
        /// </summary>
        public void SetAcceptConnection(Boolean aValue)
        {
            Table.FieldByName("AcceptConnection").AsBoolean = aValue;
        }
        public void SetAccountLockoutDuration(Int32 aValue)
        {
            Table.FieldByName("AccountLockoutDuration").AsInteger = aValue;
        }
        public void SetAccountThreshold(Int32 aValue)
        {
            Table.FieldByName("AccountThreshold").AsInteger = aValue;
        }
        public void SetAdminAccountLockoutDuration(Int32 aValue)
        {
            Table.FieldByName("AdminAccountLockoutDuration").AsInteger = aValue;
        }
        public void SetAllowSavePassword(Boolean Value)
        {
            Table.FieldByName("AllowSavePassword").AsBoolean = Value;
        }
        public void SetConnected(Boolean Value)
        {
            FConnected = Value;
        }
        public void SetCurrentAccount(String Value)
        {
            FCurrentAccount = Value;
        }
        public void SetDefaultLanguage(eLanguage aValue)
        {
            // Every value other than French is stored as "EN".
            if (aValue == eLanguage.lFrench)
                Table.FieldByName("DefaultLanguage").AsString = "FR";
            else
                Table.FieldByName("DefaultLanguage").AsString = "EN";
        }
        public void SetMaxPasswordAge(Int32 aValue)
        {
            Table.FieldByName("MaxPasswordAge").AsInteger = aValue;
        }
        public void SetMinPasswordLength(Int32 aValue)
        {
            Table.FieldByName("MinPasswordLength").AsInteger = aValue;
        }
        public void SetName(String aValue)
        {
            Table.FieldByName("Server").AsString = aValue;
        }


        public IUsers Users()
        {
            // Created on first call. It is bound to the Server property, which the constructor
            // sets to this instance.
            if (FUsers == null)
                FUsers = new TUsers(Server, DatabaseName, -1);
            return FUsers;
        }

        public enumAccountError ValidateAccount(String Account, String aPassword, ref int aGroup, bool aFromConvert)
        {
            // A read-only server, outside convert mode, returns aeReadOnly whatever the
            // credentials, because OK is already true and every later branch needs OK false. An
            // unknown account stays aeAccountError.
            enumAccountError Result = enumAccountError.aeAccountError;

            IServer vServer = this;
            bool OK = false;
            IUser vUsers;
            IGroup vGroup = null;
            vUsers = null;
            if (vServer.__ReadOnly() && aFromConvert == false)
            {
                Result = enumAccountError.aeReadOnly;
                OK = true;
            }
            if (vServer.Users().Locate(Account))
            {
                vUsers = (IUser)vServer.Users().CurrentItem();
                if (vUsers != null)
                {
                    if (vServer.Groups().Locate(vUsers.GetGroup()))
                        vGroup = (IGroup)vServer.Groups().CurrentItem();
                }

                bool vUserLockedOut = vUsers.GetLockedOut();
                bool vUserDisabled = vUsers.GetDisabled();
                String vUserPassWord = vUsers.GetPassword();
                // A missing group is treated as recycle-bin level, so the success test below fails
                // for it.
                eGroupCredential vGroupLevel = ((vGroup == null) ? eGroupCredential.gcRecycleBin : vGroup.GetLevel());
                bool vAcceptConnection = vServer.GetAcceptConnection();

                // Success needs all of these: the user is not locked out and not disabled, the
                // password matches with case ignored (both sides lowered), the group exists and is
                // not the recycle bin, and connections are accepted or the group is admin.
                if (OK == false && vUserLockedOut == false && vUserDisabled == false
                    && vUserPassWord.ToLower().CompareTo(aPassword.ToLower()) == 0
                    && vGroup != null && vGroupLevel != eGroupCredential.gcRecycleBin
                    && (vAcceptConnection || (!vAcceptConnection && vGroupLevel == eGroupCredential.gcAdmin)))
                {
                    // Outside convert mode, a user who may change the password and has the
                    // change-at-next-logon flag or an expired password gets aeOKPasswordChange
                    // instead of aeOK.
                    if (aFromConvert == false &&
                        vUsers.GetCannotChangePassword() == false &&
                        vUsers.GetChangePasswordAtNextLogon() == true)
                    {
                        Result = enumAccountError.aeOKPasswordChange;
                        OK = true;
                    }
                    else if (aFromConvert == false &&
                        vUsers.GetCannotChangePassword() == false &&
                        vUsers.GetPasswordExpired() == true)
                    {
                        Result = enumAccountError.aeOKPasswordChange;
                        OK = true;
                    }
                    else
                    {
                        Result = enumAccountError.aeOK;
                        OK = true;
                    }

                    aGroup = vUsers.GetGroup();
                }
                else if (OK == false && vUsers.GetLockedOut() == true)
                {
                    Result = enumAccountError.aeLockOut;
                    OK = true;
                }

                else if (OK == false && vUsers.GetPassword().ToLower().CompareTo(aPassword.ToLower()) != 0)
                {
                    Result = enumAccountError.aePasswordError;
                    OK = true;
                }
                else if (OK == false && vUsers.GetDisabled() == true)
                {
                    Result = enumAccountError.aeDisabled;
                    OK = true;
                }
                else if (OK == false && vGroup != null && vGroup.GetLevel() == eGroupCredential.gcRecycleBin)
                {
                    Result = enumAccountError.aeDisabled;
                    OK = true;
                }
                else if (OK == false && vServer.GetAcceptConnection() == false)
                {
                    if (vGroup.GetLevel() != eGroupCredential.gcAdmin)
                    {
                        Result = enumAccountError.aeApplicationLocked;
                        OK = true;
                    }
                }
            }
            if (vUsers != null)
            {
                if (OK == true && Result == enumAccountError.aeOK)
                {
                    // Only plain aeOK is downgraded. With a minimum length of 8, the password
                    // "abc123" (6 characters) gives aePasswordErrorMinLength, unless the user
                    // cannot change passwords.
                    if (aPassword.Length < vServer.GetMinPasswordLength() && !vUsers.GetCannotChangePassword())
                        Result = enumAccountError.aePasswordErrorMinLength;
                }
            }

            // For the three success outcomes the user's password is saved again with its own
            // value. For admin groups the impersonation password is also passed through decrypt
            // and encrypt and saved again. Both steps are skipped when the record cannot be
            // edited.
            if (OK == true &&
                new List<enumAccountError>() { enumAccountError.aeOK, enumAccountError.aeOKPasswordChange, enumAccountError.aePasswordErrorMinLength }.Contains(Result))
            {
                if (vUsers.Editable() && vUsers.Edit())
                {
                    vUsers.SetPassword(vUsers.GetPassword());
                    vUsers.Post();
                    // Locate moves the shared group collection back to the user's group before
                    // CurrentItem is read.
                    vServer.Groups().Locate(vUsers.GetGroup());
                    vGroup = (IGroup)vServer.Groups().CurrentItem();
                    if (vGroup.GetLevel() == eGroupCredential.gcAdmin && vServer.Editable() && vServer.Edit())
                    {
                        vServer.SetImpersonatePassword(vServer.GetImpersonatePassword());
                        vServer.Post();
                    }
                }
                // The current account is set before the group-disabled check, so it stays set even
                // when aeGroupDisabled is returned.
                SetCurrentAccount(Account);
                if (aFromConvert == false)
                {
                    //local config but in this variable
                    if (!vGroup.Configuration().AsBoolean("Application", "IsNetworkRegular", false))
                    {
                        if (vGroup.LocalConfiguration().AsBoolean("User", "GroupDisabled", false))
                            Result = enumAccountError.aeGroupDisabled;
                    }
                }
            }
            
            vUsers = null;
            vServer = null;
            return Result;
        }

        public void Initialize()
        {
            // Refuses to start while another holder has the lock file open with no sharing;
            // otherwise it takes this instance's shared read handle.
            if (IsExclusiveMode() == true)
                throw new EServerIsExclusiveMode("Server is in Exclusive mode.");
            OpenReadOnlyLockFile();
        }

        public String GetImpersonateDomain()
        {
            String result = "";
            result = Table.FieldByName("Impersonate_Domain").AsString;
            // An empty domain is stored as "." (see SetImpersonateDomain) and turned back into an
            // empty string here.
            if (result == ".")
                result = "";
            return result;
        }
        public String GetImpersonatePassword()
        {
            TCCHEncryptionError vError;
            // Stored encrypted: the getters decrypt and the matching setters encrypt, so callers
            // only see the decrypted text.
            return MELRILIXStrUtils.DecryptString(Table.FieldByName("Impersonate_Password").AsString, out vError);
        }
        public String GetImpersonateUserName()
        {
            return Table.FieldByName("Impersonate_User").AsString;
        }
        public void SetImpersonateDomain(String Value)
        {
            if (Value == "")
                Value = ".";
            Table.FieldByName("Impersonate_Domain").AsString = Value;
        }
        public void SetImpersonatePassword(String Value)
        {
            TCCHEncryptionError vError;
            Table.FieldByName("Impersonate_Password").AsString = MELRILIXStrUtils.EncryptString(Value, out vError);
        }
        public void SetImpersonateUserName(String Value)
        {
            Table.FieldByName("Impersonate_User").AsString = Value;
        }

        public void SetActivationKey(string value)
        {
            TCCHEncryptionError vError;
            Table.FieldByName("ActivationKey").AsString = MELRILIXStrUtils.EncryptString(value, out vError);
        }

        public String GetActivationKey()
        {
            String Result;
            TCCHEncryptionError vError;
            Result = MELRILIXStrUtils.DecryptString(Table.FieldByName("ActivationKey").AsString, out vError);
            return Result;
        }

        public Int32 GetVersionMajor()
        {
            return Table.FieldByName("VersionMajor").AsInteger;
        }

        public Int32 GetVersionMinor()
        {
            return Table.FieldByName("VersionMinor").AsInteger;
        }

        public Int32 GetVersionString()
        {
            return Table.FieldByName("VersionString").AsInteger;
        }

        public void SetVersionMajor(Int32 aValue)
        {
            Table.FieldByName("VersionMajor").AsInteger = aValue;
        }

        public void SetVersionMinor(Int32 aValue)
        {
            Table.FieldByName("VersionMinor").AsInteger = aValue;
        }
        public void SetVersionString(Int32 aValue)
        {
            Table.FieldByName("VersionString").AsInteger = aValue;
        }

        private String GetLockFilename()
        {
            // The lock file sits under the server path, not the database folder. For example,
            // "C:\Srv\" gives "C:\Srv\Data\lock.tmp".
            return NetUtils.AddTrailingPathDelimiter(ServerPath) + @"Data\lock.tmp";
        }

        public void CreateLockFile()
        {
            // Creates an empty lock file when there is none, and throws EServerNoFileRights if it
            // still does not exist afterwards.
            String Filename = this.GetLockFilename();
            if (!File.Exists(Filename))
            {
                FileStream file = File.Create(Filename);
                file.Close();
            }
            if (!File.Exists(Filename))
                throw new EServerNoFileRights("No right to create " + Filename);
        }

        /// <summary>
        /// The shared handle of this instance is closed first, because an open with FileShare.None
        /// fails while any handle, including its own, is open. The method returns null when another
        /// holder still has the file, and then takes the shared handle back. On success, the stream
        /// must be given back through CloseExclusiveLockFile, which closes it and takes the shared
        /// handle again.
        /// </summary>
        public FileStream OpenExclusiveLockFile()
        {
            FileStream Result;
            String Filename = this.GetLockFilename();
            System.Diagnostics.Debug.Assert(File.Exists(Filename));
            FileStream fileStream = null;

            CloseReadOnlyLockFile();
            try
            {
                fileStream = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.None);
                Result = fileStream;
            }
            catch (Exception ex)
            {
                TraceLog.Trace("TServer.OpenExclusiveLockFile", "Exception = " + ex.Message);
                Result = null;
            }
            finally
            {
                if (fileStream == null)
                    OpenReadOnlyLockFile();
            }
            return Result;

        }

        public Boolean OpenReadOnlyLockFile()
        {
            Boolean Result;
            String Filename = this.GetLockFilename();
            System.Diagnostics.Debug.Assert(File.Exists(Filename));
            try
            {
                // A lock held already is let go, so a second call leaks no handle that would keep
                // the exclusive lock out.
                ServerObjectImpl.LockFileStream?.Close();
                // FileShare.Read lets other instances hold shared handles at the same time, but it
                // makes any exclusive open fail while this handle is held.
                ServerObjectImpl.LockFileStream = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                Result = ServerObjectImpl.LockFileStream != null;
            }
            catch (Exception ex)
            {
                TraceLog.Trace("TServer.OpenReadOnlyLockFile", "Exception = " + ex.Message);
                Result = false;
            }
            System.Diagnostics.Debug.Assert(Result, "OpenReadOnlyLockFile FileOpen error");

            return Result;
        }

        /// <summary>
        /// Closing errors are only traced, and the shared handle is taken back in every case.
        /// </summary>
        public void CloseExclusiveLockFile(FileStream fileStream)
        {
            try
            {
                if (fileStream != null)
                    fileStream.Close();
            }
            catch (Exception ex)
            {
                TraceLog.Trace("TServer.CloseExclusiveLockFile", "Exception = " + ex.Message);
            }
            OpenReadOnlyLockFile();
        }

        public void CloseReadOnlyLockFile()
        {
            // Errors are only traced, including the error raised when no handle is held.
            try
            {
                ServerObjectImpl.LockFileStream.Close();
                ServerObjectImpl.LockFileStream = null;
            }
            catch (Exception ex)
            {
                TraceLog.Trace("TServer.CloseReadOnlyLockFile", "Exception = " + ex.Message);
            }

        }

        /// <summary>
        /// Probes with a shared read open. An IOException, such as the sharing violation caused by
        /// a holder that opened with FileShare.None, means exclusive mode. Any other error is
        /// traced and read as not exclusive. The probe handle is always closed. Creates the lock
        /// file first when it is missing.
        /// </summary>
        public Boolean IsExclusiveMode()
        {
            Boolean Result = false;
            FileStream fileStream = null;
            String Filename = this.GetLockFilename();
            if (!File.Exists(Filename))
                this.CreateLockFile();
            try
            {
                fileStream = File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (fileStream != null)
                    Result = false;
            }
            catch (IOException)
            {
                Result = true;
            }
            catch (Exception ex)
            {
                TraceLog.Trace("TServer.IsExclusiveMode", "Exception = " + ex.Message);
                Result = false;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
            return Result;
        }

        public void ResetGroupsConfigurations()
        {
            // Walks every group from the first one and resets each group that is not the recycle
            // bin. The collection is left at its end.
            IGroups vGroups = Groups();

            vGroups.First();
            while (vGroups.IsDone() == false)
            {
                IGroup vGroup = (IGroup)vGroups.CurrentItem();
                if (vGroup.GetLevel() != eGroupCredential.gcRecycleBin)
                    vGroup.ResetConfigurations();
                vGroups.Next();
            }
        }

        /// <summary>
        /// Deletes every non-directory *.dat file directly inside Path. Path is joined to the names
        /// without a separator, so it must end with a delimiter.
        /// </summary>
        public void CleanNetworkConfiguration_DeleteFiles(string Path)
        {
            TSearchRec vSearchRec = new TSearchRec();
            int vAttributes = 0;

            if (TSearchRec.FindFirst(Path + "*.dat", vAttributes, ref vSearchRec) == 0)
            {
                do
                {
                    if ((vSearchRec.Attr & TFileAttribute.faDirectory) == 0)
                        File.Delete(Path + vSearchRec.Name);
                }
                while (TSearchRec.FindNext(ref vSearchRec) == 0);

                TSearchRec.FindClose(ref vSearchRec);
            }
        }


        public void CleanNetworkConfiguration()
        {
            // Targets the GroupsFiles folder inside the database folder, and the path ends with a
            // delimiter as the delete step needs.
            String LocalPath = this.GetPath() + this.DatabaseName + @"\GroupsFiles\";
            this.CleanNetworkConfiguration_DeleteFiles(LocalPath);
        }

        // ****************** disposable pattern
        protected virtual void Dispose(bool disposing)
        {
            // The lock handle is released first. The query is closed only while it is in browse
            // state, and closing errors are traced. The collections are disposed in both the
            // finalizer and the explicit path.
            CloseReadOnlyLockFile();

            TraceLog.Trace("TServer.~TServer", "TServer.~TServer");

            try
            {
                if (Table != null && Table.State == ETableState.dsBrowse)
                {
                    Table.Close();
                    Table.Free();
                    Table = null;
                }
            }
            catch (Exception ex)
            {
                TraceLog.Trace("TServer.destroy", "Exception " + ex.Message);
            }
            if (FGroups != null)
                FGroups.Dispose();
            if (FUsers != null)
                FUsers.Dispose();

            if (disposing)
            {
                // nothing for now
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }

    }
}
