/*
 * TNetworkProvider keeps one shared network server (IServer). It either opens that server lazily
 * from the path given to SetPath, or builds a new one with default policy and groups in
 * CreateServer. Rights checks use the credential level of the context user's group. Requests for
 * options, server properties, the server path and the end dialog go to callbacks that the On*
 * methods register. DoUpdate stages installer files, writes a per-user Updater.dat through
 * TCCHCryptSecurity and launches NetworkInst.exe. NetWorkProvider hands out one lazily created
 * instance, and SetResMan and SetPath must be called before GetServer because it reads both.
 */
namespace GalnoRix
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using MELRILIXNative;
	using Rct3e;
	using DateTime=System.DateTime;
	using Environment=System.Environment;

    internal class TNetworkProvider: INetworkProvider
    {
    /// <summary>
    /// Callbacks stored by the On* methods; a null one means no handler, which DoServerPath turns
    /// into an exception and the other Do* methods skip.
    /// </summary>
    private TOnServerPathRequested FOnServerPathRequested;

    private TOnOptionsRequested FOnOptionsRequested;

    private TOnServerPropertiesRequested FOnserverPropertiesRequired;

    private TOnSetShowEndDialog FOnSetShowEndDialog;

    /// <summary>
    /// Loaded server, or null until GetServer finds Data\Server.dat or CreateServer builds one;
    /// ResetServer clears it again.
    /// </summary>
    private IServer FServer = null;

    /// <summary>
    /// Resource manager set by SetResMan; GetServer, GetWindowsInstallerFileName and DoUpdate read
    /// it, so it must be set before they run.
    /// </summary>
    private ICCHResMan FResMan = null;

    public IServer Server
    {
        get
        {
            return FServer;
        }
        set
        {
        	FServer = value;
		}
    }

    /// <summary>
    /// Installed path from SetPath; GetServer expects it to end with Installation\Program
    /// Files\&lt;namespace&gt;\.
    /// </summary>
    private string FServerPath = string.Empty;

    public bool NetworkOnLine
    {
        get
        {
            // Only reports whether a server is already loaded; GetServer is not called, so a
            // server not yet opened counts as offline.
            bool Ret = this.FServer != null;
            return Ret;
        }
    }
    
    /// <summary>
    /// Adds a recycle-bin group, then an admin group, then a user-level group only when
    /// Application/IsNetworkRegular is true, each through Insert, CurrentItem, Edit, setters and
    /// Post. Works on FServer, so that field must already be set, as CreateServer does.
    /// </summary>
    public void SetGroupData(ICCHConfiguration Config , ICCHResMan ResMan , eLanguage Lang)
    {
			IGroup currentGroup;
            IGroups thegroup = FServer.Groups();
            thegroup.Insert();
            currentGroup = (IGroup)thegroup.CurrentItem();        
            currentGroup.Edit();
            currentGroup.SetLocalProfil(true);
            // Resource keys are prefixed with the LangResName entry at index (int)Lang, so each
            // language reads its own names and descriptions.
            currentGroup.SetDisplayName(ResMan.GetString(MELRILIXTypes.LangResName[(int)Lang] + "\\Application\\Network\\BinGroup\\Name"));
            currentGroup.SetDescription(ResMan.GetString(MELRILIXTypes.LangResName[(int)Lang] + "\\Application\\Network\\BinGroup\\Description"));
            currentGroup.SetLevel(eGroupCredential.gcRecycleBin);
            currentGroup.Post();

            thegroup.Insert();
            currentGroup = (IGroup)thegroup.CurrentItem();
            currentGroup.Edit();
            currentGroup.SetLocalProfil(true);
            currentGroup.SetDisplayName(ResMan.GetString(MELRILIXTypes.LangResName[(int)Lang] + "\\Application\\Network\\AdminGroup\\Name"));
            currentGroup.SetDescription(ResMan.GetString(MELRILIXTypes.LangResName[(int)Lang] + "\\Application\\Network\\AdminGroup\\Description"));
            currentGroup.SetLevel(eGroupCredential.gcAdmin);
            currentGroup.Post();
            
            if(Config.AsBoolean("Application","IsNetworkRegular",false))
            {
                thegroup.Insert();
                currentGroup = (IGroup)thegroup.CurrentItem();
                currentGroup.Edit();
                currentGroup.SetLocalProfil(true);
                // This display name uses the unprefixed Standard\GROUP key, the same text
                // DoOptions and TNetworkStandardInteractiveLogon pass to LocateByName, so those
                // lookups find this group.
                currentGroup.SetDisplayName(ResMan.GetString("Application\\Network\\Standard\\GROUP"));
                currentGroup.SetDescription(ResMan.GetString(MELRILIXTypes.LangResName[(int)Lang] + "\\Application\\Network\\UserGroup\\Description"));
                currentGroup.SetLevel(eGroupCredential.gcUser);
                currentGroup.Post();
            }
	   }

    /// <summary>
    /// Builds a new server under ServerPath\Data and returns it, replacing whatever FServer held.
    /// Order: construct and Initialize, set policy inside Edit/Post, add groups, add the standard
    /// user when IsNetworkRegular is set, clean the configuration, then create the lock file.
    /// </summary>
    public IServer CreateServer(string ServerPath , ICCHConfiguration Config , ICCHResMan ResMan , eLanguage Lang , string WndAccount ,
            string WndDomain , string WndPassword,string UnlockKey)
    {
		IServer Result;
		TServer ServerInstance = null;
		IUser newUser;
        IUsers TheUsers;
		string UserName = "";
		string Password = "";
		FServer = null;

		// CreateDirectory does nothing when the folder exists, so running this over an existing
		// path does not fail here.
		Directory.CreateDirectory(ServerPath + "\\Data");
		ServerInstance = new TServer(ServerPath , "Data" , ResMan , true);
		// FServer is assigned before Initialize and SetGroupData because SetGroupData works
		// through FServer.
		FServer = ServerInstance;
		ServerInstance.Initialize();
		FServer.Edit();
		FServer.SetName(ResMan.GetString("VersionConstant\\PRODUCT_LNK_NAME"));
		FServer.SetMinPasswordLength(4);
		FServer.SetMaxPasswordAge(0);
		FServer.SetAccountThreshold(3);
		FServer.SetAccountLockoutDuration(15);
		FServer.SetAllowSavePassword(true);
        FServer.SetActivationKey(Config.AsString("Application", "UnlockKey", ""));
		FServer.SetImpersonateUserName(WndAccount);
		FServer.SetImpersonateDomain(WndDomain);
		FServer.SetImpersonatePassword(WndPassword);
		FServer.SetActivationKey(UnlockKey);
		FServer.Post();
		SetGroupData(Config , ResMan, Lang);
		// Reads the ID of whichever group the Groups collection leaves current after SetGroupData;
		// the standard user below is placed in that group.
		var GroupID = ((IGroup)FServer.Groups().CurrentItem()).GetID();
		if(Config.AsBoolean("Application","IsNetworkRegular",false)) 
		{
			// Name and password come from the same resource keys TNetworkStandardInteractiveLogon
			// reads, so that logon can sign in with this account.
			UserName=ResMan.GetString("Application\\Network\\Standard\\USER_NAME");
			Password=ResMan.GetString("Application\\Network\\Standard\\PASSWORD");
			var GroupName=ResMan.GetString("Application\\Network\\Standard\\GROUP");
			TheUsers = FServer.Users() ;
			TheUsers.Insert();
			newUser = (IUser)TheUsers.CurrentItem();
			newUser.Edit();
			newUser.SetCannotChangePassword(true);
			newUser.SetChangePasswordAtNextLogon(false);
			newUser.SetDisabled(false);
			newUser.SetGroup(GroupID);
			// Lockout time is the OLE Automation zero date, the same value the logon class gives
			// new users.
			newUser.SetLockedOut(DateTime.FromOADate(0d));
			newUser.SetName(UserName);
			newUser.SetPassword(Password);
			newUser.SetFirst_Name(UserName);
			newUser.SetLast_Name(UserName);
			newUser.Post();
		}
		
		FServer.CleanNetworkConfiguration(); //clean network directory of trash entries

		FServer.CreateLockFile();
		Result = FServer;
		return Result;
    }
    
    /// <summary>
    /// Runs only for an admin context or when GetApplicationConfiguration returns 0; because of ||,
    /// that prompt is reached only for non-admins, and the configuration it returns is discarded.
    /// The callback then gets the Standard\GROUP group's configuration, or null when there is no
    /// server or no such group.
    /// </summary>
    public void DoOptions(ICCHResMan ResMan)
    {
        string RegularName = ResMan.GetString("Application\\Network\\Standard\\GROUP");
		ICCHConfiguration ServerConfig;
		if(this.GetContextLevel() == eGroupCredential.gcAdmin || ApplicationDataAPI.GetApplicationConfiguration(out ServerConfig, enumSecurityModeManager.sUserForceUI, ResMan, null) == 0)
		{
				ServerConfig = null ;
				if(this.FOnOptionsRequested != null)
				{
					IServer TheServer = this . GetServer ( ) ; 
					if ( TheServer != null ) 
					{
						if ( TheServer.Groups().LocateByName ( RegularName ) )
						{
							IGroup RightGroup = (IGroup)(TheServer.Groups().CurrentItem ( )); 
							if ( RightGroup != null )
							{
								ServerConfig = RightGroup.Configuration ( ) ;
							}
						}
						else
						{
							// Debug.Assert fires only in debug builds; the callback still runs,
							// with a null configuration.
							System.Diagnostics.Debug.Assert(false,"network regular group not found");
						}
					}
					this.FOnOptionsRequested(ServerConfig);
				}
		}
    }
    
    /// <summary>
    /// The handler may rewrite Path in place; with no handler the call throws
    /// ENetworkProviderNoServerFound rather than leaving Path unchanged.
    /// </summary>
    public void DoServerPath(ref string Path)
    {
		if(this.FOnServerPathRequested != null)
		{
			this.FOnServerPathRequested(ref Path);
		}
		else
		{
			throw new ENetworkProviderNoServerFound();
		}		
    }
    
    /// <summary>
    /// Same admin-or-configuration gate as DoOptions; the callback takes no arguments.
    /// </summary>
    public void DoServerProperties(ICCHResMan ResMan)
    {
		ICCHConfiguration ServerConfig;
	
		if(this.GetContextLevel() == eGroupCredential.gcAdmin || ApplicationDataAPI.GetApplicationConfiguration(out ServerConfig, enumSecurityModeManager.sUserForceUI, ResMan, null) == 0)
		{
				if(this.FOnserverPropertiesRequired != null)
				{
					this.FOnserverPropertiesRequired();
				}
		}
    }
    
    public void DoSetShowEndDialog(bool value)
    {
        if(this.FOnSetShowEndDialog != null)
		{
			this.FOnSetShowEndDialog(value);
		}
    }
    
    /// <summary>
    /// Returns false without side effects when the gate fails. Otherwise it stages files, writes
    /// the parameter file and starts NetworkInst.exe, then returns true. Exceptions from copying,
    /// file access or launching are not caught.
    /// </summary>
    public bool DoUpdate(ICCHResMan ResMan , eLanguage Lang)
    {
		bool Result;
		ICCHConfiguration ServerConfig;

		if(this.GetContextLevel() == eGroupCredential.gcAdmin || ApplicationDataAPI.GetApplicationConfiguration(out ServerConfig, enumSecurityModeManager.sUserForceUI, ResMan, null) == 0)
		{
				Result = true;

				var CurrentUserName = this.GetContext().GetName();
				var namesp = ResMan.GetString("VersionConstant\\DIRECTORY_NAME_SPACE");
			   
				// Staging folder is the Temp environment variable with a trailing delimiter,
				// expanded by GetFullPath.
				var ShareRoot = FileUtils.IncludeTrailingPathDelimiter(Environment.GetEnvironmentVariable("Temp")); 
				ShareRoot = Path.GetFullPath(ShareRoot);
				// Program folder is the directory of command-line argument 0, the running
				// executable.
				var rootExe = FileUtils.IncludeTrailingPathDelimiter(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]));
				// A copy from an earlier update is overwritten.
				System.IO.File.Copy(rootExe + "NetworkInst.exe", ShareRoot + "NetworkInst.exe", true);
				System.IO.File.Copy(rootExe + "AppResource.rsc", ShareRoot + "AppResource.rsc", true);
				System.IO.File.Copy(rootExe + "gdiplus.dll", ShareRoot + "gdiplus.dll", true);
				// The two .ini files are copied only when present; the three files above must
				// exist or File.Copy throws.
				if (System.IO.File.Exists(rootExe + "WindowsInstaller.ini"))
					System.IO.File.Copy(rootExe + "WindowsInstaller.ini", ShareRoot + "WindowsInstaller.ini", true);
				if (System.IO.File.Exists(rootExe + "TraceLog.ini"))
					System.IO.File.Copy(rootExe + "TraceLog.ini", ShareRoot + "TraceLog.ini", true);

				string ApplicationPath;
                string strShareRoot;
                strShareRoot = FileUtils.IncludeTrailingPathDelimiter(ShareRoot);
				// remove installation path
                strShareRoot = strShareRoot.Replace("Installation\\Program Files\\" + namesp + "\\" , "");
				ShellFolders.ShellGetFolderPath(enumShell.SSHGFP_SHARED_APPDATA_FULLPATH, out ApplicationPath);
				// Update folder is strShareRoot plus Data\Update\, e.g. C:\Temp\ gives
				// C:\Temp\Data\Update\.
				ApplicationPath = FileUtils.IncludeTrailingPathDelimiter(strShareRoot) + "Data\\Update\\";

				// create directory and if not deletes files
				System.IO.Directory.CreateDirectory(ApplicationPath);
				// File.Delete does not throw for a missing file, so a first run passes while an
				// older file for the same user is removed.
				System.IO.File.Delete(ApplicationPath + CurrentUserName + ".Updater.dat");

				// create securised file to share params
				var DataUpdater = new TCCHCryptSecurity();
				DataUpdater.Initialize(ApplicationPath + CurrentUserName + ".Updater.dat");
				DataUpdater.SetData("Updater","STYLE","sServer");
				// Any language other than lEnglish is written as lFrench.
				if(Lang == eLanguage.lEnglish)
				{
					DataUpdater.SetData("Updater","LANGUAGE","lEnglish");
				}
				else
				{
					DataUpdater.SetData("Updater","LANGUAGE","lFrench");
				}

                // The context user's name and password reach the updater only through this file.
                DataUpdater.SetData("Updater", "UNAME", this.GetContext().GetName());
              
                DataUpdater.SetData("Updater", "UPASS", this.GetContext().GetPassword());
                DataUpdater.SetData("Updater", "EXEPATH",
                    FileUtils.MELRILIXExpandUNCFileName(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0])));
                DataUpdater.SetData("Updater", "EXENAME",this.FResMan.GetString("VersionConstant\\PRODUCT_EXE_NAME"));
                DataUpdater.SetData("Updater", "MSIFILE",
                    FileUtils.MELRILIXExpandUNCFileName(this.GetWindowsInstallerFileName()));
				DataUpdater.SetData("Updater", "LocalAppPath", "");
                DataUpdater.SetData("Updater", "ServerAppPath",
					FileUtils.MELRILIXExpandUNCFileName(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0])));
				DataUpdater.Save();

				// Launch local service for updating Local & ProgramFile directories
				var Buffer ="";
				// With Temp at C:\Temp\, namespace NS and user Admin this builds
				// C:\Temp\NetworkInst.exe "NAMESPACE=NS" "USER=Admin"; NewStartInfo splits at
				// ".exe " so the quoted pairs become arguments even when the Temp path has spaces.
				Buffer = Buffer + ShareRoot + "NetworkInst.exe ";
				Buffer = Buffer + "\"NAMESPACE=" + namesp + "\" ";
				Buffer = Buffer + "\"USER=" + CurrentUserName + "\"";
                TraceLog.Trace("TNetworkProvider.DoUpdate", "Command=%s", Buffer);
				// RunExecutable never waits, so DoUpdate returns while NetworkInst.exe runs.
				this.RunExecutable(Buffer,false);
		}
		else
		{
			Result = false;
		}
    	return Result;
    }
    
    /// <summary>
    /// Goes through GetServer, so it may open the server lazily; returns null when none can be
    /// opened.
    /// </summary>
    protected IUser GetContext()
    {
	IUser Result;
	if(this.GetServer() != null)
	{
	    Result = this.GetServer().Context();
	}
	else
	{
	    Result = null;
	}
	return Result;
    }
    
    /// <summary>
    /// Finds the context user's group by ID and returns its credential level. Needs a loaded server
    /// and a context user; a null one throws NullReferenceException.
    /// </summary>
    public eGroupCredential GetContextLevel()
    {
		eGroupCredential Result;
		int GroupID = GetContext().GetGroup();
		FServer.Groups().Locate(GroupID); 
		Result = ((IGroup)(FServer.Groups().CurrentItem())).GetLevel();
		return Result;
    }
    
    public string GetPath()
    {
	return FServerPath;
    }
    
    /// <summary>
    /// Returns the loaded server, or on first call opens one from the root above the installation
    /// subfolder of FServerPath. When Data\Server.dat is missing it returns null and leaves FServer
    /// null, so a later call tries again.
    /// </summary>
    public IServer GetServer()
    {
	IServer Result;
	string SubPath, Path;
	bool AlreadyExists;
	TServer tmpServer = null;

	if(FServer == null)
	{
        // E.g. FServerPath C:\Share\Installation\Program Files\NS\ with namespace NS drops the
        // 30-character tail, giving C:\Share\; a path shorter than SubPath makes Substring throw
        // ArgumentOutOfRangeException.
        SubPath = "Installation\\Program Files\\" + this.FResMan.GetString("VersionConstant\\DIRECTORY_NAME_SPACE") + "\\";
		Path = this.FServerPath;
		// The subfolder is cut off by its length, since its casing may differ from the resource value.
		Path = Path.Substring(0, Path.Length - SubPath.Length);

		string InstalledPath = SubPath;
		string InstalledServerPath = FServerPath.Substring(FServerPath.Length - InstalledPath.Length);

		TraceLog.Trace("TNetworkProvider.GetServer",
		    "FServerPath=%s InstalledServerPath=%s", FServerPath, Path);
		    
		// Tail compared case-insensitively, so ...\installation\program files\ns\ passes, while a
		// path ending in another folder throws EQualifiedDirectoriesNameSpaceNotFound.
		if (InstalledPath.ToLower().CompareTo(InstalledServerPath.ToLower()) != 0)
		{
			throw new EQualifiedDirectoriesNameSpaceNotFound();
		}

		try
		{
			// Any exception while building or checking this path counts as the file not existing.
			string ServerFileName = System.IO.Path.Combine(Path , "Data" , "Server.dat");
			AlreadyExists = System.IO.File.Exists(ServerFileName);
			}
		catch(Exception E)
		{
			AlreadyExists = false;
			TraceLog.Trace("TNetworkProvider.GetServer", "ServerExists Exception = %s ", E.Message);
			Debug.Assert(false, "ServerExists Exception = " + E.Message);
		}
		
		if (AlreadyExists)
		{
			// Opened from the root with a trailing delimiter; FServer is set before Initialize, as
			// in CreateServer.
			tmpServer = new TServer(FileUtils.IncludeTrailingPathDelimiter(Path) , "Data" , this.FResMan ,false );
		}
		
		FServer = tmpServer;
		if(tmpServer != null)
		{
			tmpServer.Initialize();
		}
	}
	Result = FServer;
	return Result;
    }

	/// <summary>
	/// Joins the folder of Server.GetMSI() with the package name from resources, resolves it with
	/// GetFullPath and expands it to UNC form. Uses the Server property rather than GetServer, so
	/// the server must already be loaded.
	/// </summary>
	private string GetWindowsInstallerFileName()
    {
        string Result;
      

        //the correct MSI avoid long initialization which (could) steal structured data
        string theMSIName;
        theMSIName = FileUtils.IncludeTrailingPathDelimiter(Path.GetDirectoryName(Server.GetMSI())) + this.FResMan.GetString("VersionConstant\\WINDOWS_INSTALLER_PACKAGE");
        Result = FileUtils.MELRILIXExpandUNCFileName(Path.GetFullPath(theMSIName));
        TraceLog.Trace("TNetworkProvider.GetWindowsInstallerFileName", "result=%s", Result);
        return(Result);
    }

    /// <summary>
    /// Each On* method replaces the previous handler; passing null removes it.
    /// </summary>
    public void OnOptionsRequested(TOnOptionsRequested Proc)
    {
		this.FOnOptionsRequested = Proc;
    }
    
    public void OnServerPathRequested(TOnServerPathRequested Proc)
    {
		this.FOnServerPathRequested = Proc;
    }
    
    public void OnServerPropertiesRequested(TOnServerPropertiesRequested Proc)
    {
		this.FOnserverPropertiesRequired = Proc;
    }
    
    public void OnSetShowEndDialog(TOnSetShowEndDialog Proc)
    {
		this.FOnSetShowEndDialog = Proc;
    }
    
    /// <summary>
    /// Returns Process.Start's result with a normal window and never waits; a program that cannot
    /// be found throws from Start.
    /// </summary>
    public bool RunExecutable(string FileName, bool WaitForIt)
    {
		bool Result;
		// The command line is split into the program and its arguments.
		ProcessStartInfo info = ProcessUtils.NewStartInfo(FileName);
		info.WindowStyle = ProcessWindowStyle.Normal;
		Process p = new Process();
		p.StartInfo = info;
		Result =  p.Start();

		return Result;
    }

    public void SetResMan(ICCHResMan ResMan)
    {
		this.FResMan = ResMan;
    }
    
    public void SetPath(string aPath)
    {
        TraceLog.Trace("TNetworkProvider.SetPath", "aPath=%s", aPath);
		this.FServerPath = aPath;
    }

    /// <summary>
    /// Drops the server so the next GetServer reopens it from the stored path; with no server it
    /// does nothing.
    /// </summary>
    public void ResetServer()
    {
        if (FServer != null)
        {
            FServer.Reset();
            FServer = null;
        }
    }

    /// <summary>
    /// Reads Network/FirstAccess from the configuration of the group with ID 2; answers true when
    /// there is no server, no such group, or no stored value.
    /// </summary>
    public bool IsFirstAccessAdmin()
    {
        bool Result = true;
        IServer TheServer = GetServer();
        if (TheServer != null)
        {
            var id = 2;
            if (TheServer.Groups().Locate(id))
            {
                var admingroup = (IGroup)TheServer.Groups().CurrentItem();
                if (admingroup != null)
                {
                    var config = admingroup.Configuration();
                    Result = config.AsBoolean("Network", "FirstAccess", true);
                }
            }
        }
        return Result;
    }

    /// <summary>
    /// Stores false in that same flag and saves it, so later IsFirstAccessAdmin calls return false;
    /// does nothing when the server or group is missing.
    /// </summary>
    public void SetFirstAccessAdmin()
    {
        IServer TheServer = GetServer();
        if (TheServer != null)
        {
            var id = 2;
            if (TheServer.Groups().Locate(id))
            {
                var admingroup = (IGroup)TheServer.Groups().CurrentItem();
                if (admingroup != null)
                {
                    var config = admingroup.Configuration();
                    config.SetBoolean("Network", "FirstAccess", false);
                    config.SaveProperties();
                }
            }
        }
    }
	}

    /// <summary>
    /// Holds one lazily created TNetworkProvider shared by every caller of THENetworkProvider.
    /// </summary>
    public static class NetWorkProvider
    {
        private static INetworkProvider FNetworkProvider = null;


        public static INetworkProvider THENetworkProvider
        {
            get
            {
                if (FNetworkProvider == null)
                {
                    var result = new TNetworkProvider();
                    FNetworkProvider = result;
                }
                return FNetworkProvider;
            }
        }

        /// <summary>
        /// Next THENetworkProvider access creates a fresh instance with no path, resource manager,
        /// server or handlers.
        /// </summary>
        public static void RemoveNetworkProvider()
        {
            FNetworkProvider = null;
        }
    
    }
    
    
	// Global accessor for the TNetWorkProvider instance
}
