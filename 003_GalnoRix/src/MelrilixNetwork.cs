/*
 * Checks a user's login either against the server or against a per-user file in the roaming
 * application data folder, and provides a logon class that publishes server settings and optional
 * Windows Installer property support. Validate picks the path from the profile type. The network
 * path maps the server's answer to enumAccountValidation and, for a disabled account, turns off
 * offline use in the local file. The offline path reads that same User.local.dat file. Both paths
 * leave the group number in FGroup. TNetworkInteractiveLogon registers itself with the logon
 * factory and forwards MSI property calls to an installer helper.
 */
using System;
using System.IO;
using CCHKERNEL;
using MelrilixFramework;
using ShineOn.Rtl;
using MelrilixNative;
using System.Windows.Forms;
using System.Security;
using System.Diagnostics;

namespace GalnoRix
{
    /// <summary>
    /// gestion du process de login
    /// ainsi que la gestion des login par la machine locale (offline)
    /// </summary>
    public class TNetworkConnectionHelper
    {
        /// <summary>
        /// Reads and writes FGroup, the same field that both validation paths update, so after a
        /// call to Validate it holds the group number for that login.
        /// </summary>
        public int GroupName
        {
            get { return FGroup; }
            set { FGroup = value; }
        }
        /// <summary>
        /// Names the subfolder under the application data folder where User.local.dat is looked up;
        /// it must be set before either validation path touches the local file.
        /// </summary>
        public string __Namespace
        {
            get { return FNameSpace; }
            set { FNameSpace = value; }
        }
        public ICCHConfiguration FConfig = null;
        public int FGroup = 0;
        public string FNameSpace = String.Empty;
        public IServer FServer = null;

        public TNetworkConnectionHelper(ICCHConfiguration aConfig, IServer aServer)
        {
            FConfig = aConfig;
            FServer = aServer;
        }

        /// <summary>
        /// Dispatches on the profile: pNetwork asks the server and then syncs the local file, and
        /// pLocal reads only the local file. Any other profile value is reported through a debug
        /// assertion only.
        /// </summary>
        public enumAccountValidation Validate(String aUser, String aPassword, enumProfileType aProfil)
        {
            enumAccountValidation Result = enumAccountValidation.avOK;

            if (aProfil == enumProfileType.pNetwork)
            {
                Result = ValidateFromNetwork(aUser, aPassword);

                // mise à jour du fichier local de configuration 
                // si le status est DISABLED
                UpdateLocalConfiguration(aUser, aPassword, Result);
            }
            else if (aProfil == enumProfileType.pLocal)
            {
                Result = ValidateFromLocalhost(aUser, aPassword);
            }
            else
            {
                Debug.Assert(false, "Connection profil does not exist (TNetworkConnectionHelper.Validate) Profil=" + Enum.GetName(typeof(enumProfileType), aProfil));
            }

            return Result;
        }

        /// <summary>
        /// Mettre à jour le fichier local de configuration 
        /// </summary>
        private void UpdateLocalConfiguration(String aUser, String aPassword, enumAccountValidation AccountError)
        {
            String LocalFilename = "";
            String AppData = "";

            // Every other result, including errors, leaves the local file untouched.
            if (AccountError == enumAccountValidation.avDisabled)
            {
                ShellFolders.ShellGetFolderPath((int)CSIDL.CSIDL_APPDATA, out AppData);

                // Builds the same AppData\namespace\User.local.dat path that ValidateFromLocalhost
                // reads, so both methods act on one file.
                LocalFilename = AppData + "\\" + __Namespace + "\\";
                LocalFilename += "User.local.dat";

                // The file is only updated, never created, so a user who has no local profile yet
                // gets nothing written.
                if (File.Exists(LocalFilename))
                {
                    TCCHSystemSecurity FLastSecConfig = new TCCHSystemSecurity();
                    FLastSecConfig.ObjectName = "Profil";
                    FLastSecConfig.Initialize(LocalFilename);
                    FLastSecConfig.Load();
                    FLastSecConfig.SetData("User", "Name", aUser);
                    FLastSecConfig.SetData("User", "Password", aPassword);
                    // Setting RunOffline to "0" makes the first check in ValidateFromLocalhost
                    // fail, so the next offline attempt returns avDenyRunOffline whatever the
                    // password is.
                    FLastSecConfig.SetData("User", "RunOffline", "0");
                    FLastSecConfig.Save();
                    FLastSecConfig = null;
                }
            }
        }

        /// <summary>
        /// validation using the server
        /// </summary>
        public enumAccountValidation ValidateFromNetwork(String aUser, String aPassword)
        {
            enumAccountValidation Result;

            // FGroup is passed by ref, so the server call can overwrite the group number held by
            // this helper.
            enumAccountError FOperationResult = FServer.ValidateAccount(aUser, aPassword, ref FGroup, false);

            // Maps each server error code one-to-one onto the matching validation code; a code
            // with no case here becomes avNetAccountError and trips a debug assertion.
            switch (FOperationResult)
            {
                case enumAccountError.aeOK:
                    Result = enumAccountValidation.avOK;
                    break;
                case enumAccountError.aePasswordError:
                    Result = enumAccountValidation.avPasswordError;
                    break;
                case enumAccountError.aeDisabled:
                    Result = enumAccountValidation.avDisabled;
                    break;
                case enumAccountError.aeLockOut:
                    Result = enumAccountValidation.avLockOut;
                    break;
                case enumAccountError.aeOKPasswordChange:
                    Result = enumAccountValidation.avOKPasswordChange;
                    break;
                case enumAccountError.aeAccountError:
                    Result = enumAccountValidation.avAccountError;
                    break;
                case enumAccountError.aeApplicationLocked:
                    Result = enumAccountValidation.avApplicationLocked;
                    break;
                case enumAccountError.aeReadOnly:
                    Result = enumAccountValidation.avReadOnly;
                    break;
                case enumAccountError.aePasswordErrorMinLength:
                    Result = enumAccountValidation.avPasswordErrorMinLength;
                    break;
                case enumAccountError.aeGroupDisabled:
                    Result = enumAccountValidation.avGroupDisabled;
                    break;
                case enumAccountError.aeDenyRunOffline:
                    Result = enumAccountValidation.avDenyRunOffline;
                    break;
                default:
                    Result = enumAccountValidation.avNetAccountError;
                    Debug.Assert(false, "TNetworkConnectionHelper.ValidateFromNetwork error type not found");
                    break;
            }

            return Result;
        }

        /// <summary>
        /// Validation using localhost configuration, used for offline situations
        /// </summary>
        public enumAccountValidation ValidateFromLocalhost(String aUser, String aPassword)
        {
            enumAccountValidation Result;
            String UserName = "";
            String Password = "";
            String LocalFilename = "";
            String AppData = "";
            TCCHSystemSecurity FConfig1;

            String SGroup = "";
            String SAllowLocalProfil = "";
            String RunOffline = "";
            String GroupDisabled = "";

            // If the local file does not exist, the method returns avAccountError without reading
            // anything, and FGroup keeps its previous value.
            Result = enumAccountValidation.avAccountError;
            ShellFolders.ShellGetFolderPath((int)CSIDL.CSIDL_APPDATA, out AppData);

            LocalFilename = AppData + "\\" + __Namespace + "\\";
            LocalFilename += "User.local.dat";
            if (File.Exists(LocalFilename))
            {
                FConfig1 = new TCCHSystemSecurity();
                FConfig1.ObjectName = "Profil";
                FConfig1.Initialize(LocalFilename);
                FConfig1.Load();
                FConfig1.GetData("User", "Password", ref Password);
                FConfig1.GetData("User", "Name", ref UserName);

                SGroup = "";
                FConfig1.GetData("User", "Group", ref SGroup);
                // A missing or non-numeric Group entry gives -1; for example "12" gives 12, while
                // "" or "abc" gives -1.
                FGroup = SysUtils.StrToIntDef(SGroup, -1);

                FConfig1.GetData("User", "GroupDisabled", ref GroupDisabled);
                FConfig1.GetData("User", "AllowLocalProfil", ref SAllowLocalProfil);
                FConfig1.GetData("User", "RunOffline", ref RunOffline);

                // The checks run in a fixed order, and the first one that matches decides the
                // result. Offline permission comes first: both AllowLocalProfil and RunOffline
                // must be exactly "1". For example, AllowLocalProfil "1" with RunOffline "0" gives
                // avDenyRunOffline even when the password is correct.
                if (SAllowLocalProfil != "1" || RunOffline != "1")
                {
                    Result = enumAccountValidation.avDenyRunOffline;
                }
                else if (GroupDisabled == "1")
                {
                    Result = enumAccountValidation.avGroupDisabled;
                }
                else if ((aPassword != Password) || (aUser != UserName))
                {
                    Result = enumAccountValidation.avPasswordError;
                }
                else
                {
                    Result = enumAccountValidation.avOK;
                }

                // The file is saved back after reading, whatever the result.
                FConfig1.Save();
            }

            return Result;
        }

    }


    public class TNetworkInteractiveLogon : TBasicNetworkInteractiveLogon, IWindowsInstallerSupport
    {

        public IWindowsInstallerSupport WindowsInstallerSupport {
            get { return FWindowsInstallerSupport; }
        }
        private IWindowsInstallerSupport FWindowsInstallerSupport = null;

        /// <summary>
        /// A static constructor runs once, before the type is first used, so the class is
        /// registered with the interactive logon factory exactly once per application domain.
        /// </summary>
        static TNetworkInteractiveLogon()
        {
            TraceLog.DeepTrace("NetworkInteractiveLogon.pas", "Initialization starts");

            InteractiveLogonFactory.THEInteractiveLogonFactory().RegisterClass(typeof(TNetworkInteractiveLogon));

            TraceLog.DeepTrace("NetworkInteractiveLogon.pas", "Initialization ends");
        }

        ~TNetworkInteractiveLogon()
        {
        }

        /// <summary>
        /// initializing the Interactive Logon system
        /// </summary>
        public override void Initialize(ICCHConfiguration aUnderConstructionConfiguration, ICCHResMan aRessourceManager, eLanguage aLanguage)
        {

            // The base initialization runs first. The installer helper is only created when Config
            // implements ICCHSecurConfiguration and the security mode is sUser. Otherwise
            // FWindowsInstallerSupport stays null, and the MSI methods below do nothing or return
            // an empty string.
            base.Initialize(aUnderConstructionConfiguration, aRessourceManager, aLanguage);

            // allow a minimum MSI support for client upgrades.
            ICCHSecurConfiguration lSecurConfig = Config as ICCHSecurConfiguration;
            if (lSecurConfig != null)
            {

                if (lSecurConfig.GetSecurityMode() == enumSecurityModeManager.sUser)
                {
                    FWindowsInstallerSupport = new GalnoRix.TWindowsInstallerSupport();
                    FWindowsInstallerSupport.Initialize(aUnderConstructionConfiguration, aRessourceManager, aLanguage);
                }
            }
        }


        /// <summary>
        /// After the base data, writes the server settings into the "Server" section. Flags are
        /// stored as "1" or "0", numeric limits as decimal text, and the default language as the
        /// integer value of its enum.
        /// </summary>
        public override void SetCommonAllUserData(ICCHBasicSecurity aConf)
        {
            base.SetCommonAllUserData(aConf);

            //Server Name.
            aConf.SetData("Server", "Name", this.Server.GetName());

            //Server Accept Connection.
            if (this.Server.GetAcceptConnection())
                aConf.SetData("Server", "AcceptConnection", "1");
            else
                aConf.SetData("Server", "AcceptConnection", "0");

            // min password length
            aConf.SetData("Server", "MinPasswordLength", (this.Server.GetMinPasswordLength()).ToString());
            // max password age
            aConf.SetData("Server", "MaxPasswordAge", (this.Server.GetMaxPasswordAge()).ToString());
            // account threshold
            aConf.SetData("Server", "AccountThreshold", (this.Server.GetAccountThreshold()).ToString());
            // account lockout duration
            aConf.SetData("Server", "AccountLockoutDuration", (this.Server.GetAccountLockoutDuration()).ToString());
            // Server Default Language
            aConf.SetData("Server", "Language", ((int)this.Server.GetDefaultLanguage()).ToString());
            //Server Acceptatcion Password Save Local
            if (this.Server.GetAllowSavePassword())
                aConf.SetData("Server", "AllowSavePassword", "1");
            else
                aConf.SetData("Server", "AllowSavePassword", "0");

        }



        public override void SetCurrentUserData(ICCHBasicSecurity aConf, enumFileType aFileType)
        {
            base.SetCurrentUserData(aConf, aFileType);
        }


        /// <summary>
        /// MSI support managed by the consumer
        /// </summary>
        public virtual void ExecuteClientUpdate(ICCHBasicSecurity aConf)
        {
        }
        /// <summary>
        /// MSI support managed by the consumer
        /// </summary>
        public virtual void ExecuteServerUpdate(ICCHBasicSecurity aConf)
        {
        }
        /// <summary>
        /// may be several reason to restart the application
        /// </summary>
        public virtual void RestartApplication()
        {
        }

   
        /// <summary>
        /// Forwards to the installer helper only when one was created in Initialize; otherwise the
        /// call is silently ignored.
        /// </summary>
        public void AddMSIExtendedProperty(ICCHOrganizedSecurity AOrganizedSecurity, string AProperty, string AValue, TCCHMSIPropertyType AType )
        {
            if (FWindowsInstallerSupport != null)
            {
                FWindowsInstallerSupport.AddMSIExtendedProperty(AOrganizedSecurity, AProperty, AValue, AType);
            }
        }
       
        public void RemoveMSIExtendedProperty(ICCHOrganizedSecurity AOrganizedSecurity, string AProperty)
        {
            if (FWindowsInstallerSupport != null)
            {
                FWindowsInstallerSupport.RemoveMSIExtendedProperty(AOrganizedSecurity, AProperty);
            }
        }
        
        /// <summary>
        /// Returns an empty string when no installer helper exists, so callers cannot tell that
        /// case apart from a helper that has no extended properties.
        /// </summary>
        public string GetMSIExtendedProperties(ICCHOrganizedSecurity AOrganizedSecurity)
        {
            string Result="";
            if (FWindowsInstallerSupport != null)
            {
                Result = FWindowsInstallerSupport.GetMSIExtendedProperties(AOrganizedSecurity);
            }
            return Result;
        }
      
    }


    /// <summary>
    /// These three exception types add no members beyond System.Exception; each is told apart from
    /// the others only by its type.
    /// </summary>
    public class ENetworkProviderNoServerFound : System.Exception
    {
    }

    public class EQualifiedDirectoriesNameSpaceNotFound : System.Exception
    {
    }

    public class EQualifiedInstallerDataNotFound : System.Exception
    {
    }
}
