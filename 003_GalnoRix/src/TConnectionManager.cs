namespace GalnoRix
{
    /// <summary>
    /// Builds the application's configuration: the layered configuration of the namespace named by
    /// resource VersionConstant\DIRECTORY_NAME_SPACE, loaded completely (product activation
    /// included), then, for a network product, the silent logon of the account given to
    /// TNetworkAdvanceSilentInteractiveLogon.SetUserAccount.
    /// </summary>
    public class TConnectionManager : TCCHConnectionManagerBase
    {
        public TConnectionManager(enumSecurityModeManager aMode, ICCHResMan aResMan)
            : base(aResMan.GetString("VersionConstant\\DIRECTORY_NAME_SPACE"), aResMan)
        {
            Fmode = aMode;
        }

        public ICCHUnlockCodeAccessor UnlockCodeAccessor { get; set; }

        /// <summary>True when the configuration loaded and the logon, if any, succeeded.</summary>
        public override bool Execute()
        {
            FLastError = enumAccountValidation.avOK;
            var config = new TCCHSecurConfiguration(Fmode, enumLevelType.ltUserConfiguration, FNameSpace, FResMan)
            {
                UnlockCodeAccessor = UnlockCodeAccessor
            };
            FConfig = config;
            config.Load();
            if (config.AsBoolean("Application", "IsNetwork", false))
            {
                IInteractiveLogon logon = new TNetworkAdvanceSilentInteractiveLogon();
                logon.Initialize(config, FResMan, FCurrentLanguage);
                enumProfileType profile = FProfilType;
                string userName = string.Empty, password = string.Empty;
                FLastError = logon.Execute(ref profile, ref userName, ref password);
            }
            return FLastError == enumAccountValidation.avOK || FLastError == enumAccountValidation.avOKPasswordChange;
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
