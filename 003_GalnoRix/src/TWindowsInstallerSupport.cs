/*
 * Prepares and launches client updates of the application through a Windows Installer package.
 * Initialize must run first, because every other instance member reads the configuration, resource
 * manager or language it stores. ExecuteClientUpdate compares the package and installed versions,
 * and the requested install command with the previous one, and asks the user when needed.
 * DoClienUpdate then writes a per-user ".Updater.dat" settings file under a Data\Update folder
 * derived from the server install path, starts NetworkInst.exe and throws EWindowsInstallerRestart
 * instead of returning. RestartApplication follows the same write, launch and throw sequence with
 * a restart style, and the MSI helpers store extended properties in two sections and render them
 * into the MSI command line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MELRILIXRuntimeBridge.VBObjectsBridge;
using MELRILIXNetworkProvider;
using CCHSDKFilter;
using System.IO;
using CCHSDKSharedObjectModel;
using CCHSDKLib;
using CCHSDKShared;
using System.Windows.Forms;
using MELRILIXInterfacesBridge.VBInterfacesBridge;


namespace GalnoRix
{
    public class TWindowsInstallerSupport : TWindowsInstallerBasic, IWindowsInstallerSupport
    {
        /// <summary>
        /// Traced by ExecuteClientUpdate just before it throws EWindowsInstallerHalt when the user
        /// declines an update.
        /// </summary>
        public const String ExceptionMSG_NotUpToDate = "TWindowsInstallerSupport.DoClienUpdate: Application not up to date";
        /// <summary>
        /// Each extended property uses the same key in both sections: the first section holds its
        /// value and the second holds its TCCHMSIPropertyType member name.
        /// </summary>
        public const string MSI_PROPERTIES_SECTION = "MSIExtendedProperties";
        public const string MSI_PROPERTIESTYPE_SECTION = "MSIExtendedPropertiesType";

        /// <summary>
        /// These fields stay null until Initialize assigns them.
        /// </summary>
        private ICCHConfiguration FConfig = null;
        private ICCHResMan FResMan = null;
        /// <summary>
        /// Selects the language branch of the message resources read by
        /// ExecuteClientUpdate_DisplayMSG662.
        /// </summary>
        private eLanguage FLanguage;

        /// <summary>
        /// Writes an updater file with STYLE sRestartApp, launches NetworkInst.exe for the
        /// configured namespace and user, and then throws EWindowsInstallerRestart in every case,
        /// so control never comes back to the caller normally.
        /// </summary>
        void IWindowsInstallerSupport.RestartApplication()
        {
            //Création du fichier ANSI de Status de l'install
            String fileNameANSI;
            String UserName;
            String Namespace;
            String NamespaceFileName;

            UserName = FConfig.AsString("Application", "Username", "<EMPTY>");
            NamespaceFileName = FConfig.AsString("ServerSystemInstaller", "Path", Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]));
            // GetDirectoryName drops the last segment of the configured or default path, so a
            // value of C:\Srv\App\Bin becomes C:\Srv\App\ once the trailing delimiter is added.
            NamespaceFileName = FileUtils.IncludeTrailingPathDelimiter(FileUtils.MELRILIXExpandUNCFileName(Path.GetDirectoryName(NamespaceFileName)));
            Namespace = FResMan.GetString("VersionConstant\\DIRECTORY_NAME_SPACE");

            // Strips "Installation\Program Files\<namespace>\" from the install path, so
            // \\srv\share\Installation\Program Files\NS\ gives \\srv\share\Data\Update\; if that
            // segment is absent, Data\Update is placed under the install path itself.
            fileNameANSI = FileUtils.IncludeTrailingPathDelimiter(NamespaceFileName).Replace(@"Installation\Program Files\" + Namespace + "\\", "");
            fileNameANSI += @"Data\Update\";
            // CreateDirectory does nothing when the folder already exists, so repeated restarts do
            // not fail here.
            Directory.CreateDirectory(fileNameANSI);

            TCCHCryptSecurity aConf = new TCCHCryptSecurity();
            aConf.Initialize(fileNameANSI + UserName + ".Updater.dat");
            aConf.SetData("Updater", "STYLE", "sRestartApp");

            string EFilePath;

            // A '~' after the first character marks an 8.3 short folder name; in that case the
            // expanded server path is stored as EXEPATH instead of the running executable's
            // folder.
            bool bShortPath = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]).IndexOf('~') > 0;
            if (bShortPath)
            {
                aConf.SetData("Updater", "EXEPATH", NamespaceFileName);
            }
            else
            {
                aConf.SetData("Updater", "EXEPATH", Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]));
            }

            aConf.SetData("Updater", "EXENAME", FResMan.GetString("VersionConstant\\PRODUCT_EXE_NAME"));

            aConf.Save();

            NetWorkProvider.THENetworkProvider.DoSetShowEndDialog(false);
            // Each argument is wrapped in quotes so that a namespace or user name containing
            // spaces reaches the installer as one argument.
            EFilePath = NamespaceFileName + "NetworkInst.exe ";
            EFilePath = EFilePath + "\"NAMESPACE=" + Namespace + "\" ";
            EFilePath = EFilePath + "\"USER=" + UserName + "\"";

            TraceLog.Trace("TWindowsInstallerSupport.RestartApplication", "paramstr(0)=" + Environment.GetCommandLineArgs()[0] + " ShortPath=" + Convert.ToString(bShortPath));

            ProcessUtils.MELRILIXRun(EFilePath, false);

            TraceLog.Trace("TWindowsInstallerSupport.RestartApplication", "raise EWindowsInstallerRestart");

            throw new EWindowsInstallerRestart();
        }

        /// <summary>
        /// Returns without doing anything when the command is empty or only whitespace; otherwise
        /// it always ends by launching the installer and throwing EWindowsInstallerRestart. aStyle
        /// becomes the updater STYLE unless the UAC case below replaces it.
        /// </summary>
        protected void DoClienUpdate(ICCHBasicSecurity aConf, String aWindowsInstallerCommand, bool bForceRunLocal, String aStyle)
        {
            //Créé le fichier ANSI utilisé par l'Updater pour mettre à jour le poste client
            string install = "";
            if (aWindowsInstallerCommand.Trim() != "")
            {
                string UserName = "";
                string Password = "";
                string isFrench;
                string currentPath;
                long i, j;
                string domain, account, password;
                TCCHCryptSecurity conf;
                string fileNameANSI;
                string Namespace = FResMan.GetString("VersionConstant\\DIRECTORY_NAME_SPACE");
                string username = this.FConfig.AsString("Application", "Username", "<EMPTY>");
                string localAppPath;

                aConf.GetData("User", "Name", ref UserName);
                aConf.GetData("User", "Password", ref Password);
                // A DefaultLanguage of "0" selects French for the updater and any other value
                // selects English; the raw value is also passed as ISFRENCH in MSIPARAM.
                isFrench = FConfig.AsString("General", "DefaultLanguage", "0");

                // ADDLOCAL=ALL or a forced local run makes the updater target the per-user local
                // application data folder plus the namespace; otherwise localAppPath stays empty
                // and EXEPATH falls back to the server path.
                if (aWindowsInstallerCommand == "ADDLOCAL=ALL" | bForceRunLocal)
                {
                    int CSIDLPATH_LOCALAPPDATA_VB6 = 28;
                    ShellFolders.ShellGetFolderPath(CSIDLPATH_LOCALAPPDATA_VB6, out localAppPath);
                    localAppPath = FileUtils.IncludeTrailingPathDelimiter(localAppPath) + Namespace + "\\";
                }
                else
                {
                    localAppPath = "";
                }

                string serverAppPath = FConfig.AsString("ServerSystemInstaller", "Path", Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]));
                // As in RestartApplication, the last segment of the configured path is dropped
                // before the trailing delimiter is added.
                serverAppPath = FileUtils.IncludeTrailingPathDelimiter(FileUtils.MELRILIXExpandUNCFileName(Path.GetDirectoryName(serverAppPath)));
                TraceLog.Trace("TWindowsInstallerSupport.DoClienUpdate", "LocalAppPath=%s ServerAppPath=%s", new string[] { localAppPath, serverAppPath });

                // The EFILE path may be relative, so the current directory is switched to the
                // server install folder to make GetFullPath resolve it there; for example,
                // "Data\EFile" becomes \\srv\share\App\Data\EFile. The previous directory is then
                // restored.
                currentPath = Environment.CurrentDirectory;
                Environment.CurrentDirectory = serverAppPath;
                String workspace = FileUtils.MELRILIXExpandUNCFileName(Path.GetFullPath(FConfig.AsPath("EFILE", "Path", "")));
                Environment.CurrentDirectory = currentPath;

                string propertiesInstall = "";
                // Any failure while reading the System.Installer.dat layer or rendering its
                // properties leaves propertiesInstall empty, unless MELRILIXShouldReRaise asks for
                // the exception to be rethrown.
                try
                {
                    ICCHOrganizedSecurity organizedSecurity = ((ICCHSecurConfiguration)FConfig).GetSecurityLayerByName("System.Installer.dat") as ICCHOrganizedSecurity;
                    propertiesInstall = GetMSIExtendedProperties(organizedSecurity);
                    organizedSecurity = null;
                }
                catch (Exception Ex)
                {
                    if (MELRILIXException.MELRILIXShouldReRaise(Ex)) throw;
                }

                install = "";
                install = install + serverAppPath + @"NetworkInst.exe ";
                install = install + "\"NAMESPACE=" + Namespace + "\" ";
                install = install + "\"USER=" + username + "\"";

                // The variable names are crossed with the getters: domain holds the impersonation
                // user name and account holds the domain. They are written under USERNAMEWnd and
                // DOMAINWnd respectively, which matches the getters.
                domain = NetWorkProvider.THENetworkProvider.GetServer().GetImpersonateUserName();
                account = NetWorkProvider.THENetworkProvider.GetServer().GetImpersonateDomain();
                password = NetWorkProvider.THENetworkProvider.GetServer().GetImpersonatePassword();

                // i is only traced; j equal to 4 on an OS with UAC switches the updater style to
                // sPrepClientUAC.
                i = ImpersonateUtils.ValidateCurrentWindowsAccount();
                j = ImpersonateUtils.ValidateWindowsAccount(domain, account, password, Namespace, serverAppPath);
                TraceLog.Trace("TWindowsInstallerSupport.DoClienUpdate ValidateCurrentWindowsAccount()=", i.ToString());
                TraceLog.Trace("TWindowsInstallerSupport.DoClienUpdate ValidateWindowsAccount()=", j.ToString());

                fileNameANSI = FileUtils.IncludeTrailingPathDelimiter(serverAppPath).Replace(@"Installation\Program Files\" + Namespace + "\\", "");
                fileNameANSI += @"Data\Update\";
                Directory.CreateDirectory(fileNameANSI);
                // Any earlier updater file for this user is removed first, so no keys from a
                // previous run survive in the new one.
                File.Delete(fileNameANSI + username + ".Updater.dat");
                conf = new TCCHCryptSecurity();
                conf.Initialize(fileNameANSI + username + ".Updater.dat");
                if (j == 4 && SDKUtils.IsOsWithUAC())
                {
                    conf.SetData("Updater", "STYLE", "sPrepClientUAC");
                }
                else
                {
                    conf.SetData("Updater", "STYLE", aStyle);
                }
                if (isFrench == "0")
                {
                    conf.SetData("Updater", "LANGUAGE", "lFrench");
                }
                else
                {
                    conf.SetData("Updater", "LANGUAGE", "lEnglish");
                }

                // The user name and password come from the User section of aConf and are passed
                // through unchanged.
                conf.SetData("Updater", "UNAME", UserName);
                conf.SetData("Updater", "UPASS", Password);
                if (aWindowsInstallerCommand == "ADDLOCAL=ALL" | bForceRunLocal)
                {
                    conf.SetData("Updater", "EXEPATH", localAppPath);
                }
                else
                {
                    conf.SetData("Updater", "EXEPATH", serverAppPath);
                }
                conf.SetData("Updater", "EXENAME", FResMan.GetString("VersionConstant\\PRODUCT_EXE_NAME"));

                // The first argument is passed again on restart unless it is an updater "UNAME="
                // argument.
                if (Environment.GetCommandLineArgs().Length >= 2 && !Environment.GetCommandLineArgs()[1].StartsWith("UNAME=", StringComparison.Ordinal))
                {
                    // The forwarded argument is quoted so that it stays a single argument when the
                    // updater restarts the executable.
                    conf.SetData("Updater", "EXEPARAM", "\"" + Environment.GetCommandLineArgs()[1] + "\"");
                    TraceLog.Trace("TWindowsInstallerSupport.DoClienUpdate EXEPARAM=", Environment.GetCommandLineArgs()[1]);
                }
                else
                {
                    conf.SetData("Updater", "EXEPARAM", "");
                }
                // MSIFILE is the package path built by GetWindowsInstallerFileName, and MSIGUID is
                // the product code that ExecuteClientUpdate checks the installed product against.
                conf.SetData("Updater", "MSIFILE", GetWindowsInstallerFileName());
                conf.SetData("Updater", "MSIGUID", FResMan.GetString("VersionConstant\\PRODUCT_CODE"));
                // Produces, for example, "ADDLOCAL=ALL ALLUSERS=2 RUNFROMTAXPREP=1 ISFRENCH=0
                // EFILE=&C:\Data\EFile& " followed by the extended properties, each of which
                // starts with its own space; values are delimited with & instead of quotes.
                conf.SetData("Updater", "MSIPARAM", aWindowsInstallerCommand + " ALLUSERS=2" + " RUNFROMTAXPREP=1" + " ISFRENCH=" + isFrench + " EFILE=&" + workspace + "& " + propertiesInstall);
                conf.SetData("Updater", "USERNAMEWnd", domain);
                conf.SetData("Updater", "DOMAINWnd", account);
                conf.SetData("Updater", "PASSWORDWnd", password);
                conf.SetData("Updater", "LocalAppPath", localAppPath);
                conf.SetData("Updater", "ServerAppPath", serverAppPath);
                conf.Save();

                // The updater file must be saved before NetworkInst.exe is launched, and the
                // restart exception is thrown only after the launch.
                NetWorkProvider.THENetworkProvider.DoSetShowEndDialog(false);
                TraceLog.Trace("TWindowsInstallerSupport.DoClienUpdate Run=", install);
                ProcessUtils.MELRILIXRun(install, false);
                TraceLog.Trace("TWindowsInstallerSupport.DoClienUpdate", "EWindowsInstallerRestart");
                throw new EWindowsInstallerRestart();
            }
        }

        /// <summary>
        /// Convenience overload that uses the default updater style sPrepClient.
        /// </summary>
        protected void DoClienUpdate(ICCHBasicSecurity aConf, String aWindowsInstallerCommand, bool bForceRunLocal)
        {
            this.DoClienUpdate(aConf, aWindowsInstallerCommand, bForceRunLocal, "sPrepClient");
        }

        /// <summary>
        /// Reads the LocalVersion value under HKLM at the current or previous registry namespace
        /// and returns false when the key is missing. Convert.ToBoolean turns a missing value into
        /// false, an integer 1 into true and a string "True" into true, but throws on a string such
        /// as "1". The key is closed in the finally block even when that conversion throws.
        /// </summary>
        public static bool IsRegistryLocalVersion(ICCHResMan aResMan, bool aPreviousVersion)
        {
            bool result = false;

            Microsoft.Win32.RegistryKey a_bkInstallerNamespaceKey = null;

            String localNamespaceRegistry;
            if(aPreviousVersion)
            {
            	localNamespaceRegistry = (string)aResMan.GetString("VersionConstant\\REGISTRY_NAME_SPACE_PREV");
            }
            else
            {
            	localNamespaceRegistry = (string)aResMan.GetString("VersionConstant\\REGISTRY_NAME_SPACE");
            }

            try
            {
                a_bkInstallerNamespaceKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(localNamespaceRegistry);

                if (a_bkInstallerNamespaceKey != null)
                {
                    result = System.Convert.ToBoolean(a_bkInstallerNamespaceKey.GetValue("LocalVersion"));
                }
            }
            finally
            {
                if (a_bkInstallerNamespaceKey != null)
                {
                    a_bkInstallerNamespaceKey.Close();
                }
            }

            TraceLog.Trace("TWindowsInstallerSupport.IsRegistryLocalVersion", "result = " + result);
            return result;
        }

        /// <summary>
        /// Shows the MSG662 text with a Yes/No box and returns true only when the user picks Yes.
        /// The message and title resources are looked up under the language prefix taken from
        /// FLanguage.
        /// </summary>
        public bool ExecuteClientUpdate_DisplayMSG662()
        {
            bool result = false;

            string sTmpMsg = FResMan.GetString(MELRILIXTypes.LangResNameToStr(FLanguage) + "\\Application\\Messages\\MSG662");
            string sTmpTitleMessageBox = FResMan.GetString(MELRILIXTypes.LangResNameToStr(FLanguage) + "\\Application\\MessageBoxTitle\\ApplicationName");

            result = System.Windows.Forms.MessageBox.Show(sTmpMsg, sTmpTitleMessageBox, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes;

            return result;
        }

        /// <summary>
        /// Apart from the updater case, it asks the user only when there was a previous install
        /// command and the product is installed; with no previous command or no installed product
        /// it returns true without asking.
        /// </summary>
        public bool ExecuteClientUpdate_CheckConfirmUpdate(String WindowsInstallerCommandOld, String WindowsInstallerGUID)
        {
            bool result = true;
            //===============
            //Si déclenché depuis l'Updater, Le MSG662 a déjà été affiché. (Donc pas besoin de demander, tout est Ok).
            if (Environment.GetCommandLineArgs().Length >= 2 && Environment.GetCommandLineArgs()[1].StartsWith("UNAME=", StringComparison.Ordinal))
            {
                TraceLog.Trace("TWindowsInstallerSupport.CheckConfirmUpdate", "Viens de l'updater = exit (pas MSG662)");
                return result;
            }

            if (WindowsInstallerCommandOld != "" && _IsProductInstalled(WindowsInstallerGUID))
            {
                result = ExecuteClientUpdate_DisplayMSG662();
            }

            return result;
        }

        /// <summary>
        /// Checks are made in order: a registry local version with the product installed throws
        /// EWindowsInstallerInvalidVersion; a version mismatch asks for confirmation and
        /// reinstalls; a changed command or a missing, misplaced or uninstalled setup runs
        /// DoClienUpdate. When none of these applies, the method returns and no update takes place.
        /// </summary>
        void IWindowsInstallerSupport.ExecuteClientUpdate(ICCHBasicSecurity aConf)
        {
            string sWindowsInstaller_GUID;

            string WindowsInstallerCommand = string.Empty;
            string WindowsInstallerCommandOld = string.Empty;

            sWindowsInstaller_GUID = FResMan.GetString("VersionConstant\\PRODUCT_CODE");

            aConf.GetData("User", "WindowsInstallerCommand", ref WindowsInstallerCommand);
            aConf.GetData("User", "WindowsInstallerCommandOld", ref WindowsInstallerCommandOld);

            string localAppPath;
            int CSIDLPATH_LOCALAPPDATA_VB6 = 28;
            ShellFolders.ShellGetFolderPath(CSIDLPATH_LOCALAPPDATA_VB6, out localAppPath);

            string Namespace = FResMan.GetString("VersionConstant\\DIRECTORY_NAME_SPACE");
            localAppPath = FileUtils.IncludeTrailingPathDelimiter(localAppPath) + Namespace + "\\";
            string localExePath = localAppPath + FResMan.GetString("VersionConstant\\PRODUCT_EXE_NAME");

            TraceLog.Trace("TWindowsInstallerSupport.ExecuteClientUpdate", WindowsInstallerCommand + " = " + WindowsInstallerCommandOld);

            //SI le fichier de Registry est sur la version Locale
            //SI l'application est installé donc installé en local
            //ALORS
            if (IsRegistryLocalVersion(FResMan, false) && _IsProductInstalled(sWindowsInstaller_GUID))
            {
                TraceLog.Trace("TWindowsInstallerSupport.ExecuteClientUpdate", "Version locale déjà installé.");
                NetWorkProvider.THENetworkProvider.DoSetShowEndDialog(false);
                throw new EWindowsInstallerInvalidVersion();
            }

            if (System.IO.Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]) != localAppPath && WindowsInstallerCommand == "ADDSOURCE=ALL")
            {
                //Dans ce cas ci, on supprime le fichier d'Organizedsecurity afin de recréer add toutes les properties (OfflineInstaller, etc...)
                String sOrganizedSecurity = localAppPath + "System.Installer.dat";
                if (System.IO.File.Exists(sOrganizedSecurity))
                {
                    TraceLog.Trace("TWindowsInstallerSupport.DoClienUpdate", "Delete %s", sOrganizedSecurity);
                    System.IO.File.Delete(sOrganizedSecurity);
                }
            }

            // These traces only record the package path, install location and versions; they do
            // not change which branch is taken.
            TraceLog.Trace("TWindowsInstallerSupport.ExecuteClientUpdate", "GetWindowsInstallerFileName=%s", GetWindowsInstallerFileName());
            TraceLog.Trace("TWindowsInstallerSupport.ExecuteClientUpdate", "GetInstallLocation=%s", GetInstallLocation(sWindowsInstaller_GUID));
            TraceLog.Trace("TWindowsInstallerSupport.ExecuteClientUpdate", "GetPackageVersion=%s GetInstalledVersion=%s", GetPackageVersion(GetWindowsInstallerFileName()), GetInstalledVersion(sWindowsInstaller_GUID));

            // A version mismatch is checked before any command change and always asks the user;
            // "Yes" reinstalls all features with REINSTALLMODE=vomus, while "No" throws
            // EWindowsInstallerHalt.
            if (_IsProductInstalled(sWindowsInstaller_GUID) && GetWindowsInstallerPackageVersion(GetWindowsInstallerFileName()) != GetInstalledVersion(sWindowsInstaller_GUID))
            {
                TraceLog.Trace("TWindowsInstallerSupport.ExecuteClientUpdate", "REINSTALLMODE=vomus REINSTALL=ALL: Before call DoClienUpdate...");

                if (ExecuteClientUpdate_DisplayMSG662())
                {
                    // DoClienUpdate throws EWindowsInstallerRestart, so execution does not
                    // continue past this call.
                    this.DoClienUpdate(aConf, "REINSTALLMODE=vomus REINSTALL=ALL", false);
                }
                else
                {
                    TraceLog.Trace("TWindowsInstallerSupport.ExecuteClientUpdate", TWindowsInstallerSupport.ExceptionMSG_NotUpToDate);
                    NetWorkProvider.THENetworkProvider.DoSetShowEndDialog(false);
                    throw new EWindowsInstallerHalt();
                }
            }
            else if
            (
            (WindowsInstallerCommand != WindowsInstallerCommandOld || !_IsProductInstalled(sWindowsInstaller_GUID)) ||
            //Re-copie local de l'update si l'afn de l'update local est manquant
                (WindowsInstallerCommand == "ADDLOCAL=ALL" && !System.IO.File.Exists(localExePath)) ||
            //Le poste a été mis a jour localement alors que l'exe n'est pas local.
            //fait par le 2ndposte
                (WindowsInstallerCommand == "ADDSOURCE=ALL" && System.IO.File.Exists(localExePath))
            )
            {
                // Reached, for example, when the old command was "ADDSOURCE=ALL" and the new one
                // is "ADDLOCAL=ALL", because the first clause is then true.
                TraceLog.Trace("TWindowsInstallerSupport.ExecuteClientUpdate", "NetworkAdvanced: Before call DoClienUpdate...");
                // IsNetworkAdvanced defaults to true; in that mode the user may be asked to
                // confirm, while the regular mode runs the update without asking.
                if (this.FConfig.AsBoolean("Application", "IsNetworkAdvanced", true))
                {
                    if (this.ExecuteClientUpdate_CheckConfirmUpdate(WindowsInstallerCommandOld, sWindowsInstaller_GUID))
                    {
                        this.DoClienUpdate(aConf, WindowsInstallerCommand, false);
                    }
                    else
                    {
                        TraceLog.Trace("TWindowsInstallerSupport.ExecuteClientUpdate", TWindowsInstallerSupport.ExceptionMSG_NotUpToDate);
                        NetWorkProvider.THENetworkProvider.DoSetShowEndDialog(false);
                        throw new EWindowsInstallerHalt();
                    }
                }
                else
                {
                    TraceLog.Trace("TWindowsInstallerSupport.ExecuteClientUpdate", "NetworkRegular: Before call DoClienUpdate...");
                    this.DoClienUpdate(aConf, WindowsInstallerCommand, false);
                }
            }
        }

        /// <summary>
        /// Server updates are a no-op in this class.
        /// </summary>
        void IWindowsInstallerSupport.ExecuteServerUpdate(ICCHBasicSecurity aConf)
        {
        }

        /// <summary>
        /// Goes three folders up from the network provider path and appends the package name; for a
        /// provider path of X:\Root\A\B\C\ the result is X:\Root\ followed by the package name,
        /// normalized by GetFullPath and then expanded as a UNC name.
        /// </summary>
        protected String GetWindowsInstallerFileName()
        {
            string result;
            string sFullPathMSI;

            sFullPathMSI = NetWorkProvider.THENetworkProvider.GetPath() + @"..\..\..\" + FResMan.GetString("VersionConstant\\WINDOWS_INSTALLER_PACKAGE");
            sFullPathMSI = Path.GetFullPath(sFullPathMSI);
            result = FileUtils.MELRILIXExpandUNCFileName(sFullPathMSI);
            TraceLog.Trace("TWindowsInstallerSupport.GetWindowsInstallerFileName", "result=%s", new object[] { result });

            return result;
        }

        /// <summary>
        /// Must be called before any other instance member, since those members read these three
        /// fields.
        /// </summary>
        public void Initialize(ICCHConfiguration aUnderConstructionConfiguration, ICCHResMan aRessourceManager, eLanguage aLanguage)
        {
            FConfig = aUnderConstructionConfiguration;
            FResMan = aRessourceManager;
            FLanguage = aLanguage;
        }

        /// <summary>
        /// Writes the value, and the enum member name such as "ptPath", under the same key in the
        /// two sections, and calls SetKeyEnable(false) on both. The type is stored by name so that
        /// GetMSIExtendedProperties can read it back with Enum.TryParse.
        /// </summary>
        public void AddMSIExtendedProperty(ICCHOrganizedSecurity AOrganizedSecurity, string AProperty, string AValue, TCCHMSIPropertyType AType)
        {
            AOrganizedSecurity.SetData(MSI_PROPERTIES_SECTION, AProperty, AValue);
            AOrganizedSecurity.SetKeyEnable(MSI_PROPERTIES_SECTION, AProperty, false);
            string lPropertyType = AType.GetType().GetEnumName(AType);
            AOrganizedSecurity.SetData(MSI_PROPERTIESTYPE_SECTION, AProperty, lPropertyType);
            AOrganizedSecurity.SetKeyEnable(MSI_PROPERTIESTYPE_SECTION, AProperty, false);
        }

        /// <summary>
        /// An empty property name is ignored; otherwise the key is removed from both the value
        /// section and the type section.
        /// </summary>
        public void RemoveMSIExtendedProperty(ICCHOrganizedSecurity AOrganizedSecurity, string AProperty)
        {
            if (AProperty != "")
            {
                AOrganizedSecurity.RemoveKey(MSI_PROPERTIES_SECTION, AProperty);
                AOrganizedSecurity.RemoveKey(MSI_PROPERTIESTYPE_SECTION, AProperty);
            }
        }

        /// <summary>
        /// Builds one " KEY=&amp;value&amp;" fragment per key in the value section. ptPath values
        /// are shell-expanded and UNC-expanded; ptRefKey values name another "Section.Key" whose
        /// value is used; ptRefKeyPath does both steps, and other types pass the value through
        /// unchanged. For example, INSTALLDIR of type ptRefKey with the value "Paths.Data", where
        /// Paths.Data is D:\x, yields " INSTALLDIR=&amp;D:\x&amp;". Any error outside the
        /// per-property handling returns an empty string unless it is rethrown.
        /// </summary>
        public string GetMSIExtendedProperties(ICCHOrganizedSecurity AOrganizedSecurity)
        {
            string result = "";

            try
            {
                string lsValue;
                List<string> lKeys = new List<string>();

                lsValue = "";
                GetSectionKeys(AOrganizedSecurity, MSI_PROPERTIES_SECTION, lKeys);

                for (int i = 0; i < lKeys.Count; i++)
                {
                    // Empty key names produce no fragment.
                    if (lKeys[i] != "")
                    {
                        string lProperty = "";
                        string lPropertyType = "";
                        AOrganizedSecurity.GetData(MSI_PROPERTIES_SECTION, lKeys[i], ref lProperty);
                        AOrganizedSecurity.GetData(MSI_PROPERTIESTYPE_SECTION, lKeys[i], ref lPropertyType);
                        // A property whose type entry is missing or unknown, such as a removed
                        // one, is skipped.
                        if (!Enum.TryParse(lPropertyType, out TCCHMSIPropertyType lTypePropertyType))
                            continue;

                        // A conversion error blanks the value, but the key is still emitted as "
                        // KEY=&&" unless the exception is rethrown.
                        try
                        {
                            switch (lTypePropertyType)
                            {
                                case TCCHMSIPropertyType.ptPath:
                                    {
                                        lProperty = FileUtils.MELRILIXExpandUNCFileName(TCCHVIOs.ExpandShellPath(lProperty));
                                        break;
                                    }
                                case TCCHMSIPropertyType.ptRefKey:
                                    {
                                        lProperty = GetValueFromSectionKeyName(AOrganizedSecurity, lProperty);
                                        break;
                                    }
                                case TCCHMSIPropertyType.ptRefKeyPath:
                                    {
                                        lProperty = FileUtils.MELRILIXExpandUNCFileName(TCCHVIOs.ExpandShellPath(GetValueFromSectionKeyName(AOrganizedSecurity, lProperty)));
                                        break;
                                    }
                            }

                        }
                        catch (System.Exception ConversionEx)
                        {
                            TraceLog.Trace("TWindowsInstallerSupport.GetMSIExtendedProperties", "Property conversion error: " + lKeys[i] + "=" + lProperty + " (type = " + lPropertyType + ")");
                            lProperty = "";
                            if (MELRILIXException.MELRILIXShouldReRaise(ConversionEx)) throw;
                        }

                        // Each fragment starts with a space, so the finished string also starts
                        // with one when at least one key was emitted.
                        lsValue = string.Format("{0} {1}=&{2}&", lsValue, lKeys[i], lProperty);
                    }
                }
                result = lsValue;

            }
            catch (Exception Ex)
            {
                result = "";
                if (MELRILIXException.MELRILIXShouldReRaise(Ex)) throw;
            }

            return result;
        }

        /// <summary>
        /// Property list keys have the form "Section.Key"; entries with no dot or more than one
        /// dot, such as "A.B.C", are skipped. The list is cleared first, and matching keys are
        /// added once each, in the order first seen.
        /// </summary>
        private void GetSectionKeys(ICCHOrganizedSecurity AOrganizedSecurity, string ASectionName, List<string> AKeyStrings)
        {
            AKeyStrings.Clear();

            using (ICCHHashIterator<TCCHNewProperties> lProperties = AOrganizedSecurity.PropertyList.GetIterator())
            {
                string lPropertyKey;

                while (lProperties.GetNextItem(out lPropertyKey))
                {
                    string[] lSectionKeySplit = lPropertyKey.Split('.');

                    if (lSectionKeySplit.Length == 2)
                    {
                        string lSection;
                        string lKey;

                        lSection = lSectionKeySplit[0];
                        lKey = lSectionKeySplit[1];

                        if (ASectionName == lSection)
                        {
                            if (AKeyStrings.IndexOf(lKey) < 0)
                            {
                                AKeyStrings.Add(lKey);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a "Section.Key" reference to its stored value; any name without exactly one dot
        /// returns an empty string without a lookup.
        /// </summary>
        private string GetValueFromSectionKeyName(ICCHOrganizedSecurity AOrganizedSecurity, string ASectionKeyName)
        {
            string result = "";
            string[] lPropertyRef = ASectionKeyName.Split('.');

            if (lPropertyRef.Length == 2)
            {
                AOrganizedSecurity.GetData(lPropertyRef[0], lPropertyRef[1], ref result);
            }
            return result;
        }

    }
}
