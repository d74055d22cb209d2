/*
 * Represents one row of the groups table and the operations on it. Each group shares its
 * collection's TDBISAMQuery cursor and remembers its own row by bookmark. Getters jump to that
 * bookmark when the cursor is elsewhere, read one column and jump back, while setters write to
 * whatever row the cursor is on. Network and local configurations load lazily on first use and
 * need ResMan; missing configuration files are redirected to a per-group file under GroupsFiles.
 * Delete and paste remove or move users through user collections and return false on errors that
 * MELRILIXShouldReRaise doesn't ask to rethrow.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace GalnoRix
{
    public class TGroup : TServerSingleItem, IGroup
    {
		private IUsers FUsers = null;
		private ICCHConfiguration FConfiguration = null;
		private ICCHConfiguration FLocalConfiguration = null;
		private ICCHResMan FResMan = null;
		public ICCHResMan ResMan
		{
			get { return FResMan; }
			set { FResMan = value; }
		}
		private bool FModeConvert = false;

		public TGroup(IServer aOwner, String aDatabaseName, TDBISAMQuery aTable, bool aModeConvert)
			: base(aOwner, aDatabaseName, aTable)
		{
			Server = aOwner;
			Table = aTable;
			DatabaseName = aDatabaseName;
			FModeConvert = aModeConvert;
            TraceLog.DebugTrace(new String[] { "devuser" }, "create group");
        }

		/// <summary>
		/// The finalizer only traces and clears references. It runs at garbage collection, not at
		/// any fixed point.
		/// </summary>
		~TGroup()
		{
            TraceLog.DebugTrace(new String[] { "devuser" }, "destroy group");
            FConfiguration = null;
            FLocalConfiguration = null;
		}

		public ICCHConfiguration Configuration()
		{
			// Built once ResMan is available. With no ResMan the result stays null and loading is
			// retried on the next call.
			if (FConfiguration == null)
			{
				if (ResMan != null)
				{
					TCCHSecurConfiguration config = new TCCHSecurConfiguration(enumSecurityModeManager.sNetwork, enumLevelType.ltUserConfiguration, ResMan.GetString("VersionConstant\\DIRECTORY_NAME_SPACE"), ResMan);
					if (FModeConvert)
						config.CompleteLoad = false;
					// The missing-file handler and, in convert mode, the disabled CompleteLoad are
					// set before Load so they apply to that call.
					config.OnFileNotFound = FileNotFound;
					config.Load();
					FConfiguration = config;
				}
			}
			return FConfiguration;
		}

		public ICCHConfiguration LocalConfiguration()
		{
			// Same lazy pattern as Configuration, but it uses local security mode and is cached
			// separately.
			if (FLocalConfiguration == null)
			{
				if (ResMan != null)
				{
					TCCHSecurConfiguration config = new TCCHSecurConfiguration(enumSecurityModeManager.sLocal, enumLevelType.ltUserConfiguration, ResMan.GetString("VersionConstant\\DIRECTORY_NAME_SPACE"), ResMan);
					if (FModeConvert)
						config.CompleteLoad = false;
					config.OnFileNotFound = FileNotFound;
					config.Load();
					FLocalConfiguration = config;
				}
			}
			return FLocalConfiguration;
		}

		public bool Delete()
		{
			bool result = true;
			try
			{
			// Saves the caller's position and moves to this group's row, so the user list and the
			// row delete act on this group.
			FOldBookMark = Table.Bookmark;
			Table.Bookmark = FBookMark;
			IUsers users = Users();
			users.First();
			while (!users.IsDone())
			{
				IUser user = (IUser) users.CurrentItem();
				user.delete();
			}
			Table.Delete();
			// The saved position is restored unless the cursor is at both Eof and Bof.
			if (!Table.Eof || !Table.Bof)
				Table.Bookmark = FOldBookMark;
			}
			catch (Exception e)
			{
				// Exceptions that MELRILIXShouldReRaise accepts propagate unchanged; all others
				// become a false result. The same handling is used below.
				if (MELRILIXException.MELRILIXShouldReRaise(e))
					throw;
				result = false;
			}
			return result;
		}

		private void FileNotFound(Object Sender, enumFileType aFileType, ref String aFile, ref bool __break)
		{
			// In convert mode a missing system file gets an empty path. Any other missing file is
			// redirected into this group's own folder.
			if ((FModeConvert) && (aFileType == enumFileType.ftMELRILIXSystem))
				aFile = "";
			else
			{
				// Example: server path "D:\S\", database "Db", group ID 7 and aFile
				// "C:\x\Network.ini" give "D:\S\Db\GroupsFiles\7.Network.ini".
				aFile = Server.GetPath() + DatabaseName + "\\GroupsFiles\\" + GetID().ToString() + "." + Path.GetFileName(aFile);

				if (!File.Exists(aFile))
				{
					// If that file doesn't exist, its folder is created, and the file is created
					// through a file stream wrapped by TCCHEncryptedVIOs in create mode. Only the
					// inner stream is disposed afterwards.
					Directory.CreateDirectory(Path.GetDirectoryName(aFile));
					TCCHVIOs VIOs = new TCCHFileStream(aFile, TFileMode.fmCreate);
					TCCHEncryptedVIOs EncryptedVIOs = new TCCHEncryptedVIOs(VIOs, TFileMode.fmCreate, true, true);
					VIOs.Dispose();
				}
			}
		}
				
		public String GetDescription()
		{
			String result;
			// If the cursor is on another row, its position is saved, the cursor jumps to this
			// group's row, Description is read and the cursor jumps back, so callers walking the
			// table keep their place. The other getters follow the same pattern.
			if (Table.Bookmark != FBookMark)
			{
				FOldBookMark = Table.Bookmark;
				Table.Bookmark = FBookMark;
				result = Table.FieldByName("Description").AsString;
				Table.Bookmark = FOldBookMark;
			}
			else
				result = Table.FieldByName("Description").AsString;
			return result;
		}

		public String GetInstallerCommand()
		{
			String result = null;
			if (Table.Bookmark != FBookMark)
			{
				FOldBookMark = Table.Bookmark;
				Table.Bookmark = FBookMark;
				result = Table.FieldByName("InstallerCommand").AsString;
				Table.Bookmark = FOldBookMark;
			}
			else
				result = Table.FieldByName("InstallerCommand").AsString;
			return result;
		}

		public eGroupCredential GetLevel()
		{
			eGroupCredential result;
			if (FBookMark != Table.Bookmark)
			{
				FOldBookMark = Table.Bookmark;
				Table.Bookmark = FBookMark;
				// The stored integer is cast to eGroupCredential with no range check.
				result = (eGroupCredential) Table.FieldByName("Level").AsInteger;
				Table.Bookmark = FOldBookMark;
			}
			else
				result = (eGroupCredential) Table.FieldByName("Level").AsInteger;
			return result;
		}

		public bool GetLocalProfil()
		{
			// Read from the "User" section of the local configuration, not from the LocalProfil
			// column; defaults to false.
			bool result = LocalConfiguration().AsBoolean(SecurConfigurationBase.USERNAME_PREFIX, "AllowLocalProfil", false);
			return result;
		}

		public int GetID()
		{
			int result;
			if (Table.Bookmark != FBookMark)
			{
				FOldBookMark = Table.Bookmark;
				Table.Bookmark = FBookMark;
				result = Table.FieldByName("Group").AsInteger;
				Table.Bookmark = FOldBookMark;
			}
			else
				result = Table.FieldByName("Group").AsInteger;
			return result;
		}

		public String GetDisplayName()
		{
			String result;
			if (Table.Bookmark != FBookMark)
			{
				FOldBookMark = Table.Bookmark;
				Table.Bookmark = FBookMark;
				result = Table.FieldByName("DisplayName").AsString;
				Table.Bookmark = FOldBookMark;
			}
			else
				result = Table.FieldByName("DisplayName").AsString;
			return result;
		}

		public bool paste(Object obj, ref bool PerformCut)
		{
			bool result = true;
			try
			{
			IServerItem item = (IServerItem)obj;
			// On the same server the user is only reassigned to this group, and PerformCut tells
			// the caller to remove the source. Across servers the user is copied and PerformCut
			// keeps its passed-in value.
			if (Server == item.Server)
			{
				if (obj is IUser)
				{
					IUser user = (IUser)obj;
					user.Edit();
					user.SetGroup(GetID());
					user.Post();
					PerformCut = true;
				}
			}
			else
			{
				if (obj is IUser)
				{
					IUser user = (IUser)obj;
					IUser User;
					// A successful Locate by name also moves the server's user cursor, so
					// CurrentItem below returns that user to update instead of inserting a
					// duplicate.
					if (!Server.Users().Locate(user.GetName()))
					{
						// A new user is added to this group's collection and gets every copied
						// field, including the name.
						Users().Insert();
						User = (IUser)Users().CurrentItem();
						User.Edit();
						User.SetGroup(GetID());
						User.SetName(user.GetName());
						User.SetFirst_Name(user.GetFisrt_Name());
						User.SetLast_Name(user.GetLast_Name());
						User.SetEmail(user.GetEmail());
						User.SetPassword(user.GetPassword());
						User.SetChangePasswordAtNextLogon(user.GetChangePasswordAtNextLogon());
						User.SetCannotChangePassword(user.GetCannotChangePassword());
						User.SetDisabled(user.GetDisabled());
						// In both branches the lockout time is reset to the OLE zero date instead
						// of being copied.
						User.SetLockedOut(DateTime.FromOADate(0));
						User.Post();
					}
					else
					{
						User = (IUser)Server.Users().CurrentItem();
						User.Edit();
						User.SetGroup(GetID());
						User.SetFirst_Name(user.GetFisrt_Name());
						User.SetLast_Name(user.GetLast_Name());
						User.SetEmail(user.GetEmail());
						User.SetPassword(user.GetPassword());
						User.SetChangePasswordAtNextLogon(user.GetChangePasswordAtNextLogon());
						User.SetCannotChangePassword(user.GetCannotChangePassword());
						User.SetDisabled(user.GetDisabled());
						User.SetLockedOut(DateTime.FromOADate(0));
						User.Post();
					}
				}
			}
			}
			catch (Exception e)
			{
				if (MELRILIXException.MELRILIXShouldReRaise(e))
					throw;
				result = false;
			}
			return result;
		}

		public bool pasteQuery(Object obj, ref bool allow)
		{
			bool result = true;
			try
			{
			// Only users may be dropped on a group; anything else sets allow to false.
			allow = false;
			if (obj is IUser)
				allow = true;
			}
			catch (Exception e)
			{
				if (MELRILIXException.MELRILIXShouldReRaise(e))
					throw;
				allow = false;
				result = false;
			}
			return result;
		}

		public void SetDescription(String aValue)
		{
			// Setters write to the cursor's current row and don't jump to this group's bookmark,
			// so the table must already be on this row.
			Table.FieldByName("Description").AsString = aValue;
		}

		public void SetInstallerCommand(String aValue)
		{
			Table.FieldByName("InstallerCommand").AsString = aValue;
		}

		public void SetLevel(eGroupCredential aValue)
		{
			Table.FieldByName("Level").AsInteger = (int) aValue;
		}

		public void SetLocalProfil(bool aValue)
		{
			Table.FieldByName("LocalProfil").AsBoolean = aValue;
			// Writes both the LocalProfil column and the local configuration flag that
			// GetLocalProfil reads.
			LocalConfiguration().SetBoolean(SecurConfigurationBase.USERNAME_PREFIX, "AllowLocalProfil", aValue);
		}

		public void SetName(String aValue)
		{
		}

		public void SetDisplayName(String aValue)
		{
			Table.FieldByName("DisplayName").AsString = aValue;
		}

		public IUsers Users()
		{
			if (FUsers == null)
			{
				// Created once with the group ID at that moment and then cached; a later ID change
				// doesn't rebuild it.
				FUsers = new TUsers(Server, DatabaseName, GetID());
			}
			return FUsers;
		}

		public void ResetConfigurations()
		{
			// Drops both cached configurations so the next Configuration or LocalConfiguration
			// call reloads them.
			FConfiguration = null;
			FLocalConfiguration = null;
        }
    }
}
