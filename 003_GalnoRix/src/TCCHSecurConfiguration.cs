/*
 * Builds a layered configuration from a chain of security data files and exposes it through many
 * interfaces. Load picks files by security mode and profile and appends one layer per file to
 * FOrdonedList. The first layer also records the paths of the files loaded after it. Host
 * callbacks can redirect missing files, pick the profile and user name, resolve the workspace path
 * or stop loading through FBreak. Most interface members pass straight through to helper objects
 * built in the constructors, to the group access created by Load, or to FNetAdminConfig, which
 * Load sets to its last layer in network and local modes.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;

using ShineOn.Rtl;
using MelrilixFramework;

using MelrilixNative;

namespace GalnoRix
{
	public class TCCHSecurConfiguration : TCCHSecurConfigurationBase, ICCHConfiguration, ICCHConfigurationModifier, ICCHConfigurationReader, ICCHSecurConfiguration, ICCHSecurConfigurationHelper, ICCHGroupAccess, ICCHGroupAccessUtils, ICCHOrganizedSecurity, ICCHBasicSecurity, ICCHWorkspace, ICCHUriHelper, ICCHPropertiesListener, ICCHListener
	{
		/// <summary>
		/// Created only inside Load, on the user-mode IsNetwork path and only when CompleteLoad is
		/// set. Until then it is null, so the ICCHGroupAccess members further down need a completed
		/// Load first.
		/// </summary>
		private ICCHGroupAccess FGroupAccess = null;
		/// <summary>
		/// The same object as FGroupAccess, seen through ICCHGroupAccessUtils. The 'as' cast leaves
		/// it null if that object does not implement the interface.
		/// </summary>
		private ICCHGroupAccessUtils FGroupAccessUtils = null;
		/// <summary>
		/// Built in both constructors. Supplies the most-recently-used language that Load writes
		/// into General/DefaultLanguage and that InternalGetWorkspacePath turns into the workspace
		/// language.
		/// </summary>
		private ICCHLanguageHelper FLanguageHelper = null;
		/// <summary>
		/// Built in both constructors and registered as a properties listener on the General
		/// section. AsPath and SetPath ask it for the URI type before storing or returning paths.
		/// </summary>
		private ICCHUriHelper FUriHelper = null;
		/// <summary>
		/// Fixed at construction and copied by the copy constructor. Load reads it to decide which
		/// files become layers and whether change events are wired to FireKey and FireSection.
		/// </summary>
		private enumSecurityModeManager FMode;
		/// <summary>
		/// Starts as pUnknow. Load keeps calling DoProfileLoad until the handler replaces that
		/// value, then uses it to choose between the network and local data files.
		/// </summary>
		private enumProfileType FProfil;
		/// <summary>
		/// Required whenever a profile file is loaded. Without it DoProfileLoad throws instead of
		/// returning.
		/// </summary>
		private ProfilLoadDelegate FOnProfileLoad = null;
		private OnWorkspaceNotFoundDelegate FOnWorkspaceNotFound = null;
		private OnGetWorkspacePath FOnGetWorkspacePath = null;
		/// <summary>
		/// Starts as the text of Environment.TickCount. The profile handler receives it by ref and
		/// may replace it. Load then stores it as Application/Username unless IsNetworkRegular is
		/// set.
		/// </summary>
		private string FUserName = String.Empty;
        /// <summary>
        /// Points at the last layer added in sNetwork or sLocal mode, by Load or by the copy
        /// constructor. The ICCHOrganizedSecurity and ICCHBasicSecurity members forward to it, so
        /// they depend on one of those modes.
        /// </summary>
        private ICCHOrganizedSecurity FNetAdminConfig = null;

		/// <summary>
		/// Assigned by InternalGetWorkspacePath. The copy constructor shares the same instance
		/// rather than building a new one.
		/// </summary>
		private ICCHWorkspaceInfo FWorkspaceInfo = null;

		/// <summary>
		/// Created in each constructor with this object as its owner. The ICCHWorkspace members and
		/// FillUserList forward to it.
		/// </summary>
		private ICCHWorkspace FWorkspace = null;
		
        //=[ Properties ]===========================================================

		public ICCHWorkspaceInfo WorkspaceInfo
		{ get { return FWorkspaceInfo; } set { FWorkspaceInfo = value; } }

        /// <summary>
        /// Null until Load has created the group access object.
        /// </summary>
        public ICCHGroupAccess GroupAccess
        { get { return FGroupAccess; } }

        public ICCHGroupAccessUtils GroupAccessUtils
        { get { return FGroupAccessUtils; } }

        protected ICCHWorkspace Workspace
        { get { return FWorkspace; } }

        public ProfilLoadDelegate OnProfileLoad
        { get { return FOnProfileLoad; } set { FOnProfileLoad = value; } }

        public OnGetWorkspacePath OnGetWorkspacePath
        { get { return FOnGetWorkspacePath; } set { FOnGetWorkspacePath = value; } }

        public OnWorkspaceNotFoundDelegate OnWorkspaceNotFound
        { get { return FOnWorkspaceNotFound; } set { FOnWorkspaceNotFound = value; } }

        /// <summary>
        /// Null outside the sNetwork and sLocal modes.
        /// </summary>
        public ICCHOrganizedSecurity NetAdminConfig
        { get { return FNetAdminConfig; } }

        public ICCHUriHelper UriHelper
        { get { return FUriHelper; } }

        //=[ Overrides ]============================================================

        /// <summary>
        /// Clone this object like an ICCHSecurConfiguration. Do Not assign events.
        /// </summary>
        public override ICCHSecurConfiguration CloneEx()
        {
            ICCHSecurConfiguration vResult;

            // The copy constructor sets none of this class's delegate fields, so the clone has no
            // profile, workspace-path or workspace-not-found handlers of its own.
            TCCHSecurConfiguration vNewObject = new TCCHSecurConfiguration(this);
            vResult = vNewObject;

            return vResult;
        }


        /// <summary>
        /// Clones the object and also hands the clone the workspace-not-found and file-not-found
        /// handlers. It then writes each of this instance's layer references into the clone's list
        /// by index, so both objects refer to the same layer objects. The clone's list must already
        /// hold at least as many entries, because indexed assignment cannot grow it.
        /// </summary>
        protected override ICCHSecurConfiguration InternalCloneEvents()
        {
            ICCHSecurConfiguration vResult = null;
            int i;

            TCCHSecurConfiguration vNewObject = new TCCHSecurConfiguration(this);
            if (vNewObject != null)
            {
                vNewObject.FOnWorkspaceNotFound = FOnWorkspaceNotFound;
                vNewObject.FOnFileNotFound = FOnFileNotFound;

                vResult = vNewObject;

                // Overwrites slot by slot instead of adding. With three layers here, slots 0 to 2
                // of the clone end up holding this object's three layer instances.
                for (i = 0; i < FOrdonedList.Count; ++i)
                {
                    vNewObject.FOrdonedList[i] = FOrdonedList[i];
                }
            }

            return vResult;
        }

        //=[ Constructor/Destructor ]===============================================

        public TCCHSecurConfiguration(enumSecurityModeManager aSecurMode, enumLevelType aLevelType, string aNameSpace, ICCHResMan aResMan)
            : base(aNameSpace, aResMan)
        {
            // Sets the mode and level, then builds the helpers that later steps need.
            // FLanguageHelper and FUriHelper must exist before Load runs, because Load calls both.
            FMode = aSecurMode;
            FProfil = enumProfileType.pUnknow;
            // The tick count gives a non-empty initial user name. DoProfileLoad can overwrite it
            // through its ref parameter.
            FUserName = System.Environment.TickCount.ToString();
            FLevelType = aLevelType;

            FStringList = new TStringList();
            FLanguageHelper = new TCCHLanguageHelper(this,FResMan);
            FUriHelper = new TCCHUriHelper(this);

            // The workspace helper receives this object, so workspace operations work against this
            // configuration.
            FWorkspace = new TCCHWorkSpace(this);
        }

        /// <summary>
        /// Builds new helpers bound to the new instance, but shares the WorkspaceInfo reference and
        /// relies on the base copy for the layer list.
        /// </summary>
        public TCCHSecurConfiguration(TCCHSecurConfiguration aSecurConfig)
            : base(aSecurConfig)
        {
            FMode = aSecurConfig.FMode;
            FUserName = aSecurConfig.FUserName;
            FLanguageHelper = new TCCHLanguageHelper(this,FResMan);
            FUriHelper = new TCCHUriHelper(this);
            FWorkspace = new TCCHWorkSpace(this);

            WorkspaceInfo = aSecurConfig.WorkspaceInfo;
                         
            // Mirrors the end of Load, where Network.dat or Local.dat is appended last in these
            // modes. The copied list must therefore be non-empty, and its last entry is taken as
            // the admin layer.
            if (FMode == enumSecurityModeManager.sNetwork || FMode == enumSecurityModeManager.sLocal)
            {
                ICCHBasicSecurity vBasicSecurity = FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity;
                FNetAdminConfig = vBasicSecurity as ICCHOrganizedSecurity;
            }

            // Same registration Load performs at its end, so a copied configuration also forwards
            // General-section changes to its URI helper.
            InsertPropertiesListener(FUriHelper, "General");
        }

        /// <summary>
        /// Runs on the garbage collector's finalizer thread. It undoes the General-section
        /// registration made in the constructor or in Load, then drops helper references.
        /// </summary>
        ~TCCHSecurConfiguration()
        {
            RemovePropertiesListener(FUriHelper, "General");

            FUriHelper = null;
            FGroupAccess = null;
            FGroupAccessUtils = null;
            FLanguageHelper = null;
        }
        
        //=[ Protected Internal Methods ]========================================================

        public void DoWorkspaceNotFound(ICCHWorkspaceInfo workspaceinfo, bool aforceCreation)
        {
            // Invokes the handler through the public property, which returns the same field just
            // tested.
            if (FOnWorkspaceNotFound != null)
            {
                OnWorkspaceNotFound(workspaceinfo, aforceCreation);
            }
            else
            {               
                // Debug.Assert only reports in debug builds. In release builds the call returns
                // silently and the caller goes on with the workspace data unchanged.
                Debug.Assert(false, "workspace not found non implemented");
            }
        }

        protected void DoWorkspaceNotFound(ICCHWorkspaceInfo workspaceinfo)
        {
            // InternalGetWorkspacePath uses this overload, so creation is never forced from that
            // path.
            DoWorkspaceNotFound(workspaceinfo, false);
        }

        /// <summary>
        /// The caller's profile variable and FUserName both go to the handler by ref, so a single
        /// call can set both.
        /// </summary>
        protected void DoProfileLoad(ref enumProfileType aProfileType)
        {
            if (FOnProfileLoad != null)
            {
                OnProfileLoad(ref aProfileType, ref FUserName);
            }
            else
            {
                // Load calls this in a loop while the profile is pUnknow. A registered handler
                // must eventually set a known profile, or the loop does not end.
                throw new ESecurityConfigurationNoProfile("No profile selected");
            }
        }

        //=[ Protected Methods ]========================================================

        protected bool InternalGetWorkspacePath(ICCHWorkspaceInfo paramWorkspace, out string workspacePath)
        {
            // Stores the caller's workspace object and marks this configuration as its temporary
            // owner. The finally block clears TempWorkspace again, even when a step throws.
            WorkspaceInfo = paramWorkspace;
	        WorkspaceInfo.TempWorkspace = this;
            bool vResult;
            
	        try
	        {
        		string vWshDir, vWshPath;
                string vLng;

                // Reads General/DefaultLanguage, defaulting to "0", and passes it through the MRU
                // helper. Convert.ToInt32 throws FormatException when the result is not numeric
                // text, and that exception leaves this method.
                vLng = AsString("General", "DefaultLanguage", "0");
                WorkspaceInfo.Language = (eLanguage)Convert.ToInt32(FLanguageHelper.GetMRULanguage(vLng));

                // The not-found handler is always called, whether or not the workspace file
                // exists. The directory and path are read only after it returns, so values the
                // handler changes are the ones used.
                DoWorkspaceNotFound(paramWorkspace);

                vWshDir = paramWorkspace.WorkspaceDir;
                vWshPath = paramWorkspace.WorkspacePath;

                // Defaults: a false result and the workspace's DefaultPath. They are returned
                // unchanged when the file is missing or no path handler is registered.
                vResult = false;
                workspacePath = WorkspaceInfo.DefaultPath;

                // Every call appends a new TCCHOrganizedSecurity layer named Workspace.dat. The
                // file's existence only decides how that layer is initialized.
                FOrdonedList.Add(new TCCHOrganizedSecurity());
                (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "Workspace.dat";

                if (File.Exists(vWshPath))
                {
                    (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vWshPath);
                    (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();

                    // The result can only become true when a path handler is registered. The
                    // handler then decides, from the just-loaded layer, whether a workspace was
                    // resolved.
                    vResult = (FOnGetWorkspacePath != null);
                    if (vResult)
                    {
                        vResult = OnGetWorkspacePath(FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity, paramWorkspace);

                        WorkspaceInfo = paramWorkspace;
                        // Example: the handler returns true and leaves WorkspaceName as "Team".
                        // The name is kept and the returned path becomes CurrentWorkspacePath. If
                        // the handler returns false, or the name is empty, the name is cleared and
                        // the path stays DefaultPath.
                        if (!vResult || WorkspaceInfo.WorkspaceName == "")   // if WorkspaceName is not empty in workspace.dat, we should keep it to be in the same workspace ligne during all application lifetype
                        {
                            WorkspaceInfo.WorkspaceName = "";
                        }
                        else
                        {
                            workspacePath = WorkspaceInfo.CurrentWorkspacePath;
                        }
                    }
                }
                else
                {
                    (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize("");
                }
  
	        }
	        finally
	        {
		        // Runs on both normal and exceptional exit, so TempWorkspace never outlives this
		        // call.
		        WorkspaceInfo.TempWorkspace = null;
	        }

            return vResult;
        }

        /// <summary>
        /// Looks up ProductInstallLocation under
        /// HKEY_LOCAL_MACHINE\SOFTWARE\&lt;namespace&gt;\Factory.Run. A missing key or value makes
        /// Registry.GetValue return null, giving false.
        /// </summary>
        protected bool GetApplicationPathByNameSpace(out string ApplicationPath, string ANameSpace)
        {
            bool vResult = false;
            ApplicationPath = "";

            try
            {
                    // The cast to string throws for a non-string registry value. The catch below
                    // turns that, and any registry access error, into a false result with an empty
                    // path.
                    string vTemp = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\" + ANameSpace + "\\Factory.Run", "ProductInstallLocation", null);                    
                    if (vTemp != null)
                    {
                        ApplicationPath = vTemp;
                        vResult = true;
                    }
            }
            catch
            {
                vResult = false;
            }

            return vResult;
        }

        /// <summary>
        /// Appends layers in a fixed order. The system software file comes first, followed by
        /// installer data and product activation, then the profile, data and preferences layers for
        /// user modes, and finally Network.dat or Local.dat for the network and local modes. Each
        /// missing file first goes to DoFileNotFound, and a set FBreak makes Load return early,
        /// keeping the layers already added.
        /// </summary>
        public override void Load()
        {
            string vSystemDir, vUserDir;
            string vFilePath=String.Empty;
            string vApplicationPath = String.Empty;
            string vUnlockCode = String.Empty;
            string vBootStrap = String.Empty;
            string vSerialNumber = String.Empty;
            ICCHWorkspaceInfo vWorkspace;
            string vDir2=String.Empty;

            // The system directory is joined to file names with plain concatenation below, so it
            // must already end with a path separator.
            CreateDirectoryIfNecessary(out vSystemDir, out vUserDir);

            // «System.Software.dat»
            vFilePath = vSystemDir + "System.Software.dat";

            // The handler may change vFilePath. FBreak is the only way to stop before any layer
            // exists.
            if (!File.Exists(vFilePath))
            {
                DoFileNotFound(enumFileType.ftMELRILIXSystem, ref vFilePath);
                if (FBreak)
                {
                    return;
                }
            }

            // An empty path from the handler skips the system layer. Every later FOrdonedList[0]
            // access assumes that layer exists. The layer is initialized from, and records, the
            // path the handler returned.
            if (vFilePath != "")
            {
                // Once this branch has run, this layer is FOrdonedList[0]. Later steps write the
                // paths of other loaded files into its ConfigurationFiles section.
                FOrdonedList.Add(new TCCHSystemSecurity());                      
                (FOrdonedList[FOrdonedList.Count-1] as ICCHBasicSecurity).ObjectName="System.Software.dat";               
                (FOrdonedList[FOrdonedList.Count-1] as ICCHBasicSecurity).Initialize(vFilePath);               
                (FOrdonedList[FOrdonedList.Count-1] as ICCHBasicSecurity).Load();

                (FOrdonedList[0] as ICCHBasicSecurity).SetData("ConfigurationFiles", "Software", vFilePath);

                // Only non-network modes write the current MRU language into the first layer.
                if (FMode != enumSecurityModeManager.sNetwork)
                {                  
                    (FOrdonedList[0] as ICCHBasicSecurity).SetData("General", "DefaultLanguage", FLanguageHelper.GetMRULanguage("0"));
                }                          
            }

            // The installer file, the network provider path, the application user name and product
            // activation are handled only when CompleteLoad is set.
            if (CompleteLoad)
            {
                // The installer file is looked up in the application path, not in the system
                // directory. A missing file adds no layer and does not call DoFileNotFound.
                vFilePath = Path.Combine(TCCHUnlockCodeBasic.GetApplicationPath(FResMan), "System.Installer.dat");
                if (File.Exists(vFilePath))
                {

                    FOrdonedList.Add(new TCCHSystemSecurity());
                    (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "System.Installer.dat";

                    (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);
                    (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();



                    (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).GetData("Application", "UnlockKey", ref vUnlockCode);

                    // A missing BootStrap key counts as "0", so the standard activation path below
                    // is taken.
                    if (!(FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).GetData("Application", "BootStrap", ref vBootStrap))  
                    {
                        vBootStrap = "0";
                    }

                    // In non-network modes the installer layer receives the MRU language as well.
                    if (FMode != enumSecurityModeManager.sNetwork)
                    {
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).SetData("General", "DefaultLanguage", FLanguageHelper.GetMRULanguage("0"));
                    }

                    // In network mode the installer path goes into the first layer and is saved at
                    // once. This happens when BootStrap is "1" or when no
                    // ConfigurationFiles/Installer entry exists yet, so an existing entry is
                    // replaced only in bootstrap mode.
                    if (FMode == enumSecurityModeManager.sNetwork && (vBootStrap == "1" ||
                        !(FOrdonedList[0] as ICCHBasicSecurity).GetData("ConfigurationFiles", "Installer", ref vDir2)))
                    {
                        TraceLog.Trace("TCCHSecurConfiguration.Load", "SetData ConfigurationFiles, Installer=%s", vFilePath);
                        (FOrdonedList[0] as ICCHBasicSecurity).SetData("ConfigurationFiles", "Installer", vFilePath);
                        (FOrdonedList[0] as ICCHBasicSecurity).Save();
                    }
                }

                bool vPathOK = false;
                // Reads the last layer added. That is the installer layer if one was loaded here,
                // and otherwise whichever layer was appended last.
                if ((FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).KeyExists("ServerSystemInstaller", "Path"))
                {
                    if ((FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).GetData("ServerSystemInstaller", "Path", ref vDir2))
                    {
                        // Keeps only the directory part, so a stored value such as
                        // C:\App\Setup.exe becomes C:\App, without a trailing separator.
                        vDir2 = Path.GetDirectoryName(vDir2);
                        vPathOK = true;
                        TraceLog.Trace("TCCHSecurConfiguration.Load", "GetData ServerSystemInstaller.Path ServerAppPath=%s", vDir2);
                    }
                }

                // Falls back to the application path with a trailing delimiter added, which also
                // covers a key that exists but cannot be read.
                if (!vPathOK)
                {
                    // Check execution location for new client installer search path 
                    vDir2 = FileUtils.IncludeTrailingPathDelimiter(TCCHUnlockCodeBasic.GetApplicationPath(FResMan));
                    TraceLog.Trace("TCCHSecurConfiguration.Load", "Error GetData ServerSystemInstaller.Path ServerAppPath=%s", vDir2);
                }
                // Whichever directory was chosen above becomes the network provider's path before
                // activation runs.
                NetWorkProvider.THENetworkProvider.SetPath(vDir2);

                // The serial number returned here is later stored as Application/Username when
                // IsNetworkRegular is set.
                SetApplicationUserName(out vSerialNumber);

                string vResource = FResMan.GetString("VersionConstant\\PRODUCT_CODE");
                bool vUnlock = true;
                // In bootstrap mode, activation is first tried with the installer's UnlockKey and
                // no unlock-code accessor. Success skips the standard activation below.
                if (vBootStrap == "1")
                {
                    ICCHUnlockCodeMgr vMgr = new TCCHUnlockCodeMgr(FResMan, null, (FOrdonedList[0] as ICCHOrganizedSecurity), "");
                    if (vMgr.ActivateProduct(true, vUnlockCode))
                    {

                        vUnlock = false;
                    }
                }

                // The standard activation uses FUnlockCodeAccessor. When it fails, Load throws,
                // and the layers already added stay in the list.
                if (vUnlock)
                {
                    ICCHUnlockCodeMgr vMgr = new TCCHUnlockCodeMgr(FResMan, FUnlockCodeAccessor, (FOrdonedList[0] as ICCHOrganizedSecurity), "");
                    if (!vMgr.ActivateProduct())
                    {
                        throw new Exception("Invalid Key Product");
                    }
                }

                // Only in sSystem mode does the first layer report key and section changes through
                // FireKey and FireSection.
                if (FMode == enumSecurityModeManager.sSystem)
                {
                    (FOrdonedList[0] as ICCHBasicSecurity).OnChangeKey = new OnChangeKeyDelegate(FireKey);
                    (FOrdonedList[0] as ICCHBasicSecurity).OnChangeSection = new OnChangeSectionDelegate(FireSection);
                }
            }
            else
            {
                // Without CompleteLoad, installer data is optional and is located through the
                // registry entry for FNameSpace instead of the application path.
                if (FUseNameSpaceInstallerData)
                {
                    if (GetApplicationPathByNameSpace(out vApplicationPath, FNameSpace))
                    {
                        // Appends a separator when missing, so "C:\App" and "C:\App\" both produce
                        // C:\App\ followed by INSTALLER_DATA.
                        if (!vApplicationPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            vApplicationPath = vApplicationPath + Path.DirectorySeparatorChar;
                        }

                        vFilePath = vApplicationPath + INSTALLER_DATA;
                        if (File.Exists(vFilePath))
                        {
                            FOrdonedList.Add(new TCCHSystemSecurity());
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = INSTALLER_DATA;
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();
                        }
                    }
                }
            }
 
            // «System.Profil.dat»
            if (FMode == enumSecurityModeManager.sUser || FMode == enumSecurityModeManager.sUserNoUI || FMode == enumSecurityModeManager.sUserForceUI)            
            {
                // IsNetwork selects the branch that uses a profile file and profile-specific data
                // files. Otherwise only the application-system and local preference files are
                // loaded.
                if (AsBoolean("Application", "IsNetwork", false))
                {
                    vFilePath = vSystemDir + "System.Profil.dat";
                    // The handler is called before the existence check, so it can redirect even a
                    // present file. If the file is still missing it is called again, and only
                    // FBreak from that second call is checked.
                    DoFileNotFound(enumFileType.ftProfil, ref vFilePath);
                    if (!File.Exists(vFilePath))
                    {
                        DoFileNotFound(enumFileType.ftProfil, ref vFilePath);
                        if (FBreak)
                        {
                            return;
                        }
                    }

                    // When the profile file is absent, the profile prompt and the Username write
                    // below are skipped, and FProfil may stay pUnknow.
                    if (File.Exists(vFilePath))
                    {
                        FOrdonedList.Add(new TCCHSystemSecurity());
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "System.Profil.dat";
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();
                    

                        (FOrdonedList[0] as ICCHBasicSecurity).SetData("ConfigurationFiles", "Profil", vFilePath);

				        // Repeats until the handler sets a known profile. DoProfileLoad throws
				        // instead of looping when no handler is registered.
				        while (FProfil == enumProfileType.pUnknow)
				        {
					        DoProfileLoad(ref FProfil);
				        }

                        // Regular network installs store the serial number from
                        // SetApplicationUserName. Other installs store FUserName, which the
                        // profile handler may have changed.
                        if (AsBoolean("Application", "IsNetworkRegular", false))
					    {
                            (FOrdonedList[0] as ICCHBasicSecurity).SetData("Application", "Username", vSerialNumber);
					    }
					    else
					    {
                            (FOrdonedList[0] as ICCHBasicSecurity).SetData("Application", "Username", FUserName);
					    }
                    }

				    // Written even when no profile file was loaded. In that case FProfil is still
				    // pUnknow, so NetworkOnline becomes "0".
				    if (FProfil == enumProfileType.pNetwork)
				    {
                        (FOrdonedList[0] as ICCHBasicSecurity).SetData("Application", "NetworkOnline", "1" );
				    }
				    else
				    {
                        (FOrdonedList[0] as ICCHBasicSecurity).SetData("Application", "NetworkOnline", "0");
				    }

			        // «User.ApplicationSystem.dat»
                    vFilePath = vSystemDir + "User.ApplicationSystem.dat";
                    // The first handler call uses the application-system file type and the retry
                    // uses the network-data type. FBreak is checked only after the retry.
                    DoFileNotFound(enumFileType.ftApplicationSystem, ref vFilePath);
                    if (!File.Exists(vFilePath))
                    {
                        DoFileNotFound(enumFileType.ftNetworkData,ref vFilePath);
                        if (FBreak)
                        {
                            return;
                        }
                    }
                    if (File.Exists(vFilePath))
                    {
                        // This layer reports key and section changes through FireKey and
                        // FireSection.
                        FOrdonedList.Add(new TCCHNetworkSecurity());
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "ApplicationSystem.dat";
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeKey = new OnChangeKeyDelegate(FireKey);
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeSection = new OnChangeSectionDelegate(FireSection);
                    }

                    // The network profile loads User.Network.dat as the data layer, then resolves
                    // the preference file through the workspace logic.
                    if (FProfil == enumProfileType.pNetwork)
                    {
                        //  «User.Network.dat»
                        vFilePath = vSystemDir + "User.Network.dat";
                        // As with the profile file, the handler is consulted before and again
                        // after the existence check.
                        DoFileNotFound(enumFileType.ftNetworkData, ref vFilePath);
                        if (!File.Exists(vFilePath))
                        {
                            DoFileNotFound(enumFileType.ftNetworkData, ref vFilePath);
                            if (FBreak)
                            {
                                return;
                            }
                        }
                        if (File.Exists(vFilePath))
                        {
                            FOrdonedList.Add(new TCCHNetworkSecurity());
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "Network.dat";
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();


                            (FOrdonedList[0] as ICCHBasicSecurity).SetData("ConfigurationFiles", "Data", vFilePath);
                        }


                        // «User.Network.ini»
                        vFilePath = vSystemDir + "User.Network.ini";

                        // Builds the workspace description with User.Network.ini as its path.
                        // InternalGetWorkspacePath replaces vFilePath with the workspace's default
                        // or current path and appends its own Workspace.dat layer. Its boolean
                        // result is not used here.
                        vWorkspace = new TCCHWorkspaceInfo(vSystemDir, "User", "Network.dat", "", vFilePath);
                        InternalGetWorkspacePath(vWorkspace, out vFilePath);

                        // FBreak is checked regardless of the workspace result.
                        if (FBreak)
                        {
                            return;
                        }

                        if (!File.Exists(vFilePath))
                        {
                            DoFileNotFound(enumFileType.ftNetworkPreferences, ref vFilePath);
                            if (FBreak)
                            {
                                return;
                            }
                        }


                        // The first layer records the resolved ini path, and the ini layer is
                        // wired to report changes.
                        if (File.Exists(vFilePath))
                        {                            
                            (FOrdonedList[0] as ICCHBasicSecurity).SetData("ConfigurationFiles", "Ini", vFilePath);

                            FOrdonedList.Add(new TCCHUserSecurity());
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "Network.ini";
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);

                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeKey = new OnChangeKeyDelegate(FireKey);
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeSection = new OnChangeSectionDelegate(FireSection);
                        }
                    }
                    else if (FProfil == enumProfileType.pLocal)
                    {
                        // «User.Local.dat»
                        vFilePath = vSystemDir + "User.Local.dat";
                        // The local profile mirrors the network branch, but with the Local data
                        // and preference file types.
                        DoFileNotFound(enumFileType.ftLocalData, ref vFilePath);
                        if (!File.Exists(vFilePath))
                        {
                            DoFileNotFound(enumFileType.ftLocalData, ref vFilePath);
                            if (FBreak)
                            {
                                return;
                            }
                        }
                        if (File.Exists(vFilePath))
                       { 
                           FOrdonedList.Add(new TCCHNetworkSecurity());
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "Local.dat";
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();


                            (FOrdonedList[0] as ICCHBasicSecurity).SetData("ConfigurationFiles", "Data", vFilePath);
                        }


                        // «User.Local.ini»
                        vFilePath = vSystemDir + "User.Local.ini";

                        vWorkspace = new TCCHWorkspaceInfo(vSystemDir, "User", "Local.dat", "", vFilePath);
                        // Here FBreak is checked only when the workspace lookup returns false. A
                        // successful lookup goes straight to the file check.
                        if (!InternalGetWorkspacePath(vWorkspace, out vFilePath))
                        {
                            if (FBreak)
                            {
                                return;
                            }
                        }

                        if (!File.Exists(vFilePath))
                        {
                            DoFileNotFound(enumFileType.ftLocalPreferences, ref vFilePath);
                            if (FBreak)
                            {
                                return;
                            }
                        }

                        if (File.Exists(vFilePath))
                        {
                            // The layer is appended before its path is recorded in the first
                            // layer. The order does not matter, because the record goes to index
                            // 0.
                            FOrdonedList.Add(new TCCHUserSecurity());

                            (FOrdonedList[0] as ICCHBasicSecurity).SetData("ConfigurationFiles", "Ini", vFilePath);

                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "Local.ini";

                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();

                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeKey = new OnChangeKeyDelegate(FireKey);
                            (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeSection = new OnChangeSectionDelegate(FireSection);
                        }
                    }

                    // Group access is built only here, after the profile-specific layers exist,
                    // and only when CompleteLoad is set.
                    if (CompleteLoad)
                    {
                        FGroupAccess = new TCCHGroupAccess(this, FResMan);
                        FGroupAccessUtils = FGroupAccess as ICCHGroupAccessUtils;
                    }
                }
                else            // Not Network
                {
                    // «User.ApplicationSystem.dat»
                    vFilePath = vSystemDir + "User.ApplicationSystem.dat";
                    // The non-network user path loads the same application-system layer as the
                    // network branch, with the same handler sequence.
                    DoFileNotFound(enumFileType.ftApplicationSystem, ref vFilePath);
                    if (!File.Exists(vFilePath))
                    {
                        DoFileNotFound(enumFileType.ftNetworkData, ref vFilePath);
                        if (FBreak)
                        {
                            return;
                        }
                    }
                    if (File.Exists(vFilePath))
                    {
                        FOrdonedList.Add(new TCCHNetworkSecurity());
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "ApplicationSystem.dat";

                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();

                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeKey = new OnChangeKeyDelegate(FireKey);
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeSection = new OnChangeSectionDelegate(FireSection);
                    }

                    // «User.Local.ini»
                    vFilePath = vSystemDir + "User.Local.ini";

                    // Uses "LocalApp" as the workspace object name and User.Local.ini as the
                    // starting path. The workspace result is ignored and only FBreak is checked.
                    vWorkspace = new TCCHWorkspaceInfo(vSystemDir, "User", "LocalApp", "", vFilePath);
                    InternalGetWorkspacePath(vWorkspace, out vFilePath);

                    if (FBreak)
                    {
                        return;
                    }

                    // A missing preference file is reported with the ftUser type in this branch.
                    if (!File.Exists(vFilePath))
                    {
                        DoFileNotFound(enumFileType.ftUser, ref vFilePath);
                        if (FBreak)
                        {
                            return;
                        }
                    }

                    // The path goes into the first layer before the ini layer is appended and
                    // wired for change events.
                    if (File.Exists(vFilePath))
                    {
                        (FOrdonedList[0] as ICCHBasicSecurity).SetData("ConfigurationFiles", "ini", vFilePath);

                        FOrdonedList.Add(new TCCHUserSecurity());
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "Local.ini";
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();


                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeKey = new OnChangeKeyDelegate(FireKey);
                        (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeSection = new OnChangeSectionDelegate(FireSection);
                    }
                }
            }

            // Network mode adds Network.dat as the last layer and uses it as FNetAdminConfig. It
            // is appended even when the file is still missing after the handler, as long as FBreak
            // is not set.
            if (FMode == enumSecurityModeManager.sNetwork)
            {
                // Network mode reads the file directly from the system directory, with no user
                // prefix.
                vFilePath = vSystemDir + "Network.dat";
                if (!File.Exists(vFilePath))
                {
                    DoFileNotFound(enumFileType.ftUser,ref vFilePath);
                    if (FBreak)
                    {
                        return;
                    }
                }
                FOrdonedList.Add(new TCCHNetworkSecurity());
                (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "Network.dat";
                (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);
                (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();
                (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeKey = new OnChangeKeyDelegate(FireKey);
                (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeSection = new OnChangeSectionDelegate(FireSection);

                // The copy constructor relies on this being the last entry, since it takes
                // FOrdonedList[Count - 1] for the same field.
                FNetAdminConfig = FOrdonedList[FOrdonedList.Count - 1] as ICCHOrganizedSecurity;
            }

            // Local mode is the same as network mode, with Local.dat as the admin layer.
            if (FMode == enumSecurityModeManager.sLocal)
            {
                vFilePath = vSystemDir + "Local.dat";
                if (!File.Exists(vFilePath))
                {
                    DoFileNotFound(enumFileType.ftUser, ref vFilePath);
                    if (FBreak)
                    {
                        return;
                    }
                }
                FOrdonedList.Add(new TCCHNetworkSecurity());


                (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).ObjectName = "Local.dat";
                (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Initialize(vFilePath);


                (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).Load();
                (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeKey = new OnChangeKeyDelegate(FireKey);
                (FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity).OnChangeSection = new OnChangeSectionDelegate(FireSection);

                // As with Network.dat, the admin layer must stay last in the list.
                FNetAdminConfig = FOrdonedList[FOrdonedList.Count - 1] as ICCHOrganizedSecurity;
            }
            
            // Registers the URI helper for General-section changes and initializes it only after
            // every layer is in place.
            InsertPropertiesListener(FUriHelper, "General");
            FUriHelper.Init();
        }

        public TCCHNewProperties getSectionListOfProperties(string aSectionName)
	    {
            TCCHNewProperties vResult=null;

		    Debug.Assert(false, "TCCHSecurConfiguration.getSectionListOfProperties No implatation");

	        return vResult;
	    }

        /// <summary>
        /// Returns the stored path from the base class. When the URI helper reports UNC mode, it is
        /// expanded through FileUtils.MELRILIXExpandUNCFileName before being traced and returned.
        /// </summary>
        public override System.String AsPath(System.String aSectionName, System.String aKey, System.String aDefaultValue)
        {
            string vResult = base.AsPath(aSectionName, aKey, aDefaultValue);

            if (FUriHelper.GetUriType() == enumUriType.utUNC)
            {
                vResult = FileUtils.MELRILIXExpandUNCFileName(vResult);
            }

            TraceLog.DeepTrace("TCCHSecurConfiguration.AsPath", "aSectionName=%s aKey=%s Result=%s", aSectionName, aKey, vResult);

            return vResult;
        }

        /// <summary>
        /// The value goes through TCCHVIOs.CollapseShellPath first, then through UNC expansion when
        /// the URI helper reports UNC. The transformed text is stored with SetString, whose result
        /// is returned.
        /// </summary>
        public override bool SetPath(System.String aSectionName, System.String aKey, System.String aValue)
        {
            bool vResult;

            string vValueToSave = TCCHVIOs.CollapseShellPath(aValue);
            if (FUriHelper.GetUriType() == enumUriType.utUNC)
            {
                vValueToSave = FileUtils.MELRILIXExpandUNCFileName(vValueToSave);
            }

            TraceLog.DeepTrace("TCCHSecurConfiguration.SetPath", "aSectionName=%s aKey=%s aValue=%s ValueToSave=%s", aSectionName, aKey, aValue, vValueToSave);

            vResult = SetString(aSectionName, aKey, vValueToSave);

            return vResult;
        }

        /// <summary>
        /// Returns the mode fixed at construction. Load never changes it.
        /// </summary>
        public enumSecurityModeManager GetSecurityMode()
        {
            enumSecurityModeManager vResult = FMode;

            return vResult;
        }

        /// <summary>
        /// Hands the language straight to the language helper, which Load also uses when it writes
        /// General/DefaultLanguage.
        /// </summary>
        public void SetMRULanguage(System.String Language)
        {
            FLanguageHelper.SetMRULanguage(Language);
        }

        /// <summary>
        /// Asks the workspace helper for the other workspaces. The result stays false only if no
        /// workspace helper exists.
        /// </summary>
        protected override bool FillUserList(TInterfaceList aList)
        {
            bool vResult = false;

            if (FWorkspace != null)
            {
                vResult = FWorkspace.OtherWorkspaces(aList);
            }

            return vResult;
        }

        //=[ ICCHUriHelper ]======================================================

        enumUriType ICCHUriHelper.GetUriType()
        {
            // The ICCHUriHelper members are explicit implementations, so callers holding this
            // object through that interface reach the same helper that AsPath and SetPath use.
            return FUriHelper.GetUriType();
        }

        void ICCHUriHelper.Init()
        {
            // This repeats the initialization that Load runs at its end.
            FUriHelper.Init();
        }

        void ICCHUriHelper.AddListener(ICCHUriHelperListener AListener)
        {
            FUriHelper.AddListener(AListener);
        }

        void ICCHUriHelper.RemoveListener(ICCHUriHelperListener AListener)
        {
            FUriHelper.RemoveListener(AListener);
        }

        //=[ ICCHPropertiesListener ]=============================================

        void ICCHPropertiesListener.ItemWasAdded(string aSection, string aKey)
        {
            // The constructor and Load register this class's URI helper as the General-section
            // listener, and these members pass property changes on to it unchanged.
            FUriHelper.ItemWasAdded(aSection, aKey);
        }

        void ICCHPropertiesListener.ItemWasDeleted(string aSection, string aKey)
        {
            FUriHelper.ItemWasDeleted(aSection, aKey);
        }

        //=[ ICCHWorkspace ]======================================================

        bool ICCHWorkspace.DeleteWorkSpace(string aWorkspaceName)
        {
            // Each ICCHWorkspace member forwards to the workspace helper built in the constructor,
            // which holds a reference back to this configuration.
            return FWorkspace.DeleteWorkSpace(aWorkspaceName);
        }

        bool ICCHWorkspace.NewWorkspace(string aWorkspaceName)
        {
            return FWorkspace.NewWorkspace(aWorkspaceName);
        }

        bool ICCHWorkspace.SelectWorkspace(string aDefaultWorkspace)
        {
            return FWorkspace.SelectWorkspace(aDefaultWorkspace);
        }

        int ICCHWorkspace.getWorkspaces(TStringList aListOfWorkspaces)
        {
            return FWorkspace.getWorkspaces(aListOfWorkspaces);
        }

        bool ICCHWorkspace.getCurrentWorkspaceName(out string aWorkspaceName)
        {
            return FWorkspace.getCurrentWorkspaceName(out aWorkspaceName);
        }

        bool ICCHWorkspace.OtherWorkspaces(TInterfaceList aWorkspaceList)
        {
            return FWorkspace.OtherWorkspaces(aWorkspaceList);
        }

        //=[ ICCHOrganizedSecurity ]======================================================

        bool ICCHOrganizedSecurity.SetKeyEnable(string aSection, string aKey, bool aEnabled)
        {
            // These members act on the admin layer only, not on the whole layered configuration.
            // They depend on FNetAdminConfig, which is set only in sNetwork or sLocal mode.
            return (FNetAdminConfig as ICCHOrganizedSecurity).SetKeyEnable(aSection, aKey, aEnabled);
        }

        string ICCHOrganizedSecurity.getPath()
        {
            return (FNetAdminConfig as ICCHOrganizedSecurity).getPath();
        }


        //=[ ICCHBasicSecurity ]======================================================

        ICCHPropertiesList ICCHBasicSecurity.PropertyList
        {
            // Returns the property list of the admin layer only, not a merged view of all layers.
            get { return (FNetAdminConfig as ICCHBasicSecurity).PropertyList; }
        }

        OnChangeSectionDelegate ICCHBasicSecurity.OnChangeSection
        {
            // Replacing these delegates changes what the admin layer reports to. Load initially
            // wires them to FireSection and FireKey.
            get { return (FNetAdminConfig as ICCHBasicSecurity).OnChangeSection; }
            set { (FNetAdminConfig as ICCHBasicSecurity).OnChangeSection = value; }
        }

        OnChangeKeyDelegate ICCHBasicSecurity.OnChangeKey
        {
            get { return (FNetAdminConfig as ICCHBasicSecurity).OnChangeKey; }
            set { (FNetAdminConfig as ICCHBasicSecurity).OnChangeKey = value; }
        }

        string ICCHBasicSecurity.ObjectName
        {
            // The admin layer's name is set by Load to "Network.dat" or "Local.dat".
            get { return (FNetAdminConfig as ICCHBasicSecurity).ObjectName; }
            set { (FNetAdminConfig as ICCHBasicSecurity).ObjectName = value; }
        }

        void ICCHBasicSecurity.Initialize(string aFilePath)
        {
            (FNetAdminConfig as ICCHBasicSecurity).Initialize(aFilePath);
        }

        bool ICCHBasicSecurity.Save()
        {
            // Saves only the admin layer's file. Other layers are saved by their own calls, such
            // as the first layer's save during network-mode installer recording.
            return (FNetAdminConfig as ICCHBasicSecurity).Save();
        }

        ICCHBasicSecurity ICCHBasicSecurity.Clone()
        {
            // Clones the admin layer alone, unlike CloneEx, which copies the whole configuration
            // object.
            return (FNetAdminConfig as ICCHBasicSecurity).Clone();
        }

        bool ICCHBasicSecurity.AddSection(string aSectionName)
        {
            return (FNetAdminConfig as ICCHBasicSecurity).AddSection(aSectionName);
        }

        bool ICCHBasicSecurity.GetData(string aSectionName, string aKey, ref string aValue)
        {
            // Reads and writes here go to the admin layer directly and bypass the layered lookups
            // used by AsString, AsBoolean and AsPath.
            return (FNetAdminConfig as ICCHBasicSecurity).GetData(aSectionName, aKey, ref aValue);
        }

        bool ICCHBasicSecurity.SetData(string aSectionName, string aKey, string aValue)
        {
            return (FNetAdminConfig as ICCHBasicSecurity).SetData(aSectionName, aKey, aValue);
        }

        bool ICCHBasicSecurity.SimulateSetData(string aSectionName, string aKey, string aValue)
        {
            // Forwarded unchanged to the admin layer.
            return (FNetAdminConfig as ICCHBasicSecurity).SimulateSetData(aSectionName, aKey, aValue);
        }

        //=[ ICCHGroupAccessUtils ]======================================================

        void ICCHGroupAccessUtils.RegisterStorageCreator(TCCHStorageCreatorClass AStorageCreatorClass)
        {
            // Reaches the same object as FGroupAccess, so Load must have created it first.
            FGroupAccessUtils.RegisterStorageCreator(AStorageCreatorClass);
        }

        void ICCHGroupAccessUtils.UnRegisterStorages()
        {
            FGroupAccessUtils.UnRegisterStorages();
        }

        TCCHStorageFactory ICCHGroupAccessUtils.getStorageFactory()
        {
            return FGroupAccessUtils.getStorageFactory();
        }


        //=[ ICCHGroupAccess ]======================================================

        TCCHFileEditionRights ICCHGroupAccess.getEditionRight(TCCHTemplateKind aTemplateKind)
        {
            // The rights queries need Load to have created the group access object on its
            // user-mode IsNetwork, CompleteLoad path.
            return FGroupAccess.getEditionRight(aTemplateKind);
        }

        TCCHPermissionRights ICCHGroupAccess.getNewTemplateRight(TCCHTemplateKind aTemplateKind)
        {
            return FGroupAccess.getNewTemplateRight(aTemplateKind);
        }

        TCCHPermissionRights ICCHGroupAccess.getExistingTemplateRights(TCCHTemplateKind aTemplateKind, string aFileName)
        {
            return FGroupAccess.getExistingTemplateRights(aTemplateKind, aFileName);
        }

        TCCHPermissionRights ICCHGroupAccess.getExistingTemplateRightsById(TCCHTemplateKind aTemplateKind, string aFileId)
        {
            return FGroupAccess.getExistingTemplateRightsById(aTemplateKind, aFileId);
        }

        TCCHPermissionRights ICCHGroupAccess.getServiceRight(int aServiceKind)
        {
            return FGroupAccess.getServiceRight(aServiceKind);
        }
    }
}
