namespace GalnoRix
{
    /// <summary>
    /// Builds the application's configuration: the layered configuration of the namespace named by
    /// resource VersionConstant\DIRECTORY_NAME_SPACE, loaded completely (product activation
    /// included). For a network product the profile comes from the silent logon of the account
    /// given to TNetworkAdvanceSilentInteractiveLogon.SetUserAccount, and the logon writes the
    /// server's rules and the user's group data into the user files before they are loaded.
    /// Missing files and the workspace are answered as the base manager answers them.
    /// </summary>
    public class TConnectionManager : TCCHConnectionManagerBase
    {
        public TConnectionManager(enumSecurityModeManager aMode, ICCHResMan aResMan)
            : base(aResMan.GetString("VersionConstant\\DIRECTORY_NAME_SPACE"), aResMan)
        {
            Fmode = aMode;
        }

        public ICCHUnlockCodeAccessor UnlockCodeAccessor { get; set; }

        private IInteractiveLogon FLogon = null;

        private bool LoggedOn => FLastError == enumAccountValidation.avOK || FLastError == enumAccountValidation.avOKPasswordChange;

        /// <summary>True when the configuration loaded and the logon, if any, succeeded.</summary>
        public override bool Execute()
        {
            FLastError = enumAccountValidation.avOK;
            FLogon = null;
            var config = new TCCHSecurConfiguration(Fmode, enumLevelType.ltUserConfiguration, FNameSpace, FResMan)
            {
                UnlockCodeAccessor = UnlockCodeAccessor
            };
            FConfig = config;
            config.OnFileNotFound = UserFile;
            config.OnProfileLoad = Logon;
            config.OnWorkspaceNotFound = InternalOnWorkspaceNotFound;
            config.OnGetWorkspacePath = InternalOnGetWorkspacePath;
            config.Load();
            // Without a profile file, Load asked for no profile: a network product logs on now.
            if (FLogon == null && config.AsBoolean("Application", "IsNetwork", false))
            {
                enumProfileType profile = FProfilType;
                string userName = string.Empty;
                Logon(ref profile, ref userName);
            }
            return LoggedOn;
        }

        private void Logon(ref enumProfileType aProfileType, ref string aUserName)
        {
            FLogon = new TNetworkAdvanceSilentInteractiveLogon();
            FLogon.Initialize(FConfig, FResMan, FCurrentLanguage);
            aProfileType = FProfilType;
            string password = string.Empty;
            FLastError = FLogon.Execute(ref aProfileType, ref aUserName, ref password);
        }

        /// <summary>
        /// Load asks before it reads each user file: after a logon, the server's rules go into
        /// the application-system file and the user's group data into the data file.
        /// </summary>
        private void UserFile(object Sender, enumFileType aFileType, ref string aFile, ref bool __break)
        {
            FilenotFound(Sender, aFileType, ref aFile, ref __break);
            if (FLogon == null || !LoggedOn || (aFileType != enumFileType.ftApplicationSystem
                && aFileType != enumFileType.ftNetworkData && aFileType != enumFileType.ftLocalData))
                return;
            ICCHBasicSecurity data = new TCCHNetworkSecurity();
            data.Initialize(aFile);
            if (System.IO.File.Exists(aFile))
                data.Load();
            if (aFileType == enumFileType.ftApplicationSystem)
                FLogon.SetCommonAllUserData(data);
            else
                FLogon.SetCurrentUserData(data, aFileType);
            data.Save();
        }
    }

    /// <summary>
    /// Network logon without a dialog: the account is the one given to SetUserAccount.
    /// </summary>
    public class TNetworkAdvanceSilentInteractiveLogon : TNetworkInteractiveLogon
    {
        private static string FAccountUserName = string.Empty;
        private static string FAccountPassword = string.Empty;

        static TNetworkAdvanceSilentInteractiveLogon()
        {
            InteractiveLogonFactory.THEInteractiveLogonFactory().RegisterClass(typeof(TNetworkAdvanceSilentInteractiveLogon));
        }

        public static void SetUserAccount(string aUserName, string aPassword)
        {
            FAccountUserName = aUserName ?? string.Empty;
            FAccountPassword = aPassword ?? string.Empty;
        }

        public override enumAccountValidation Execute(ref enumProfileType aProfileType, ref string aUserName, ref string aPassword)
        {
            aProfileType = enumProfileType.pNetwork;
            Profil = enumProfileType.pNetwork;
            FUserName = FAccountUserName;
            FPassword = FAccountPassword;
            enumAccountValidation result = Logon();
            aUserName = FUserName;
            aPassword = FPassword;
            return result;
        }
    }
}
