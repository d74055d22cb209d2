/*
 * Resolves configuration values through an ordered stack of security levels held in FOrdonedList
 * and writes changes back into that stack. Reads walk the stack from index 0 and take the first
 * level that holds the key, while an organized level can defer to a later level or act as an
 * enable gate. Writes go through SetString, which treats an organized level that has another level
 * after it as a gate; removals and saves target the last level, or the ApplicationSystem.dat layer
 * when the level type is ltApplicationSystem. Typed getters and setters turn booleans, numbers,
 * dates, points, rectangles, paths, lists and encrypted values into strings and back, around
 * AsString and SetString. A clone shares the lower levels, owns a copy of the last one and keeps
 * the same GUID, so its edits can be pushed back with ApplyChangeTo, ApplyDeleteFrom or ReAttatch.
 * Because of the DEBUG define at the top, every Debug.Assert in this file is compiled in, whatever
 * the build configuration.
 */
#define DEBUG

using System;

using ShineOn.Rtl;
using System.Drawing;

namespace GalnoRix
{
	/// <summary>
	/// Holds the level stack, the listener lists and the lazily built user-level list. Most members
	/// that change data look only at the last entry of FOrdonedList. Several of them
	/// (SetSecurityLayer, ClearLastLevel, SetKeyEnabled, the organized ApplyChangeTo) index Count -
	/// 1 without checking the count, so they expect at least one level to have been added.
	/// </summary>
	public class TCCHSecurConfigurationBase : ICCHSecurConfiguration
	{
		public static string INSTALLER_DATA = "System.Installer.dat";

		/// <summary>
		/// Shell folder identifiers passed to ShellGetFolderPath. In the Windows CSIDL numbering,
		/// 26 is the roaming application data folder and 28 the local application data folder.
		/// </summary>
		private const int CSIDL_APPDATA = 26;
		private const int CSIDL_LOCAL_APPDATA = 28;

		/// <summary>
		/// Identity shared between an instance and every clone built from it by the copy
		/// constructor. ApplyDeleteFrom and ApplyChangeTo compare it to accept only changes from
		/// the same family.
		/// </summary>
		protected Guid FUID;
		/// <summary>
		/// Set to true by the main constructor and copied by the clone constructor. It decides
		/// whether CreateDirectoryIfNecessary probes the roaming folder for write access or just
		/// builds the path.
		/// </summary>
		private bool FCompleteLoad = false;
		/// <summary>
		/// Chooses the write path in SetString, RemoveKey and SaveProperties. ltApplicationSystem
		/// routes work to the ApplicationSystem.dat layer, and any other value routes it to the
		/// regular stack.
		/// </summary>
		protected enumLevelType FLevelType;

		//This list containt all the interface to the IniFiles Manager.
		protected TInterfaceList FOrdonedList = null;
		//This list containt all the interface that have
		//been required by the application we need this list to be able to detacth object
		protected TInterfaceList FPropertiesListListener = null;
		/// <summary>
		/// Kept in step with FPropertiesSections by index: entry i of this list listens to the
		/// section at entry i of that one. InsertPropertiesListener and RemovePropertiesListener
		/// keep the two lists aligned, and FireKey depends on it.
		/// </summary>
		protected TInterfaceList FPropertiesListener = null;
		//This list containt the sections that we wish to detect by PropertiesListener
		protected TStringList FPropertiesSections = null;
		/// <summary>
		/// When set, DoFileNotFound calls it instead of throwing.
		/// </summary>
		protected FileNotFoundDelegate FOnFileNotFound = null;
		protected string FNameSpace = string.Empty;
		protected ICCHResMan FResMan = null;
		/// <summary>
		/// Passed by reference to the file-not-found handler, so the handler can set it. Both
		/// constructors reset it to false.
		/// </summary>
		protected bool FBreak = false;
        protected bool FUseNameSpaceInstallerData = false;
		/// <summary>
		/// Shared buffer. getSectionIterator and GetLastLevelSectionIterator clear it and refill it
		/// on each call, then wrap it in the iterator they return.
		/// </summary>
		protected TStringList FSectionKeys = null;
		/// <summary>
		/// Created on the first DeleteUserLevelKey call and reused for the life of the instance. It
		/// holds the user-level layers whose copies of a key must be removed. FUserLevelListI
		/// refers to the same list.
		/// </summary>
		protected TInterfaceList FUserLevelList = null;
		protected IInterfaceList FUserLevelListI = null;
		protected TStringList FStringList = null;
        protected string FPrefix;
        protected ICCHUnlockCodeAccessor FUnlockCodeAccessor = null;

        private TCCHListenerList<ICCHConfigurationKeyModifiedListener> FKeyModifiedListener = new TCCHListenerList<ICCHConfigurationKeyModifiedListener>();

        public bool CompleteLoad
        {
            get { return FCompleteLoad; }
            set { FCompleteLoad = value; }
        }

        public bool UseNameSpaceInstallerData
        {
            get { return FUseNameSpaceInstallerData; }
            set { FUseNameSpaceInstallerData = value; }
        }
        public string Prefix    
        {
            get { return FPrefix; }
            set { FPrefix = value; }
        }
        /// <summary>
        /// When this is null, DoFileNotFound throws an ESecurityConfigurationFileNotFound for the
        /// missing file type.
        /// </summary>
        public FileNotFoundDelegate OnFileNotFound
        {
            get { return FOnFileNotFound; }
            set { FOnFileNotFound = value; }
        }

        public ICCHUnlockCodeAccessor UnlockCodeAccessor
        {
            get { return FUnlockCodeAccessor; }
            set { FUnlockCodeAccessor = value; }
        }



		/// <summary>
		/// Builds an empty stack with a fresh GUID and the ltUserConfiguration level type. No level
		/// is added here, so levels must be appended before the stack is read or written.
		/// </summary>
		public TCCHSecurConfigurationBase(string aNameSpace, ICCHResMan aResMan)
		{
			FOrdonedList = new TInterfaceList();
			FPropertiesListListener = new TInterfaceList();
			FPropertiesListener = new TInterfaceList();
			FPropertiesSections = new TStringList();
			FNameSpace = aNameSpace;
			FUID = System.Guid.NewGuid();
			FBreak = false;
			FResMan = aResMan;
			FSectionKeys = new TStringList();
			// Fresh instances do the full load, so CreateDirectoryIfNecessary will run its write
			// test.
			FCompleteLoad = true;
			FLevelType = enumLevelType.ltUserConfiguration;
			FUseNameSpaceInstallerData = false;
		}


		/// <summary>
		/// Builds a thin copy. Every level except the last is shared by reference with
		/// aSecurConfig, and the last is replaced by its Clone(). The clone starts with no
		/// listeners, an empty namespace, no resource manager and no file-not-found handler.
		/// FLevelType is not assigned here, which is why CloneEx sets it afterwards.
		/// </summary>
		public TCCHSecurConfigurationBase(TCCHSecurConfigurationBase aSecurConfig)
		{
			//this is for cloning (thin copy)
			FCompleteLoad = false;
			FOrdonedList = null;
			FPropertiesListListener = null;
			FPropertiesListener = null;
			FPropertiesSections = null;
			FOnFileNotFound = null;
			FNameSpace = string.Empty;
			FResMan = null;
			FBreak = false;
			FUseNameSpaceInstallerData = false;
			FSectionKeys = null;
			FUserLevelList = null;
			FUserLevelListI = null;
			FStringList = null;
            FUnlockCodeAccessor = null;
            FKeyModifiedListener = new TCCHListenerList<ICCHConfigurationKeyModifiedListener>();


            FOrdonedList = new TInterfaceList();
            // A source with no levels gives a clone with an empty stack. The Count - 1 index used
            // below is only valid when the count is greater than zero.
            if (aSecurConfig.FOrdonedList.Count > 0)
            {
                // from the aSecurConfig original list, get all the elements but the last one
                for (int i = 0; i <= aSecurConfig.FOrdonedList.Count - 2; i++)
                {
                    FOrdonedList.Add(aSecurConfig.FOrdonedList[i]);
                }
                // get a clone of the aSecurConfig original list last element
                FOrdonedList.Add(((ICCHBasicSecurity)(aSecurConfig.FOrdonedList[aSecurConfig.FOrdonedList.Count - 1])).Clone());
                ((ICCHBasicSecurity)(FOrdonedList[FOrdonedList.Count - 1])).OnChangeKey = new OnChangeKeyDelegate(FireKey);
                ((ICCHBasicSecurity)(FOrdonedList[FOrdonedList.Count - 1])).OnChangeSection = new OnChangeSectionDelegate(FireSection);

            }

            // Listener lists start empty. Listeners registered on the source do not follow it into
            // the clone.
            FPropertiesListListener = new TInterfaceList();
            FPropertiesListener = new TInterfaceList();
            FPropertiesSections = new TStringList();
            // Keeping the source GUID is what lets ApplyChangeTo, ApplyDeleteFrom and ReAttatch
            // accept this clone and its source as a pair.
            FUID = aSecurConfig.FUID;
            FSectionKeys = new TStringList();
            // Replaces the false value set above with the source's flag.
            FCompleteLoad = aSecurConfig.CompleteLoad;
            FUseNameSpaceInstallerData = aSecurConfig.FUseNameSpaceInstallerData;
            FBreak = false;
        }


        /// <summary>
        /// Deletes the user-level entries from the last one down to the first, then drops the
        /// references to every list.
        /// </summary>
        ~TCCHSecurConfigurationBase()
        {
            if (FUserLevelList != null)
            {
                while (FUserLevelList.Count > 0)
                {
                    FUserLevelList.Delete(FUserLevelList.Count - 1);
                }
            }

            FUserLevelListI = null;
            FStringList = null;

            FOrdonedList = null;
            FPropertiesListListener = null;
            FPropertiesListener = null;
            FPropertiesSections = null;
            FSectionKeys = null;
        }

		/// <summary>
		/// Resolves the roaming and local application data folders. On a full load, it checks
		/// whether a file can be created in the namespace folder under the roaming folder. If not,
		/// it falls back to a RunOnce folder under the local one. CommonData comes back with a
		/// trailing separator, for example CommonData + "\N\" for namespace N. UserData keeps the
		/// raw local folder path. The result is true on every path that does not throw.
		/// </summary>
		protected bool CreateDirectoryIfNecessary(out string CommonData, out string UserData)
		{
			ShellFolders.ShellGetFolderPath(CSIDL_APPDATA, out CommonData);
			ShellFolders.ShellGetFolderPath(CSIDL_LOCAL_APPDATA, out UserData);
			bool Result;
			if (FCompleteLoad)
			{ //Creating the directories...
				//Testing if we can use CommonData !
				string FileName = CommonData + "\\" + FNameSpace + "\\Test File.tst";
				// The namespace folder is created first. File.Create can then only fail for
				// reasons such as missing write access, not because the folder is absent.
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FileName));
				System.IO.FileStream StreamTest;
				try
				{
					StreamTest = System.IO.File.Create(FileName);
				}
				catch
				{
					// Any failure to create the test file is treated as "not writable" and
					// triggers the fallback below.
					StreamTest = null;
				}
				try
				{
					if (StreamTest != null)
					{
						CommonData = CommonData + "\\" + FNameSpace + "\\";
						StreamTest.Close();
					}
					else
					{
						// The fallback path lives under the local application data folder and is
						// created here, so callers can write to it straight away.
						CommonData = UserData + "\\" + FNameSpace + "\\RunOnce\\";
						System.IO.Directory.CreateDirectory(CommonData);
					}
				}
				finally
				{
					// Runs whether or not the test file was created. The folder exists by now, and
					// File.Delete on a missing file does not throw.
					System.IO.File.Delete(FileName); //deleting file...
				}
			}
			else
				CommonData = CommonData + "\\" + FNameSpace + "\\";
			Result = true;
			return Result;
		}


        /// <summary>
        /// Reads the Windows user name and rejects it with EInvalidWindowsUserNameException if any
        /// character appears in the invalid file character set. It then stores the name under
        /// Application/Username in level 0, the first level InternalAsString reads. With an empty
        /// user name nothing is checked or written, and userName comes back empty.
        /// </summary>
        protected void SetApplicationUserName(out string userName)
        {
            userName = System.Environment.UserName;
            if (userName != "")
            {
                var invalidChar = new System.Collections.ArrayList(MELRILIXStrUtils.INVALID_WINDOWS_FILE_CHARSET);
                int i;
                for (i = 0; i < userName.Length; i++)
                {
                    if (invalidChar.Contains(userName[i]))
                    {
                        throw new EInvalidWindowsUserNameException("Invalid Windows User Name");
                    }
                }
                (((ICCHBasicSecurity)(FOrdonedList[0]))).SetData("Application", "Username", userName);
            }
        }


        /// <summary>
        /// Returns the property list of the last level, or null when the stack is empty.
        /// ApplyDeleteFrom and ApplyChangeTo use the null to return false.
        /// </summary>
        protected ICCHPropertiesList GetRootProperty()
        {
            ICCHPropertiesList ReturnValue;
            if (FOrdonedList.Count > 0)
                ReturnValue = ((ICCHBasicSecurity)(FOrdonedList[FOrdonedList.Count - 1])).PropertyList;
            else
                ReturnValue = null;
            return ReturnValue;
        }


		/// <summary>
		/// With a handler set, passes the file by reference so the handler can supply another path,
		/// and passes FBreak so it can signal a stop. Without a handler, throws an exception whose
		/// message names the file type. Any type not listed is reported as "Unknow".
		/// </summary>
		public virtual void DoFileNotFound(enumFileType aFileType, ref string aFile)
		{
            if (FOnFileNotFound != null)
            {
                OnFileNotFound(this, aFileType, ref aFile, ref FBreak);
            }
            else
            {
                if (aFileType == enumFileType.ftUser)
                {
                    throw new ESecurityConfigurationFileNotFound("File not found : User");
                }
                else if (aFileType == enumFileType.ftNetworkData)
                {
                    throw new ESecurityConfigurationFileNotFound("File not found : NetworkData");
                }
                else if (aFileType == enumFileType.ftNetworkPreferences)
                {
                    throw new ESecurityConfigurationFileNotFound("File not found : NetworkPreferences");
                }
                else if (aFileType == enumFileType.ftLocalData)
                {
                    throw new ESecurityConfigurationFileNotFound("File not found : LocalData");
                }
                else if (aFileType == enumFileType.ftLocalPreferences)
                {
                    throw new ESecurityConfigurationFileNotFound("File not found : LocalPreferences");
                }
                else if (aFileType == enumFileType.ftMELRILIXSystem)
                {
                    throw new ESecurityConfigurationFileNotFound("File not found : System");
                }
                else if (aFileType == enumFileType.ftProfil)
                {
                    throw new ESecurityConfigurationFileNotFound("File not found : Profil");
                }
                else
                {
                    throw new ESecurityConfigurationFileNotFound("File not found : Unknow");
                }
            }
		}


        /// <summary>
        /// we must clone also the user events to other managers
        /// </summary>
        /// <returns></returns>
        protected virtual ICCHSecurConfiguration InternalCloneEvents()
        {
            // Builds the thin copy and copies the file-not-found handler. It then overwrites every
            // slot of the clone's stack, including the last, with this object's levels. The clone
            // therefore reads and writes this object's own last level, whose change events still
            // go to this object's FireKey and FireSection.
            ICCHSecurConfiguration ReturnValue = null;
            var o = new TCCHSecurConfigurationBase(this);
            if (o != null)
            {
                o.FOnFileNotFound = this.FOnFileNotFound;
                ReturnValue = o;
                // The copy constructor built a list with the same count as FOrdonedList, so each
                // index written here exists.
                for (int i = 0; i < FOrdonedList.Count; i++)
                    o.FOrdonedList[i] = FOrdonedList[i];
            }
            return ReturnValue;
        }


        /// <summary>
        /// Routes the interface call to the virtual method so derived classes can change what gets
        /// cloned.
        /// </summary>
        ICCHSecurConfiguration ICCHSecurConfiguration.CloneEvents()
        {
            return InternalCloneEvents();
        }




        /// <summary>
        /// Walks the listener list by index and compares each entry's paired section name with
        /// aSection. For example, with listeners [A, B] on sections ["S", "T"], a change in "S"
        /// reaches only A. oDelete calls ItemWasDeleted, and any other operation calls
        /// ItemWasAdded. A listener registered twice for the same section is called twice.
        /// </summary>
        protected void FireKey(string aSection, string aKey, enumOperation aOperation)
        {
            //Notifies to the linked objects that
            //a detection of a change into the current setup
            //has been made so the application must know about this changes
            //Only the sections that we know are reported
            int i;
            for (i = 0; i < FPropertiesListener.Count; i++)
                if (FPropertiesSections[i] == aSection)
                {
                    if (aOperation == enumOperation.oDelete)
                        (((ICCHPropertiesListener)(FPropertiesListener[i])) as ICCHPropertiesListener).ItemWasDeleted(aSection, aKey);
                    else
                        (((ICCHPropertiesListener)(FPropertiesListener[i])) as ICCHPropertiesListener).ItemWasAdded(aSection, aKey);
                }
        }


        /// <summary>
        /// Notifies every section listener, whatever the section. oInsert calls SectionWasAdded,
        /// and any other operation calls SectionWasDeleted.
        /// </summary>
        protected void FireSection(string aSectionName, enumOperation aOperation)
        {
            //Notifies to the linked objects that
            //a detection of a change into the current setup
            //has been made so the application must know about this changes
            //this event reports that a section name was added
            //or deleted from all the sections.
            int i;
            for (i = 0; i < FPropertiesListListener.Count; i++)
            {
                var listener = (ICCHPropertiesListListener)(FPropertiesListListener[i]);
                if (aOperation == enumOperation.oInsert)
                    listener.SectionWasAdded(aSectionName);
                else
                    ((ICCHPropertiesListListener)(FPropertiesListListener[i])).SectionWasDeleted(aSectionName);
            }
        }

        #region ICCHSecurConfigurationHelper Members


        public Guid GetUID()
        {
            Guid ReturnValue = FUID;
            return ReturnValue;
        }
        #endregion


        #region ICCHSecurConfiguration Members


        /// <summary>
        /// Adds the section to the last level only. With no levels it does nothing.
        /// </summary>
        public void AddConfigurationSection(string aSectionName)
        {
            if (FOrdonedList.Count > 0)
            {
                ((ICCHBasicSecurity)(FOrdonedList[FOrdonedList.Count - 1])).AddSection(aSectionName);
            }
        }


		#region Private functions for Point and Rect convertion
		/// <summary>
		/// Writes X and Y joined by a comma; a point (3, 4) becomes "3,4". StrToPoint reads the
		/// same format back.
		/// </summary>
		private string PointToStr(Point APoint)
		{ //Convert APoint to a string
			string ReturnValue = string.Empty;
			ReturnValue = SysUtils.Format("%d,%d", new object[]{APoint.X, APoint.Y});
			return ReturnValue;
		}

		/// <summary>
		/// Stores edges, not size: a Rectangle at (10, 20) with width 30 and height 40 becomes
		/// "10,20,40,60". StrToRect turns the right and bottom edges back into width and height.
		/// </summary>
		private string RectToStr(Rectangle ARect)
		{ //Convert ARect to a string
			string ReturnValue = string.Empty;
			ReturnValue = SysUtils.Format("%d,%d,%d,%d",
				new object[]{ARect.Left, ARect.Top, ARect.Right, ARect.Bottom});
			return ReturnValue;
		}

		/// <summary>
		/// Splits at the first comma. Each part is parsed separately and falls back to the matching
		/// coordinate of ADefault. With no comma, or a comma at position 0, the whole default is
		/// returned. "7, x" gives X = 7 and ADefault.Y, and "1,2,3" passes "2,3" to the Y parse.
		/// </summary>
		private Point StrToPoint(string AString, Point ADefault)
		{ //Convert a string to a point if not possible return ADefault
			Point ReturnValue;
			string SourceString;
			SourceString = AString;
			ReturnValue = ADefault;
			string s;
			int i = SourceString.IndexOf(',');
			if (i > 0)
			{ 
				//X part
				s = (SourceString.Substring(0, i)).Trim(); //constant scanner
				ReturnValue.X = SysUtils.StrToIntDef(s, ADefault.X); //x value
				SourceString = SourceString.Remove(0, i + 1); //delete x value
				//Y part
				s = SourceString.Trim();  //constant scanner
				ReturnValue.Y = SysUtils.StrToIntDef(s, ADefault.Y); //y value
			}
			return ReturnValue;
		}

		/// <summary>
		/// Peels off left, top, right and bottom at successive commas, converting right and bottom
		/// into sizes by subtracting the parsed X and Y. "10,20,40,60" gives X 10, Y 20, Width 30,
		/// Height 40. If fewer commas are found, the fields not yet reached keep ADefault's values;
		/// for "5,6" only X is replaced, because the remainder "6" has no comma.
		/// </summary>
		private Rectangle StrToRect(string AString, Rectangle ADefault)
		{ //Convert a string to a Rect if not possible return ADefault
			Rectangle ReturnValue = ADefault;
			var SourceString = AString;
			string s;
			int i;
			i = SourceString.IndexOf(',');
			if (i > 0)
			{ 
				//left part
				s = (SourceString.Substring(0, i)).Trim(); //constant scanner
				ReturnValue.X = SysUtils.StrToIntDef(s, ADefault.Left); //left value
				SourceString = SourceString.Remove(0, i + 1); //delete left value
				i = SourceString.IndexOf(',');
				if (i > 0)
				{ 
					//top part
					s = (SourceString.Substring(0, i)).Trim(); //constant scanner
					ReturnValue.Y = SysUtils.StrToIntDef(s, ADefault.Top); //top value
					SourceString = SourceString.Remove(0, i + 1); //delete top value
					i = SourceString.IndexOf(',');
					if (i > 0)
					{ 
						//right part
						s = (SourceString.Substring(0, i)).Trim(); //constant scanner
						ReturnValue.Width = SysUtils.StrToIntDef(s, ADefault.Right) - ReturnValue.X; //right value
						SourceString = SourceString.Remove(0, i + 1); //delete right value
						//bttom part
						s = SourceString.Trim();  //constant scanner
						ReturnValue.Height = SysUtils.StrToIntDef(s, ADefault.Bottom) - ReturnValue.Y; //bttom value
					}
				}
			}
			return ReturnValue;
		}
		#endregion

        /// <summary>
        /// Returns true as soon as any level from aStartPoint onward holds the key. A start point
        /// at or past the count returns false. InternalAsString uses it to see whether a later
        /// level also defines the key.
        /// </summary>
        protected bool InternalKeyExists(string aSectionName, string aKey, int aStartPoint)
        {
            bool ReturnValue = false;
            for (int i = aStartPoint; i < FOrdonedList.Count; i++)
            {
                ReturnValue = ((ICCHBasicSecurity)(FOrdonedList[i])).KeyExists(aSectionName, aKey);
                if (ReturnValue)
                {
                    break;
                }
            }
            return ReturnValue;
        }



		/// <summary>
        /// search for a value (kind of optimal like the native function GetPrivateProfileString
		/// </summary>
		/// <param name="aSectionName">the section name in the INI file </param>
		/// <param name="aKey">the key name in the INI file </param>
		/// <param name="aDefaultValue"></param>
		/// <param name="aSkipValue">the value that was skipped bacause of an enabler equlas FALSE </param>
		/// <param name="aStopLevel">perfomance improvement. no need to read more than this level - for Stacking Security Setup </param>
		/// <param name="aSkipLevel">the level to skip - for Stacking Security Setup </param>
		/// <returns></returns>
		protected string InternalAsString(string aSectionName, string aKey, string aDefaultValue, out string aSkipValue,
			ICCHBasicSecurity aStopLevel, ICCHBasicSecurity aSkipLevel)
		{
			// Walks the stack from index 0. An organized level that has the key, with the key
			// enabled and another level after it, returns its value only when no later level holds
			// the key, or when it is the stop level. Otherwise the walk moves on. Any other level,
			// including an organized one whose key is disabled or which is last, returns its own
			// value if GetData finds the key. With [organized A = 5, basic B], the result is 5 if
			// B lacks the key and B's value if B has it.
			string ReturnValue;
			string Value;
			int i;
			ICCHOrganizedSecurity UserSecurity = null; //the user security
			ReturnValue = aDefaultValue;
			Value = aDefaultValue;
			// The out value starts as this fixed marker. Callers compare against it to tell that
			// the skip level held no value for the key, as SetString does.
			aSkipValue = "2D4E7693-B2C3-4646-9871-C1D9207C7333"; //this value is use as a Nil Skip Value

			for (i = 0; i < FOrdonedList.Count; i++)
			{
				// UserSecurity still holds the level examined on the previous pass. The walk
				// therefore stops just after aStopLevel has been read. It only stops when that
				// level is an ICCHOrganizedSecurity, because UserSecurity is filled through an
				// as-cast.
				if (!(aStopLevel != null && UserSecurity == aStopLevel))
				{ //we were asked to stop searching at this level for performance - for Stacking Security Setup
					UserSecurity = FOrdonedList[i] as ICCHOrganizedSecurity;
					// The skip level never supplies the result. When it holds the key, its value
					// goes into aSkipValue instead, in the branch below.
					if (!(aSkipLevel != null && UserSecurity == aSkipLevel)) //we were asked to skip this level reading - for Stacking Security Setup
					{ //read this level as normally
						//First test user level
						if (( UserSecurity != null
							&& (  UserSecurity.GetData(aSectionName, aKey, ref Value)
							&&  UserSecurity.KeyEnable(aSectionName, aKey))) && FOrdonedList.Count > i + 1)
						{
							//the key must have a different value in at least one level below the user level.
							if (InternalKeyExists(aSectionName, aKey, i + 1) == false|| UserSecurity == aStopLevel)
							{
								UserSecurity.GetData(aSectionName, aKey, ref Value);
								ReturnValue = Value;
								// Cleared before leaving, so the stop test at the top of the loop
								// is not affected after a hit.
								UserSecurity = null;
								break;
							}
						}
						else if (((ICCHBasicSecurity)(FOrdonedList[i])).GetData(aSectionName, aKey, ref Value))
						{
							ReturnValue = Value;
							break;
						}
					}
					else if (UserSecurity != null && UserSecurity == aSkipLevel)
					{ //special skip level for stacking setup
						if ( UserSecurity.KeyExists(aSectionName, aKey))
						{
							 UserSecurity.GetData(aSectionName, aKey, ref aSkipValue);
						}
					}
				}
				else
				{ //we were asked to do read only up to this level - for Stacking Security Setup
					break;
				}
			}
			return ReturnValue;
		}

		protected string InternalAsString(string aSectionName, string aKey, string aDefaultValue, out string aSkipValue)
		{
			return InternalAsString(aSectionName, aKey, aDefaultValue, out aSkipValue, null, null);
		}

		protected string InternalAsString(string aSectionName, string aKey, string aDefaultValue, out string aSkipValue, ICCHBasicSecurity aStopLevel)
		{
			return InternalAsString(aSectionName, aKey, aDefaultValue, out aSkipValue, aStopLevel, null);
		}


        /// <summary>
        /// AsStrings
        /// </summary>
        /// <param name="aSectionName">the section name in the INI file</param>
        /// <param name="aKey">the key name in the INI file</param>
        /// <param name="aDefaultValue">the default value in case the INI entry does not exist</param>
        /// <param name="aDelimitator">the delimiter</param>
        /// <returns></returns>
        public TStrings AsStrings(string aSectionName, string aKey, TStrings aDefaultValue, string aDelimitator)
        {
            //Here we send backs each token in a list
            TStringList ReturnValue;
            // The default list is turned into a string through its Text property and goes through
            // the same split as a stored value. Empty tokens are dropped. ";a;;b" with ";" yields
            // ["a", "b"], which matches the leading delimiter SetStrings writes.
            string Result;
            if (aDefaultValue != null)
                Result = AsString(aSectionName, aKey, aDefaultValue.Text);
            else
                Result = AsString(aSectionName, aKey, "");
            ReturnValue = new TStringList();
            if (!string.IsNullOrEmpty(Result))
            {
                var tokens = Result.Split(new string[] { aDelimitator }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens != null)
                    foreach (string token in tokens)
                        ReturnValue.Add(token);
            }
            return ReturnValue;

        }

        /// <summary>
        /// Passing null picks the three-argument overload, so the delimiter is ";" and the default
        /// is an empty list.
        /// </summary>
        public TStrings AsStrings(string aSectionName, string aKey)
        {
            return AsStrings(aSectionName, aKey, null);
        }

        public TStrings AsStrings(string aSectionName, string aKey, TStrings aDefaultValue)
        {
            return AsStrings(aSectionName, aKey, aDefaultValue, ";");
        }


        /// <summary>
        /// Looks at every level and ignores enablers. A key that a gate level disables still counts
        /// as existing if any level holds it.
        /// </summary>
        public bool KeyExists(string aSectionName, string aKey)
        {
            bool ReturnValue = false;
            int i;
            for (i = 0; i < FOrdonedList.Count; i++)
            {
                ReturnValue = ((ICCHBasicSecurity)(FOrdonedList[i])).KeyExists(aSectionName, aKey);
                if (ReturnValue)
                {
                    break;
                }
            }
            return ReturnValue;
        }

        /// <summary>
        /// The default is encoded as "1" or "0", so a missing key gives back the default. Any
        /// stored value other than exactly "1", such as "true" or "yes", reads as false.
        /// </summary>
        public bool AsBoolean(string aSectionName, string aKey, bool aDefaultValue)
        {
            bool ReturnValue;
            string Value;
            if (aDefaultValue)
                Value = "1";
            else
                Value = "0";
            Value = AsString(aSectionName, aKey, Value);
            if (Value == "1")
                ReturnValue = true;
            else
                ReturnValue = false;
            return ReturnValue;
        }


        /// <summary>
        /// The default is formatted with ToString and the stored text parsed with
        /// Convert.ToDecimal, both using the current culture. Text that does not parse returns the
        /// default. An OverflowException is not caught and reaches the caller.
        /// </summary>
        public decimal AsCurrency(string aSectionName, string aKey, decimal aDefaultValue)
        {
            decimal ReturnValue;
            try
            {
                string Value = (aDefaultValue.ToString());
                ReturnValue = Convert.ToDecimal(AsString(aSectionName, aKey, Value));
            }
            catch (System.FormatException)
            {
                ReturnValue = aDefaultValue;
            }
            return ReturnValue;
        }


        /// <summary>
        /// Same scheme as AsCurrency: current-culture ToString for the default, Convert.ToDateTime
        /// for the read, and the default on a FormatException only.
        /// </summary>
        public DateTime AsDateTime(string aSectionName, string aKey, DateTime aDefaultValue)
        {
            DateTime ReturnValue;
            try
            {
                string Value = (aDefaultValue.ToString());
                ReturnValue = Convert.ToDateTime(AsString(aSectionName, aKey, Value));
            }
            catch (System.FormatException)
            {
                ReturnValue = aDefaultValue;
            }
            return ReturnValue;
        }

        /// <summary>
        /// "12x" raises a FormatException and returns the default. A number outside the int range
        /// raises an OverflowException, which is not caught here.
        /// </summary>
        public int AsInteger(string aSectionName, string aKey, int aDefaultValue)
        {
            int ReturnValue;
            try
            {
                string Value = (aDefaultValue.ToString());
                ReturnValue = Convert.ToInt32(AsString(aSectionName, aKey, Value));
            }
            catch (System.FormatException)
            {
                ReturnValue = aDefaultValue;
            }
            return ReturnValue;
        }



        /// <summary>
        /// AsString
        /// </summary>
        /// <param name="aSectionName">the section name in the INI file</param>
        /// <param name="aKey">the key name in the INI file</param>
        /// <param name="aDefaultValue">the default value in case the INI entry does not exist</param>
        /// <returns></returns>
        public string AsString(string aSectionName, string aKey, string aDefaultValue)
        {
            // Searches the whole stack with no stop or skip level and discards the skip value.
            string ReturnValue;
            string Value;
            ReturnValue = InternalAsString(aSectionName, aKey, aDefaultValue, out Value, null);
            return ReturnValue;
        }

        public Point AsPoint(string aSectionName, string aKey, Point aDefaultValue)
        {
            Point ReturnValue;
            // The default is serialised first, so a missing key parses back to exactly
            // aDefaultValue.
            string SourceString = AsString(aSectionName, aKey, PointToStr(aDefaultValue));
            ReturnValue = StrToPoint(SourceString, aDefaultValue);
            return ReturnValue;
        }


        public Rectangle AsRect(string aSectionName, string aKey, Rectangle aDefaultValue)
        {
            Rectangle ReturnValue;
            // As with AsPoint, the default goes through RectToStr and StrToRect, so a missing key
            // returns aDefaultValue.
            string SourceString = AsString(aSectionName, aKey, RectToStr(aDefaultValue));
            ReturnValue = StrToRect(SourceString, aDefaultValue);
            return ReturnValue;
        }

        public string AsEncryptedString(string aSectionName, string aKey, string aDefaultValue)
        {
            string ReturnValue;
            TCCHEncryptionError errorEncrypting, errorDecrypting;
            // The key is looked up under its encoded name, the same encoding SetEncryptedString
            // uses. The read value, or aDefaultValue when the key is absent, then goes through
            // DecryptString. The error outputs are not examined here.
            string aKeyEncrypted = MELRILIXStrUtils.EncodeKeyName(aKey, out errorEncrypting);
            string rString = this.AsString(aSectionName, aKeyEncrypted, aDefaultValue);
            ReturnValue = MELRILIXStrUtils.DecryptString(rString, out errorDecrypting);
            return ReturnValue;
        }


        public virtual string AsPath(string aSectionName, string aKey, string aDefaultValue)
        {
            string ReturnValue;
            // The stored value is read raw, then expanded by ExpandShellPath. SetPath applies
            // CollapseShellPath before storing, so the two form a pair.
            ReturnValue = AsString(aSectionName, aKey, aDefaultValue);
            TraceLog.DeepTrace("TCCHSecurConfigurationBase.AsPath after AsString", "aSectionName=%s aKey=%s Result=%s", aSectionName, aKey, ReturnValue);
            ReturnValue = GalnoRix.TCCHVIOs.ExpandShellPath(ReturnValue);
            TraceLog.DeepTrace("TCCHSecurConfigurationBase.AsPath", "aSectionName=%s aKey=%s Result=%s", aSectionName, aKey, ReturnValue);
            return ReturnValue;
        }


        public ICCHConfiguration Clone()
        {
            var ReturnValue = this.CloneEx();
            return ReturnValue;
        }


        /// <summary>
        /// The copy constructor does not assign FLevelType, so it is copied here. Writes on the
        /// clone then take the same branch as on this object.
        /// </summary>
        public virtual ICCHSecurConfiguration CloneEx()
        {
            ICCHSecurConfiguration ReturnValue;
            var o = new TCCHSecurConfigurationBase(this);
            o.SetLevelType(this.GetLevelType());
            ReturnValue = o;
            return ReturnValue;
        }


        public TCCHNewProperties getSectionListOfProperties(string aSectionName)
        {
            System.Diagnostics.Debug.Assert(false, "not implemented");
            TCCHNewProperties ReturnValue = null;
            return ReturnValue;
        }

        public enumSecurityModeManager GetSecurityMode()
        {
            System.Diagnostics.Debug.Assert(false, "not implemented");
            enumSecurityModeManager ReturnValue = enumSecurityModeManager.sUser;
            return ReturnValue;
        }

        /// <summary>
        /// Appends to both parallel lists so the listener and its section share an index. The same
        /// listener can be registered for several sections.
        /// </summary>
        public void InsertPropertiesListener(ICCHPropertiesListener aListener, string aSectionName)
        {
            FPropertiesListener.Add(aListener);
            FPropertiesSections.Add(aSectionName);
        }

        public void InsertSectionListener(ICCHPropertiesListListener aPropertiesListListener)
        {
            FPropertiesListListener.Add(aPropertiesListListener);
        }

        /// <summary>
        /// Returns false at the first organized level that reports the key as disabled. Other level
        /// types are not consulted. An empty stack returns true.
        /// </summary>
        public bool KeyEnable(string aSection, string aKey)
        {
            bool ReturnValue = true;
            for (int i = 0; i < FOrdonedList.Count; i++)
            {
                if (FOrdonedList[i] is ICCHOrganizedSecurity)
                {
                    var o = (ICCHOrganizedSecurity)FOrdonedList[i];
                    ReturnValue = o.KeyEnable(aSection, aKey);
                    if (!ReturnValue)
                        break;
                }
            }
            return ReturnValue;
        }


        //This function is the only way to use the security manager
        public ICCHBasicSecurity GetSecurityLayerByName(string aLevelName)
        {
            // Returns the first level whose ObjectName equals aLevelName by ordinal string
            // comparison, or null. Names looked up elsewhere in this class include
            // ApplicationSystem.dat, Network.ini and Local.ini.
            ICCHBasicSecurity ReturnValue = null;
            int i;
            for (i = 0; i < FOrdonedList.Count; i++)
            {
                if (FOrdonedList[i] is ICCHBasicSecurity)
                {
                    var o = (ICCHBasicSecurity)FOrdonedList[i];
                    if (o.ObjectName == aLevelName)
                    {
                        ReturnValue = o;
                        break;
                    }
                }
            }
            return ReturnValue;
        }


        public virtual void Load()
        {
        }



        public bool LoadProperties()
        {
            bool ReturnValue = false;
            System.Diagnostics.Debug.Assert(false, "TCCHSecurConfiguration.LoadProperties No implantation");
            return ReturnValue;
        }


        //Delete the aCloneSecurityManager Keys from
        //the current level.
        //This function is often used when the object
        //was modified but not saved to disk and we want to
        //UNDO the change.
        //e.g: applying the preferences form to the application
        public bool ApplyDeleteFrom(ICCHSecurConfiguration aClonedSecurityManager)
        {
            // Collects the keys of this object's last level that the clone no longer has anywhere
            // in its stack. It removes them only after both iterators are closed, so the property
            // list is not changed while it is being walked. SectionsNames and Keys are parallel
            // lists indexed together. A key removed from the clone's last level but still present
            // in a lower level shared by both is kept.
            bool ReturnValue;
            TStringList SectionsNames = new TStringList();
            TStringList Keys = new TStringList();
            // The argument must implement ICCHSecurConfigurationHelper. If the GUIDs differ, both
            // lists stay empty and the loop below removes nothing.
            if (this.FUID == (((ICCHSecurConfigurationHelper)(aClonedSecurityManager)).GetUID()))
            {
                var rootProperty = this.GetRootProperty();
                if (rootProperty != null)
                {
                    using (var sectionIterator = rootProperty.GetIterator())
                    {
                        string sectionName;
                        while (sectionIterator.GetNextItem(out sectionName))
                        {
                            var properties = rootProperty.GetSection(sectionName);
                            using (var keyIterator = properties.GetIterator())
                            {
                                string key;
                                while (keyIterator.GetNextItem(out key))
                                {
                                    if (!aClonedSecurityManager.KeyExists(sectionName, key))
                                    {
                                        SectionsNames.Add(sectionName);
                                        Keys.Add(key);
                                    }
                                }
                            }
                        }
                    }
                    ReturnValue = true;
                }
                else
                    ReturnValue = false;
            }
            else
                ReturnValue = false;
            // Each removal goes through RemoveKey. With ltApplicationSystem it acts on the
            // ApplicationSystem.dat layer, not the last level.
            for (int i = 0; i < SectionsNames.Count; i++)
                this.RemoveKey(SectionsNames[i], Keys[i]);
            return ReturnValue;
        }


        //reverse apply, warning it uses the aClonedSecurityManager is the ownner
        //this function can only work if both objects came from the same "parent".
        public bool ApplyChangeTo(ICCHSecurConfiguration aOwnerSecurityManager, bool aValidateGUID)
        {
            // Copies every key of this object's last level into the owner through SetString, so
            // the owner's level type and enable gates decide where each value lands. Sections with
            // no keys are added explicitly because SetString would not create them. Passing false
            // for aValidateGUID accepts any owner.
            bool ReturnValue;
            if (aValidateGUID == false || this.FUID == (((ICCHSecurConfigurationHelper)(aOwnerSecurityManager)).GetUID()))
            {
                var rootProperty = this.GetRootProperty();
                if (rootProperty != null)
                {
                    using (var sectionIterator = rootProperty.GetIterator())
                    {
                        string objectName;
                        while (sectionIterator.GetNextItem(out objectName))
                        {
                            var o = (rootProperty.GetSection(objectName));
                            if (o.Count == 0)
                            {
                                // For an organized last level, a section is only created on the
                                // owner when its name splits into exactly two dot-separated
                                // tokens. For any other level type every empty section is created.
                                if (FOrdonedList[FOrdonedList.Count - 1] is ICCHOrganizedSecurity)
                                {
                                    var fOrdonedListItemLastTokens = MELRILIXStrUtils.StrTokenize(objectName, '.');
                                    //we are trying to save at a 3rd level !!, this section does not exist in the internal
                                    //structure, I wont save the section itself but only the keys
                                    if (fOrdonedListItemLastTokens.Count == 2)
                                        aOwnerSecurityManager.AddConfigurationSection(objectName);
                                }
                                else
                                    aOwnerSecurityManager.AddConfigurationSection(objectName);
                            }
                            using (var keyIterator = o.GetIterator())
                            {
                                string configurationKey;
                                while (keyIterator.GetNextItem(out configurationKey))
                                {
                                    // A key returned by the iterator is checked again before being
                                    // read. Its value is copied as a string with an empty default.
                                    if (o.KeyExists(configurationKey))
                                    {
                                        string aValue = o.AsString(configurationKey, "");
                                        aOwnerSecurityManager.SetString(objectName, configurationKey, aValue);
                                    }
                                }
                            }
                        }
                    }
                    ReturnValue = true;
                }
                else
                    ReturnValue = false;
            }
            else
            {
                // DEBUG is defined for this file, so this assertion fires whenever the GUIDs
                // differ with validation on, before false is returned.
                System.Diagnostics.Debug.Assert(false, "TCCHSecurConfiguration: Cannot attach a secur configuration that as not the same parented link (Guid <> Guid)");
                ReturnValue = false;
            }
            return ReturnValue;
        }

        public bool ApplyChangeTo(ICCHSecurConfiguration aOwnerSecurityManager)
        {
            return this.ApplyChangeTo(aOwnerSecurityManager, true);
        }

        //Apply changes to a basic security
        public bool ApplyChangeTo(ICCHOrganizedSecurity aBasicSecurity)
        {
            // Writes straight into the given level with AddSection and SetData, bypassing
            // SetString and its gates. It only runs when this object's last level is organized,
            // and returns false otherwise.
            bool ReturnValue = false;
            if (FOrdonedList[FOrdonedList.Count - 1] is ICCHOrganizedSecurity)
            {
                ICCHOrganizedSecurity fOrderedListLastItem =
                    (ICCHOrganizedSecurity)FOrdonedList[FOrdonedList.Count - 1];
                ICCHPropertiesList rootProperty = fOrderedListLastItem.PropertyList;
                if (rootProperty != null)
                {
                    using (var sectionIterator = rootProperty.GetIterator())
                    {
                        string sectionName;
                        while (sectionIterator.GetNextItem(out sectionName))
                        {
                            var properties = rootProperty.GetSection(sectionName);
                            if (properties.Count == 0)
                            {
                                aBasicSecurity.AddSection(sectionName);
                            }
                            using (var keyIterator = properties.GetIterator())
                            {
                                string Key;
                                while (keyIterator.GetNextItem(out Key))
                                {
                                    var aValue = properties.AsString(Key, "");
                                    aBasicSecurity.SetData(sectionName, Key, aValue);
                                }
                            }
                        }
                    }
                    ReturnValue = true;
                }
            }
            return ReturnValue;
        }


        /// <summary>
        /// The clone's values are copied into this object first. Only after that are keys that the
        /// clone no longer has removed from this object's last level. Together these steps make
        /// this object match the clone. Both steps check the GUID, so a clone of another
        /// configuration changes nothing.
        /// </summary>
        public bool ReAttatch(ICCHSecurConfiguration aClonedSecurityManager)
        {
            bool ReturnValue;
            ReturnValue = ((ICCHSecurConfigurationHelper)(aClonedSecurityManager)).ApplyChangeTo(this, true);
            // The delete step is skipped when the copy step returned false, so keys the clone
            // dropped stay in place in that case.
            if (ReturnValue)
                ReturnValue = this.ApplyDeleteFrom(aClonedSecurityManager);
            return ReturnValue;
        }


        public bool Backup_DoBackup(string Source, string Target)
        {
            // Copies one file and traces the outcome. Backup calls it once per matching file.
            bool ReturnValue = SecurConfigurationBase.CopyFile(Source, Target, false);
            TraceLog.Trace("TCCHSecurConfiguration.DoBackup", "Result: " + ReturnValue.ToString() + " Source: " + Source + " Target: " + Target);
            return ReturnValue;
        }

        /// <summary>
        /// Copies each .dat file directly in the namespace folder under the roaming data folder
        /// into its Bak subfolder. With namespace N, the source is the roaming folder + "\N\" and
        /// the target is that + "Bak\". An empty namespace uses the roaming folder itself. A
        /// missing source folder returns true with nothing copied. A failed copy sets false but the
        /// loop goes on. Any exception is traced and returns false.
        /// </summary>
        public bool Backup()
        {
            bool ReturnValue;
            string FCommonDataPath;
            bool Liste;
            string MySource, MyDest;
            ShineOn.Rtl.TSearchRec sr = new TSearchRec();
            ReturnValue = true;
            ShellFolders.ShellGetFolderPath(CSIDL_APPDATA, out FCommonDataPath);
            try
            {
                MySource = FileUtils.IncludeTrailingPathDelimiter(FCommonDataPath);
                if (FNameSpace.Length > 0)
                    MySource = MySource + FNameSpace + "\\";
                MyDest = MySource + "Bak";
                if (System.IO.Directory.Exists(MySource) == true)
                {
                    if (System.IO.Directory.Exists(MyDest) == false)
                        System.IO.Directory.CreateDirectory(MyDest);
                    MyDest = MyDest + "\\";
                    // FindFirst is given no attribute flags, and folders that still match are
                    // filtered below through the Attr bits.
                    int faDirectory = 0;
                    // A return of 0 means a match was found. FindClose is only reached on this
                    // path, after the loop ends.
                    if (ShineOn.Rtl.TSearchRec.FindFirst(MySource + "*.dat", faDirectory, ref sr) == 0)
                    {
                        do
                        {
                            if ((sr.Attr & (int)System.IO.FileAttributes.Directory) == 0)
                            {
                                // Files keep their names, so Restore can copy them back one to
                                // one.
                                Liste = Backup_DoBackup(MySource + sr.Name, MyDest + sr.Name);
                                if (Liste == false)
                                    ReturnValue = false;
                            }
                        }
                        while (!(TSearchRec.FindNext(ref sr) != 0));
                        // The loop above keeps going while FindNext returns 0, that is, while more
                        // matches exist.
                        TSearchRec.FindClose(ref sr);
                    }
                }
            }
            catch (Exception E)
            {
                TraceLog.Trace("TCCHSecurConfiguration.DoBackup", "Exception: " + E.Message);
                ReturnValue = false;
            }
            return ReturnValue;
        }

        public bool Restore_DoRestore(string Source, string Target)
        {
            bool ReturnValue = SecurConfigurationBase.CopyFile(Source, Target, false);
            TraceLog.Trace("TCCHSecurConfiguration.DoRestore", "Result: " + ReturnValue.ToString() + " Source: " + Source + " Target: " + Target);
            // The backup file is deleted only when the copy succeeded.
            if (ReturnValue)
                System.IO.File.Delete(Source);
            return ReturnValue;
        }


        /// <summary>
        /// Deletes every .dat file directly in Path, leaving subfolders and their contents alone.
        /// FileAttrs is reset to 0 so no attribute flags are passed to FindFirst.
        /// </summary>
        public void Restore_DeleteFiles(string Path, ref int FileAttrs, ref ShineOn.Rtl.TSearchRec sr)
        {
            FileAttrs = 0;
            if (ShineOn.Rtl.TSearchRec.FindFirst(Path + "*.dat", FileAttrs, ref sr) == 0)
            {
                do
                {
                    if ((sr.Attr & (int)System.IO.FileAttributes.Directory) == 0)
                        System.IO.File.Delete(Path + sr.Name);
                }
                while (!(ShineOn.Rtl.TSearchRec.FindNext(ref sr) != 0));
                ShineOn.Rtl.TSearchRec.FindClose(ref sr);
            }
        }


        /// <summary>
        /// Replaces the live .dat files of the namespace folder with those in Bak. It removes the
        /// current files, copies each backup back, which deletes the backup once its copy succeeds,
        /// and then deletes the Bak folder. Any exception is traced and returns false.
        /// </summary>
        public bool Restore()
        {
            bool ReturnValue;
            string FCommonDataPath;
            bool Liste;
            string MySource, MyDest;

            ShineOn.Rtl.TSearchRec sr = new TSearchRec();
            int faDirectory = 0;

            ReturnValue = true;
            ShellFolders.ShellGetFolderPath(CSIDL_APPDATA, out FCommonDataPath);
            try
            {
                MySource = FileUtils.IncludeTrailingPathDelimiter(FCommonDataPath) + FNameSpace + "\\";
                MyDest = MySource + "Bak\\";
                // Checked before anything is deleted. A missing or empty Bak folder returns false
                // and leaves the live files untouched.
                if (!System.IO.Directory.Exists(MyDest) || System.IO.Directory.GetFiles(MyDest, "*.dat").Length == 0)
                    return false;
                // The live files are removed before the copies, so the folder ends up holding only
                // what the backup contained.
                Restore_DeleteFiles(MySource, ref faDirectory, ref sr);
                faDirectory = 0;
                if (ShineOn.Rtl.TSearchRec.FindFirst(MyDest + "*.dat", faDirectory, ref sr) == 0)
                {
                    do
                    {
                        if ((sr.Attr & (int)System.IO.FileAttributes.Directory) == 0)
                        {
                            Liste = Restore_DoRestore(MyDest + sr.Name, MySource + sr.Name);
                            if (Liste == false)
                                ReturnValue = false;
                        }
                    }
                    while (!(TSearchRec.FindNext(ref sr) != 0));
                    TSearchRec.FindClose(ref sr);
                }
                MyDest = MySource + "Bak";
                // Directory.Delete without the recursive flag throws when the folder is not empty.
                // If a copy failed and its backup file remained, this throws and the catch below
                // returns false.
                System.IO.Directory.Delete(MyDest);
            }
            catch (Exception E)
            {
                TraceLog.Trace("TCCHSecurConfiguration.DoRestore", "Exception: " + E.Message);
                ReturnValue = false;
            }
            return ReturnValue;
        }


        /// <summary>
        /// Empties the in-memory property list of the last level. Nothing is saved here;
        /// SaveProperties writes the change.
        /// </summary>
        public void ClearLastLevel()
        {
            ICCHBasicSecurity aCurrentLevel = this.GetSecurityLayerByIndex(FOrdonedList.Count - 1);
            if (aCurrentLevel != null)
            {
                aCurrentLevel.PropertyList.Empty();
            }
        }


        //This function is the only way to use the security manager
        protected ICCHBasicSecurity GetSecurityLayerByIndex(int aLevelIndex)
        {
            // The index is not range-checked here. An entry that does not implement
            // ICCHBasicSecurity gives null.
            ICCHBasicSecurity ReturnValue = null;
            if (FOrdonedList[aLevelIndex] is ICCHBasicSecurity)
            {
                var o = FOrdonedList[aLevelIndex] as ICCHBasicSecurity;
                ReturnValue = o;
            }
            return ReturnValue;
        }


        //Hummm use the SetSecurityLayer always at the end of
        //the stack.
        public void SetSecurityLayer(ICCHBasicSecurity aBasicSecurity)
        {
            // The new layer takes the name and the change listeners of the one it replaces.
            var replaced = (ICCHBasicSecurity)FOrdonedList[FOrdonedList.Count - 1];
            aBasicSecurity.ObjectName = replaced.ObjectName;
            aBasicSecurity.OnChangeKey = replaced.OnChangeKey;
            aBasicSecurity.OnChangeSection = replaced.OnChangeSection;
            // Replaces in place, so the stack size and the position of the lower levels are
            // unchanged.
            FOrdonedList[FOrdonedList.Count - 1] = aBasicSecurity;
        }


        public void RemovePropertiesListener(ICCHPropertiesListener aListener, string aSectionName)
        {
            // The value returned by Remove is used as the position of the removed listener, and
            // the section at that position is deleted to keep the two lists aligned. aSectionName
            // is not consulted, so the entry removed is the listener's first registration.
            var index = FPropertiesListener.Remove(aListener);

            if (index >= 0 && index < FPropertiesSections.Count)
            {
                FPropertiesSections.Delete(index);
            }
        }


        public void RemoveSectionListener(ICCHPropertiesListListener aPropertiesListListener)
        {
            FPropertiesListListener.Remove(aPropertiesListListener);
        }


        /// <summary>
        /// With ltApplicationSystem the key is removed from the ApplicationSystem.dat layer when
        /// that layer exists, and the result stays false. For any other level type it is removed
        /// from the last level, and that level's answer is returned.
        /// </summary>
        public virtual bool RemoveKey(string aSectionName, string aKey)
        {
            bool ReturnValue = false;
            var AppSystem = GetSecurityLayerByName("ApplicationSystem.dat");
            if (FLevelType == enumLevelType.ltApplicationSystem)
            {
                if (AppSystem != null)
                    AppSystem.RemoveKey(aSectionName, aKey);
            }
            else
            {
                ReturnValue = false;
                if (FOrdonedList.Count > 0)
                    ReturnValue = ((ICCHBasicSecurity)(FOrdonedList[FOrdonedList.Count - 1])).RemoveKey(aSectionName, aKey);
            }
            return ReturnValue;
        }


        /// <summary>
        /// Acts on the last level only. An empty stack returns false.
        /// </summary>
        public bool RemoveSection(string aSectionName)
        {
            bool ReturnValue = false;
            if (FOrdonedList.Count > 0)
                ReturnValue = ((ICCHBasicSecurity)(FOrdonedList[FOrdonedList.Count - 1])).RemoveSection(aSectionName);
            return ReturnValue;
        }


        //This function save the properties
        public virtual bool SaveProperties()
        {
            // With ltApplicationSystem, the ApplicationSystem.dat layer is saved first, and the
            // last level is saved in every case. The result only reports whether a last level
            // exists. When ApplicationSystem.dat is itself the last level, it is saved twice.
            TraceLog.Trace("TCCHSecurConfiguration.SaveProperties", "Saving Properties");
            bool ReturnValue;
            if (FLevelType == enumLevelType.ltApplicationSystem)
            {
                var AppSystem = GetSecurityLayerByName("ApplicationSystem.dat");
                if (AppSystem != null)
                    AppSystem.Save();
            }
            if (FOrdonedList.Count > 0)
            {
                ReturnValue = true;
                ((ICCHBasicSecurity)(FOrdonedList[FOrdonedList.Count - 1])).Save();
            }
            else
                ReturnValue = false;
            return ReturnValue;
        }


        /// <summary>
        /// Writes "1" or "0", the only forms AsBoolean reads back as the matching value.
        /// </summary>
        public bool SetBoolean(string aSectionName, string aKey, bool aValue)
        {
            bool ReturnValue;
            if (aValue)
                ReturnValue = SetString(aSectionName, aKey, "1");
            else
                ReturnValue = SetString(aSectionName, aKey, "0");
            return ReturnValue;
        }



        /// <summary>
        /// Formatted with the current culture, the same culture AsCurrency parses with.
        /// </summary>
        public bool SetCurrency(string aSectionName, string aKey, decimal aValue)
        {
            bool ReturnValue;
            string Value = (aValue.ToString());
            ReturnValue = SetString(aSectionName, aKey, Value);
            return ReturnValue;
        }


        public bool SetDateTime(string aSectionName, string aKey, DateTime aValue)
        {
            bool ReturnValue;
            string Value = (aValue.ToString());
            ReturnValue = SetString(aSectionName, aKey, Value);
            return ReturnValue;
        }


        public bool SetInteger(string aSectionName, string aKey, int aValue)
        {
            bool ReturnValue;
            string Value = (aValue.ToString());
            ReturnValue = SetString(aSectionName, aKey, Value);
            return ReturnValue;
        }


        public enumLevelType GetLevelType()
        {
            enumLevelType ReturnValue = FLevelType;
            return ReturnValue;
        }


        /// <summary>
        /// Changing the level type switches which branch SetString, RemoveKey and SaveProperties
        /// take from the next call on.
        /// </summary>
        public void SetLevelType(enumLevelType aLevelType)
        {
            FLevelType = aLevelType;
        }

        public void SetMRULanguage(string Language)
        {

        }

        public virtual bool SetPath(string aSectionName, string aKey, string aValue)
        {
            bool ReturnValue;
            // The path is collapsed before storing. AsPath expands it again on read.
            string ValueToSave = TCCHVIOs.CollapseShellPath(aValue);
            TraceLog.DeepTrace("TCCHSecurConfiguration.SetPath", "aSectionName=%s aKey=%s aValue=%s ValueToSave=%s", aSectionName, aKey, aValue, ValueToSave);
            ReturnValue = SetString(aSectionName, aKey, ValueToSave);
            return ReturnValue;
        }


        public bool SetEncryptedString(string aSectionName, string aKey, string aValue)
        {
            bool ReturnValue;
            TCCHEncryptionError errorEncrypting, errorDecrypting;
            // The key name is encoded and the value encrypted, so AsEncryptedString finds the
            // entry under the same encoded name.
            ReturnValue = SetString(aSectionName, MELRILIXStrUtils.EncodeKeyName(aKey, out errorEncrypting),
                MELRILIXStrUtils.EncryptString(aValue, out errorDecrypting));
            return ReturnValue;
        }


        /// <summary>
        /// Each item is prefixed by the delimiter: ["a", "b"] with ";" becomes ";a;b", and an empty
        /// list writes "". A null list writes nothing and returns false. On read, AsStrings drops
        /// the empty leading token, and an item that contains the delimiter comes back as two
        /// items.
        /// </summary>
        public bool SetStrings(string aSectionName, string aKey, TStrings aValue, string aDelimitator)
        {
            System.Diagnostics.Debug.Assert(aDelimitator != "", "TCCHSecurConfiguration.SetStrings No delimitator");
            bool ReturnValue = false;
            if (aValue == null)
                return ReturnValue;
            string Value = "";
            for (int i = 0; i < aValue.Count; i++)
            {
                Value = Value + aDelimitator + aValue[i];
            }
            ReturnValue = SetString(aSectionName, aKey, Value);
            return ReturnValue;
        }

        public bool SetStrings(string aSectionName, string aKey)
        {
            // Null selects the three-argument overload, which returns false without writing.
            return SetStrings(aSectionName, aKey, null);
        }

        public bool SetStrings(string aSectionName, string aKey, TStrings aValue)
        {
            return SetStrings(aSectionName, aKey, aValue, ";");
        }


        public bool SetPoint(string aSectionName, string aKey, Point aValue)
        {
            bool ReturnValue = SetString(aSectionName, aKey, PointToStr(aValue));
            return ReturnValue;
        }


        public bool SetRect(string aSectionName, string aKey, Rectangle aValue)
        {
            bool ReturnValue = SetString(aSectionName, aKey, RectToStr(aValue));
            return ReturnValue;
        }


        public virtual bool SetString(string aSectionName, string aKey, string aValue)
        {
            // Avoids storing a value the stack would already yield. When the value read without
            // this write equals aValue, the redundant copies are removed instead and true is
            // returned. Otherwise the loop walks the stack, stops at the first organized gate that
            // disables the key, and writes into the levels the branch allows. When
            // ApplicationSystem.dat is absent in the ltApplicationSystem branch, nothing happens
            // and false is returned.
            bool ReturnValue;
            int i;
            ICCHOrganizedSecurity UserSecurity;
            string Value;
            ICCHBasicSecurity Value2;
            ICCHBasicSecurity aSystemProfile = null; //the system security
            ICCHBasicSecurity AppSystem;

            ReturnValue = false;
            AppSystem = GetSecurityLayerByName("ApplicationSystem.dat");
            if (FLevelType == enumLevelType.ltApplicationSystem)
            {
                if (AppSystem != null)
                {
                    //when we set the same value in the Application_System as the original value
                    //we delete the key in the Application_System file
                    //it will be useless to keep it.
                    //Ex. if connexion is on LAN ant the setting has a modifier on majeur minor
                    //because of that modifier setting remais a ltSystem and is mark as LAN, the
                    //user changes it's major minor to XX.YY and before validating these changes
                    //changes the connexion to LOCAL, in this case the setting becomes ltApplication
                    //and remains at the same value as before
                    if (InternalAsString(aSectionName, aKey, "2D4E7693-B2C3-4646-9871-C1D9207C7333", out Value, AppSystem) == aValue)
                    {
                        ReturnValue = true;
                        this.DeleteUserLevelKey(aSectionName, aKey);
                        return ReturnValue;
                    }
                    for (i = 0; i < FOrdonedList.Count; i++)
                    {
                        //update the file
                        UserSecurity = FOrdonedList[i] as ICCHOrganizedSecurity;
                        if (UserSecurity != null)
                        {
                            // Remembers the organized level just seen, so the tests below can tell
                            // whether it is the ApplicationSystem.dat layer.
                            aSystemProfile = UserSecurity;
                        }
                        // An organized level that has a level after it and is not
                        // ApplicationSystem.dat acts as a gate: a disabled key ends the walk with
                        // false.
                        if (UserSecurity != null && FOrdonedList.Count > i + 1 && aSystemProfile != null && aSystemProfile != AppSystem)
                        {
                            ReturnValue = false;
                            if (!UserSecurity.KeyEnable(aSectionName, aKey))
                                break;
                        }
                        else if (UserSecurity != null && aSystemProfile != null && aSystemProfile == AppSystem)
                        {
                            //set the value in the application level
                            ReturnValue = ((ICCHBasicSecurity)(FOrdonedList[i])).SetData(aSectionName, aKey, aValue);
                            this.DeleteUserLevelKey(aSectionName, aKey);
                        }
                    }
                }
            }
            else
            {
                //if the level type is LocalData, NetworkData or user security
                //The security setup may be situated at the last position.
                //If the FOrderedList.Count = 1 .. there is no level at all
                ReturnValue = false;
                AppSystem = GetSecurityLayerByName("ApplicationSystem.dat");
                // Reads the value the stack yields with the ApplicationSystem.dat layer skipped.
                // Value receives that layer's own value, or the marker when it lacks the key.
                if (InternalAsString(aSectionName, aKey, "2D4E7693-B2C3-4646-9871-C1D9207C7333", out Value, null, AppSystem) == aValue)
                {
                    if (AppSystem != null)
                        AppSystem.RemoveKey(aSectionName, aKey);
                    Value2 = FOrdonedList[FOrdonedList.Count - 1] as ICCHBasicSecurity;
                    //Let's say aValue = '5' , Value = '5 OR '6' AND value 2 = '6'
                    //the setting "VersionMinor" is 5 by Registery setup BUT is hard coded
                    //as 6, so VersionMinor will  return 6, but we can't add this value
                    //into the registery since there we use: AsXXX: read all the Level
                    //SetXxx: Set the value in the "last" availlable level
                    //In this case i am forced to use a different procedure to set the value
                    if (AppSystem != null && Value != "2D4E7693-B2C3-4646-9871-C1D9207C7333" && Value != aValue && Value2 != null)
                        Value2.SimulateSetData(aSectionName, aKey, aValue);
                    ReturnValue = true;
                    return ReturnValue;
                }
                for (i = 0; i < FOrdonedList.Count; i++)
                {
                    // An organized level with a level after it is a gate. Every other level gets
                    // SetData. With [organized A, basic B, basic C] and the key enabled in A, both
                    // B and C are written and the result is C's.
                    if (FOrdonedList[i] is ICCHOrganizedSecurity && FOrdonedList.Count > i + 1)
                    {
                        UserSecurity = FOrdonedList[i] as ICCHOrganizedSecurity;
                        ReturnValue = false;
                        if (!UserSecurity.KeyEnable(aSectionName, aKey))
                            break;
                    }
                    else
                        ReturnValue = ((ICCHBasicSecurity)(FOrdonedList[i])).SetData(aSectionName, aKey, aValue);
                }
            }
            return ReturnValue;
        }


        /// <summary>
        /// Checks only the leading run of organized levels that have a level after them, and stops
        /// at the first level outside that run. A false answer does not end the loop, so the result
        /// is the last gate's answer. [A disabled, B enabled, basic C] returns true, where
        /// KeyEnable would return false. An empty stack returns true.
        /// </summary>
        public bool Enable(string aSectionName, string aKey)
        {
            bool ReturnValue = true;
            for (int i = 0; i < FOrdonedList.Count; i++)
            {

                if (FOrdonedList[i] is ICCHOrganizedSecurity && FOrdonedList.Count > i + 1)
                {
                    var o = FOrdonedList[i] as ICCHOrganizedSecurity;
                    ReturnValue = o.KeyEnable(aSectionName, aKey);
                }
                else
                {
                    break;
                }
            }
            return ReturnValue;
        }


        private void DeleteUserLevelKey_LoadLevel(ref ICCHBasicSecurity userLayer, ref string tmpPath)
        {
            //here is a little trick since this level is not in the
            //stack security manager, we dont want this layer to
            //be freed when the stack manager is done
            if (userLayer != null)
            {
                // The stack's own layer for this file, when found, is added first so the key is
                // also removed from it.
                FUserLevelList.Add(userLayer);
            }
            // The separate user file is loaded only when its path differs, ignoring case, from the
            // path stored under ConfigurationFiles/ini and the file exists on disk. The layer
            // created here lives only in FUserLevelList.
            if (
            tmpPath.ToLower().CompareTo(AsString("ConfigurationFiles", "ini", "").ToLower()) != 0
                && System.IO.File.Exists(tmpPath))
            {
                userLayer = new TCCHUserSecurity();
                userLayer.Initialize(tmpPath);
                userLayer.Load();
                if (userLayer != null)
                {
                    FUserLevelList.Add(userLayer);
                }
            }

        }

        /// <summary>
        /// Removes and saves only when the layer holds the key, so files that lack it are not
        /// rewritten.
        /// </summary>
        private void DeleteUserLevelKey_DeleteTheKey(ref ICCHBasicSecurity userLayer, string aSectionName, string aKey)
        {
            if (userLayer != null)
            {
                if (userLayer.KeyExists(aSectionName, aKey))
                {
                    userLayer.RemoveKey(aSectionName, aKey);
                    userLayer.Save();
                }
            }
        }

        /// <summary>
        /// Delete the key in the User_Level(s)
        /// </summary>
        /// <param name="aSectionName"></param>
        /// <param name="aKey"></param>
        /// <returns></returns>
        protected bool DeleteUserLevelKey(string aSectionName, string aKey)
        {
            // Builds FUserLevelList on the first call only. Network layers are included when
            // Application/IsNetwork reads as true at that moment, and later calls reuse the list
            // unchanged. The result is FillUserList's answer on the call that builds the list and
            // false on later calls. The user files sit at the roaming folder + "\" + namespace +
            // "\User.Network.ini" or "\User.Local.ini".
            bool ReturnValue = false;
            string tmpPath;
            ICCHBasicSecurity userLayer;
            string CommonAppDataPath;
            if (FUserLevelList == null)
            {
                //this part of the code wont be process unless
                //we try to modify a Last_Level saved value like:
                //the username ..orher cases must be manage
                //I do this only to increase performance
                FUserLevelList = new TInterfaceList();
                FUserLevelListI = FUserLevelList;
                ShellFolders.ShellGetFolderPath(CSIDL_APPDATA, out CommonAppDataPath);
                if (this.AsBoolean("Application", "IsNetwork", false) == true)
                {
                    tmpPath = FileUtils.IncludeTrailingPathDelimiter(CommonAppDataPath)
                                + FNameSpace + "\\User.Network.ini";
                    userLayer = this.GetSecurityLayerByName("Network.ini");
                    DeleteUserLevelKey_LoadLevel(ref userLayer, ref tmpPath);
                }
                tmpPath = FileUtils.IncludeTrailingPathDelimiter(CommonAppDataPath)
                            + FNameSpace + "\\User.Local.ini";
                userLayer = this.GetSecurityLayerByName("Local.ini");
                DeleteUserLevelKey_LoadLevel(ref userLayer, ref tmpPath);
                // Gives derived classes a chance to append further layers before the deletion loop
                // runs.
                ReturnValue = FillUserList(FUserLevelList);
            }
            for (int i = 0; i < FUserLevelList.Count; i++)
            {
                userLayer = ((ICCHBasicSecurity)(FUserLevelList[i]));
                DeleteUserLevelKey_DeleteTheKey(ref userLayer, aSectionName, aKey);
            }
            return ReturnValue;
        }



        /// <summary>
        /// Acts on the last level only, and only when it is organized. Otherwise the call does
        /// nothing.
        /// </summary>
        public void SetKeyEnabled(string aSectionName, string aKey, bool aValue)
        {
            if (FOrdonedList[FOrdonedList.Count - 1] is ICCHOrganizedSecurity)
            {
                var o = FOrdonedList[FOrdonedList.Count - 1] as ICCHOrganizedSecurity;
                o.SetKeyEnable(aSectionName, aKey, aValue);
            }
        }


        /// <summary>
        /// Gathers the key names of aSectionName across all levels into FSectionKeys without
        /// duplicates. Organized levels store entries as sections named "section.key", so
        /// "Window.Left" contributes "Left" when aSectionName is "Window". Basic levels contribute
        /// the keys of the section itself. Keys appear in the order the levels and iterators yield
        /// them, and the returned iterator wraps FSectionKeys, which the next call clears.
        /// </summary>
        public IIterator<object> getSectionIterator(String aSectionName)
        {
            IIterator<object> ReturnValue;
            int i;
            ICCHBasicSecurity o;
            TCCHNewProperties aProperties;
            string TokenKeys;
            string LevelSectionname = String.Empty;

            FSectionKeys.Clear();  //to set the same code under the CPP dll
            FSectionKeys.Duplicates = TDuplicates.dupIgnore;

            //Run throug this list and show which level contains
            //this (aSectionName) section, and arrange all keys
            for (i = 0; i < FOrdonedList.Count; i++)
            {
                if (FOrdonedList[i] is ICCHOrganizedSecurity)
                {
                    o = FOrdonedList[i] as ICCHOrganizedSecurity;
                    using (var sectionIterator = o.PropertyList.GetIterator())
                    {
                        string sectionName;
                        while (sectionIterator.GetNextItem(out sectionName))
                        {
                            //Warning
                            //the enabler value is it mapped to a subvalue , ignore it
                            if (o.PropertyList.SectionExist(sectionName))
                            {
                                // The part before the first dot is compared with aSectionName, and
                                // the text after that first dot becomes the key name. The
                                // assertion expects exactly two tokens.
                                TStrings Tokens = MELRILIXStrUtils.StrTokenize(sectionName, '.');
                                System.Diagnostics.Debug.Assert(Tokens.Count == 2, "TCCHOrganizedSecurity SetData faild parsing");
                                TokenKeys = (Tokens[0]);
                                //parsing the section 2
                                int aIndex = sectionName.IndexOf('.');
                                System.Diagnostics.Debug.Assert(aIndex > 0 && aIndex + 1 <= sectionName.Length, "slip key not valid");
                                if (aIndex > 0 && aIndex + 1 <= sectionName.Length)
                                {
                                    LevelSectionname = sectionName.Substring(aIndex + 1);
                                }
                                Tokens = null;
                                if (TokenKeys == aSectionName)
                                {
                                    //if it's already in the list .. don't add it twice
                                    if (FSectionKeys.IndexOf(LevelSectionname) < 0)
                                        FSectionKeys.Add(LevelSectionname);
                                }
                            }
                        }
                    }
                }
                else if (FOrdonedList[i] is ICCHBasicSecurity)
                {
                    o = FOrdonedList[i] as ICCHBasicSecurity;
                    aProperties = o.PropertyList.GetSection(aSectionName);
                    if (aProperties != null)
                    {
                        //here we must arrange all
                        //we must take care that the 
                        //keyList contains all keys
                        using (var keyIterator = aProperties.GetIterator())
                        {
                            string aKey;
                            while (keyIterator.GetNextItem(out aKey))
                            {
                                if (FSectionKeys.IndexOf(aKey) < 0)
                                    FSectionKeys.Add(aKey);
                            }
                        }
                    }
                }
            }
            ReturnValue = new TCCHSecurConfigIterator(FSectionKeys);
            return ReturnValue;
        }


        /// <summary>
        /// Same gathering as getSectionIterator for the level at aIndexLevel only. It appends to
        /// FSectionKeys without clearing it; clearing is the caller's job.
        /// </summary>
        private void GetSectionIteratorForOneLevel(String aSectionName, int aIndexLevel)
        {
            int i;
            TStrings Tokens;
            ICCHBasicSecurity o;
            TCCHNewProperties aProperties;
            string TokenKeys;
            string LevelSectionname = String.Empty;

            if (FOrdonedList[aIndexLevel] is ICCHOrganizedSecurity)
            {
                o = FOrdonedList[aIndexLevel] as ICCHOrganizedSecurity;
                using (var sectionIterator = o.PropertyList.GetIterator())
                {
                    string sectionName;
                    while (sectionIterator.GetNextItem(out sectionName))
                    {
                        //Warning
                        //the enabler value is it mapped to a subvalue , ignore it
                        if (o.PropertyList.SectionExist(sectionName))
                        {
                            Tokens = MELRILIXStrUtils.StrTokenize(sectionName, '.');
                            TokenKeys = (Tokens[0]);
                            //parsing the section 2
                            i = sectionName.IndexOf('.');
                            System.Diagnostics.Debug.Assert(i > 0 && (i + 1 <= sectionName.Length), "slip key not valid");
                            if (i > 0 && (i + 1 <= sectionName.Length))
                            {
                                LevelSectionname = sectionName.Substring(i + 1);
                            }
                            Tokens = null;
                            if (TokenKeys == aSectionName)
                            {
                                //if it's already in the list .. don't add it twice
                                if (FSectionKeys.IndexOf(LevelSectionname) < 0)
                                    FSectionKeys.Add(LevelSectionname);
                            }
                        }
                    }
                }
            }
            else if (FOrdonedList[aIndexLevel] is ICCHBasicSecurity)
            {
                o = FOrdonedList[aIndexLevel] as ICCHBasicSecurity;
                aProperties = o.PropertyList.GetSection(aSectionName);
                if (aProperties != null)
                {
                    //here we must arrange all
                    //we must take care that the 
                    //keyList contains all keys
                    using (var keyIterator = aProperties.GetIterator())
                    {
                        string aKey;
                        while (keyIterator.GetNextItem(out aKey))
                        {
                            if (FSectionKeys.IndexOf(aKey) < 0)
                                FSectionKeys.Add(aKey);
                        }
                    }
                }
            }
        }

        public IIterator<object> GetLastLevelSectionIterator(string aSectionName)
        {
            IIterator<object> ReturnValue;
            FSectionKeys.Clear();  //to set the same code under the CPP dll
            FSectionKeys.Duplicates = TDuplicates.dupIgnore;
            // Only the last level is scanned, so keys held only by lower levels do not appear.
            GetSectionIteratorForOneLevel(aSectionName, FOrdonedList.Count - 1);
            ReturnValue = new TCCHSecurConfigIterator(FSectionKeys);
            return ReturnValue;
        }

        /// <summary>
        /// Counts the distinct first dot-tokens of the last level's section names. Sections "A.x",
        /// "A.y" and "B.z" count as 2. The list is rebuilt on every call.
        /// </summary>
        public int GetLastLevelSectionsCount()
        {
            int ReturnValue;
            var aSectionsList = new TStringList();
            aSectionsList.Duplicates = TDuplicates.dupIgnore;
            aSectionsList.Sorted = true;
            BuildListOneLevel(aSectionsList, FOrdonedList.Count - 1);
            ReturnValue = aSectionsList.Count;
            aSectionsList = null;
            return ReturnValue;
        }

        /// <summary>
        ///  function to get the SECTION name base on index
        /// </summary>
        /// <param name="aSectionIndex"></param>
        /// <returns></returns>
        public string GetLastLevelSectionNameAt(int aSectionIndex)
        {
            // Rebuilds the same sorted, duplicate-free list GetLastLevelSectionsCount counts, so
            // indexes 0 to count - 1 line up with it. The index is not checked here.
            string ReturnValue;
            var aSectionsList = new TStringList();
            aSectionsList.Duplicates = TDuplicates.dupIgnore;
            aSectionsList.Sorted = true;
            BuildListOneLevel(aSectionsList, FOrdonedList.Count - 1);
            ReturnValue = aSectionsList[aSectionIndex];
            aSectionsList = null;
            return ReturnValue;
        }

        /// <summary>
        /// Adds the part before the first dot of each section name in the given level. The caller's
        /// Sorted and dupIgnore settings handle ordering and repeats.
        /// </summary>
        private void BuildListOneLevel(TStringList aSectionsList, int aLevelIndex)
        {
            TStrings Tokens;
            string TokenKeys;
            ICCHBasicSecurity o = this.GetSecurityLayerByIndex(aLevelIndex);
            if (o != null)
            {
                if (FOrdonedList[aLevelIndex] is ICCHBasicSecurity)
                {
                    o = FOrdonedList[aLevelIndex] as ICCHBasicSecurity;
                    using (var sectionIterator = o.PropertyList.GetIterator())
                    {
                        string sectionName;
                        while (sectionIterator.GetNextItem(out sectionName))
                        {
                            //Warning
                            //the enabler value is it mapped to a subvalue , ignore it
                            if (o.PropertyList.SectionExist(sectionName))
                            {
                                Tokens = MELRILIXStrUtils.StrTokenize(sectionName, '.');
                                TokenKeys = (Tokens[0]);
                                Tokens = null;
                                //perform an insert to the sorted list for sorting
                                aSectionsList.Add(TokenKeys);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Hook called once by DeleteUserLevelKey with FUserLevelList, so derived classes can add
        /// more user layers. This version adds nothing and returns true.
        /// </summary>
        protected virtual bool FillUserList(TInterfaceList aList)
        {
            return true;
        }


        #endregion

        public void InsertKeyModifiedListener(ICCHConfigurationKeyModifiedListener aKeyModifiedListener)
        {
            FKeyModifiedListener.Add(aKeyModifiedListener);
        }

        public void RemoveKeyModifiedListener(ICCHConfigurationKeyModifiedListener aKeyModifiedListener)
        {
            FKeyModifiedListener.Remove(aKeyModifiedListener);
        }

    }

}
