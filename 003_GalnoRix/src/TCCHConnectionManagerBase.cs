/*
 * Loads a user security configuration. Execute builds a TCCHSecurConfiguration for the stored
 * namespace and resource manager, hooks this object's protected methods in as its callbacks, then
 * calls Load. The callbacks report problems by writing FLastError. Execute resets that field to
 * avOK first, derives its result from it afterwards, and GetLastError exposes it. Workspace paths
 * come from connection objects made by ConnectionManagerBase's shared factory, chosen by Fmode;
 * the remaining helpers create empty files or write a resource stream to disk through an
 * encrypting wrapper.
 */
using System.IO;
using System.Diagnostics;

namespace GalnoRix {
    public class TCCHConnectionManagerBase {

        /// <summary>
        /// Set only by the four-argument constructor, to sUserNoUI; the parameterless constructor
        /// leaves the enum's default value.
        /// </summary>
        protected enumSecurityModeManager Fmode;
        protected enumAccountValidation FLastError;
        protected eLanguage FCurrentLanguage;
        protected enumProfileType FProfilType;

        protected bool FUseNameSpaceInstallerData;

        protected ICCHSecurConfiguration FConfig = null;

        public ICCHSecurConfiguration Configuration {
            get { return FConfig; }
            }

        protected ICCHResMan FResMan = null;
        protected string FUserName = string.Empty;
        protected string FNameSpace = string.Empty;

        public ICCHResMan RessourceManager {
            set { FResMan = value; }
            get { return FResMan; }
            }

        public eLanguage CurrentLanguage {
            set { FCurrentLanguage = value; }
            get { return FCurrentLanguage; }
            }


        public TCCHConnectionManagerBase() { }

        /// <summary>
        /// Defaults to a network profile without installer data. The mode is fixed to sUserNoUI, so
        /// InternalOnGetWorkspacePath takes its non-UI branch unless a subclass changes Fmode.
        /// </summary>
        public TCCHConnectionManagerBase(string aNameSpace, ICCHResMan aResMan, enumProfileType aProfilType = enumProfileType.pNetwork, bool aUseNameSpaceInstallerData=false) {
            Fmode = enumSecurityModeManager.sUserNoUI;
            FResMan = aResMan;
            FNameSpace = aNameSpace;
            FProfilType = aProfilType;
            FUseNameSpaceInstallerData = aUseNameSpaceInstallerData;
            }



        /// <summary>
        /// The profile-load callback ignores the incoming values and reports the constructor's
        /// profile type with a fixed user name.
        /// </summary>
        private void InternalProfilLoad(ref enumProfileType aProfileType, ref string aUserName) {
            aProfileType = FProfilType;
            aUserName = "Dummy";
            }

        /// <summary>
        /// Missing-file callback. Only a missing ftMELRILIXSystem file sets __break; missing
        /// network preferences or user files are recorded as avIniNotThere, which makes Execute
        /// return false once Load finishes.
        /// </summary>
        protected void FilenotFound(object Sender, enumFileType aFileType, ref string aFile, ref bool __break) {
            // Any other file type leaves FLastError unchanged and __break false.
            __break = false;
            if (aFileType == enumFileType.ftMELRILIXSystem) {
                __break = true;
                }
            if (aFileType == enumFileType.ftNetworkPreferences || aFileType == enumFileType.ftUser) {
                FLastError = enumAccountValidation.avIniNotThere;
                }
            }

        public virtual bool Execute() {
            TraceLog.DeepTrace("LoginManager.pas", "Starts executing Connection Manager Base");
            bool ret;

            ret = true;
            // The reset ensures that only errors raised during this Load make Execute return
            // false.
            FLastError = enumAccountValidation.avOK;
            TCCHSecurConfiguration Config = new TCCHSecurConfiguration(enumSecurityModeManager.sUser, enumLevelType.ltUserConfiguration, FNameSpace, FResMan) {
                UnlockCodeAccessor = null
            };
            // Assigned before Load, so Configuration exposes the object even if Load fails.
            FConfig = Config;
            // The callbacks are set before Load, so any call Load makes to them reaches this
            // object.
            Config.OnFileNotFound = new FileNotFoundDelegate(FilenotFound);
            Config.OnProfileLoad = new ProfilLoadDelegate(InternalProfilLoad);
            Config.OnWorkspaceNotFound = new OnWorkspaceNotFoundDelegate(InternalOnWorkspaceNotFound);
            Config.OnGetWorkspacePath = new OnGetWorkspacePath(InternalOnGetWorkspacePath);
            Config.CompleteLoad = false;

            Config.UseNameSpaceInstallerData = FUseNameSpaceInstallerData;
            Config.UseNameSpaceInstallerData = FUseNameSpaceInstallerData;

            TraceLog.DeepTrace("LoginManager.pas", "Before loading login manager");
            Config.Load();
            TraceLog.DeepTrace("LoginManager.pas", "After loading login manager");

            if (FLastError != enumAccountValidation.avOK) {
                ret = false;
                }
            TraceLog.DeepTrace("LoginManager.pas", "Ends executing login manager");
            return ret;
            }

        protected eLanguage GetLanguage(string UserName) {
            return eLanguage.lEnglish;
            }


        public enumAccountValidation GetLastError() {
            return FLastError;
            }

        /// <summary>
        /// Returns false without touching FLastError if the mode is not sUser or sUserNoUI, or if
        /// the created object is not an ICCHWorkspaceConnection. Only a false answer from
        /// GetCurrentWorkspacePath records avCancel, which then makes Execute fail.
        /// </summary>
        protected virtual bool InternalOnGetWorkspacePath(ICCHBasicSecurity workspaceData, ICCHWorkspaceInfo paramWorkspace) {
            bool ret = false;
            object Intf = null;

            if (Fmode == enumSecurityModeManager.sUser) {
                Intf = ConnectionManagerBase.TheWorkSpaceConnectionFactory.CreateInstance("TCCHWorkspaceConnectionUI");
                }
            else if (Fmode == enumSecurityModeManager.sUserNoUI) {
                Intf = ConnectionManagerBase.TheWorkSpaceConnectionFactory.CreateInstance("TCCHWorkspaceConnection");
                }
            else {
                return ret;
                }

            if (Intf != null && (Intf as ICCHWorkspaceConnection) != null) {
                ICCHWorkspaceConnection Conn = Intf as ICCHWorkspaceConnection;
                ret = Conn.GetCurrentWorkspacePath(workspaceData, paramWorkspace);
                if (!ret) {
                    FLastError = enumAccountValidation.avCancel;
                    }
                }
            return ret;
            }

        /// <summary>
        /// No-op hook for subclasses; the one-argument overload forwards here with aForceCreation
        /// false.
        /// </summary>
        protected virtual void InternalOnWorkspaceNotFound(ICCHWorkspaceInfo workspaceinfo, bool aForceCreation) { }

        protected virtual void InternalOnWorkspaceNotFound(ICCHWorkspaceInfo workspaceinfo) {
            InternalOnWorkspaceNotFound(workspaceinfo, false);
            }

        /// <summary>
        /// An empty path is skipped. CreateDirectory also succeeds when the folder exists, and
        /// File.Create makes the file, or empties an existing one, then closes it at once.
        /// </summary>
        protected void CreateLocalPreferencesFile(ref string aPath) {
            if (aPath != "") {
                if (System.IO.Directory.CreateDirectory(Path.GetDirectoryName(aPath)).Exists) {
                    File.Create(aPath).Close();
                    TraceLog.Trace("CreateLocalPreferencesFile", "Create Local Prefeference File : " + aPath);
                    }
                }

            }

        protected void CreateNetworkPreferencesFile(ref string aPath) {
            if (aPath != "") {
                if (System.IO.Directory.CreateDirectory(Path.GetDirectoryName(aPath)).Exists) {
                    File.Create(aPath).Close();
                    TraceLog.Trace("CreateNetworkPreferencesFile", "Create Network Prefeference File : " + aPath);
                    }
                }

            }

        /// <summary>
        /// Reads the stream named by COMPOUND_PREFIX plus the software suffix from the resource
        /// manager and writes it to aPath. A null stream makes DumpFile skip the copy.
        /// </summary>
        protected void ExtractSytemFile(ref string aPath) {
            TCCHVIOs VIO;

            if (aPath != "") {
                if (System.IO.Directory.CreateDirectory(Path.GetDirectoryName(aPath)).Exists) {
                    // Recupération du fichier
                    VIO = FResMan.GetStream(ConnectionManagerBase.COMPOUND_PREFIX + ConnectionManagerBase.COMPOUND_SOFTWARE_SUFIX);
                    DumpFile(VIO, ref aPath);
                    }
                }
            }

        /// <summary>
        /// Creates an empty file at aPath and logs it under the local-preferences tag; no resource
        /// stream is read.
        /// </summary>
        protected void ExtractApplicationSystemFile(ref string aPath) {
            if (aPath != "") {
                if (System.IO.Directory.CreateDirectory(Path.GetDirectoryName(aPath)).Exists) {
                    File.Create(aPath).Close();
                    TraceLog.Trace("CreateLocalPreferencesFile", "Create Local Prefeference File : " + aPath);
                    }
                }


            }

        /// <summary>
        /// Both positions are reset to 0 so the copy covers the whole source, Size bytes. The
        /// finally block closes the encrypting wrapper before the file stream it writes into, even
        /// when the copy throws.
        /// </summary>
        protected void DumpFile(TCCHVIOs aVios, ref string aPath) {
            TCCHFileStream File;
            TCCHEncryptedVIOs aEncryptedVIOs;


            TraceLog.Trace("DumpFile", aPath);
            File = new TCCHFileStream(aPath, TFileMode.fmCreate);
            aEncryptedVIOs = new TCCHEncryptedVIOs(File, TFileMode.fmCreate, false, true);

            try {
                if (aVios != null) {
                    aEncryptedVIOs.Seek(0, System.IO.SeekOrigin.Begin);
                    aVios.Seek(0, System.IO.SeekOrigin.Begin);
                    aEncryptedVIOs.CopyFrom(aVios, aVios.Size);
                    }
                }
            finally {
                aEncryptedVIOs.Close();
                File.Close();
                }
            File = null;
            aVios = null;
            aEncryptedVIOs = null;
            }

        }
    }
