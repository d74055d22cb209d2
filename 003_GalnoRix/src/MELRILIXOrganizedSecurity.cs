/*
 * Provides two security stores layered on TBasicMELRILIXSecurity. TCCHCryptSecurity loads and
 * saves the property list through a TCCHEncryptedVIOs wrapped around a file stream at FFilePath.
 * It swallows any exception that MELRILIXException.MELRILIXShouldReRaise declines to rethrow.
 * TCCHOrganizedSecurity stores each setting as its own section named "Section.Key", holding a
 * "Value" entry and an "Enable" entry. Its reads, existence checks and removals therefore rewrite
 * the pair into that combined section name before calling the base methods. SetData accepts either
 * the combined or the split form, and reports the split section and key to the key-change
 * callback.
 */
using System;
using System.IO;
using System.Diagnostics;
using ShineOn.Rtl;

namespace GalnoRix
{
	public class TCCHCryptSecurity : TBasicMELRILIXSecurity
	{
		public override void Load()
		{
			try
			{
				// Load the content of the encrypted file into the property list
				using (TCCHFileStream FS = new TCCHFileStream(FFilePath, TFileMode.fmOpenRead))
				{
					TCCHEncryptedVIOs EFS = new TCCHEncryptedVIOs(FS, TFileMode.fmOpenRead, true, true);
					FTheProperty.LoadFromIni(EFS);
				}
			}
			catch (Exception E)
			{
				// When the exception is not rethrown, Load returns normally and gives the caller
				// no sign that it failed.
				if (MELRILIXException.MELRILIXShouldReRaise(E))
				{
					throw E;
				}
			}
		}

		public override bool Save()
		{
			// Save the property list
			bool Save_result = true;
			// The trace line records which file is about to be written.
			TraceLog.Trace("TCCHCryptSecurity.Save", " Saving Path : " + FFilePath);
			try
			{
				TFileMode FM = TFileMode.fmCreate;
				using (TCCHFileStream FS = new TCCHFileStream(FFilePath, FM))
				{
					TCCHEncryptedVIOs EFS = new TCCHEncryptedVIOs(FS, FM, true, true);
					TraceLog.Trace("TCCHCryptSecurity.Save", " Creation of Crypted file : " + Save_result.ToString());
					Save_result = FTheProperty.SaveToIni(EFS);
				}
			}
			catch (Exception E)
			{
				if (MELRILIXException.MELRILIXShouldReRaise(E))
				{
					throw E;
				}

				// A swallowed exception is reported to the caller as false.
				Save_result = false;
			}
			TraceLog.Trace("TCCHCryptSecurity.Save", " Save of Crypted file : " + Convert.ToString(Save_result));
			return Save_result;
		}
	}

	public class TCCHOrganizedSecurity : TCCHCryptSecurity, ICCHOrganizedSecurity
	{
		public override bool GetData(string aSectionName, string aKey, ref string aValue)
		{
			bool GetData_result;

			// For example, GetData("User", "Name", ...) reads the "Value" entry of section
			// "User.Name". The incoming aValue is passed to AsString as its second argument.
			string Section = aSectionName + "." + aKey;

			TCCHNewProperties ThisSection = FTheProperty.GetSection(Section);
			if (ThisSection != null)
			{
				aValue = ThisSection.AsString("Value", aValue);
				GetData_result = true;
			}
			else
			{
				GetData_result = false;
			}
			return GetData_result;
		}

		public virtual bool KeyEnable(string aSection, string aKey)
		{
			bool KeyEnable_result;
			// KeyValue starts at "1", and base GetData leaves it untouched when the section is
			// missing, so an absent key counts as enabled. Any stored Enable text other than "1"
			// disables the key.
			string KeyValue = "1";
			KeyEnable_result = true;
			base.GetData(aSection + "." + aKey, "Enable", ref KeyValue);
			if (KeyValue != "1")
			{
				KeyEnable_result = false;
			}
			return KeyEnable_result;
		}

		public override bool KeyExists(string aSectionName, string aKey)
		{
			// Checks for the "Value" entry in section "aSectionName.aKey".
			bool KeyExists_result = base.KeyExists(aSectionName + "." + aKey, "Value");
			return KeyExists_result;
		}

		public override bool RemoveKey(string aSectionName, string aKey)
		{
			// Both entries are removed. The base RemoveKey deletes the section once it is empty,
			// and the result returned is the one from removing "Enable".
			bool RemoveKey_result = base.RemoveKey(aSectionName + "." + aKey, "Value");
			RemoveKey_result = base.RemoveKey(aSectionName + "." + aKey, "Enable");
			return RemoveKey_result;
		}

		/// <summary>
		/// Changes nothing and always reports success.
		/// </summary>
		public override bool SimulateSetData(string aSectionName, string aKey, string aValue)
		{
			bool SimulateSetData_result = true;
			return SimulateSetData_result;
		}

		public override bool SetData(string aSectionName, string aKey, string aValue)
		{
			bool SetData_result;
			if (FTheProperty != null)
			{
				TCCHNewProperties ThisSection;
				// SetData("User.Name", "Value", "x") takes this branch and writes into section
				// "User.Name". SetData("User", "Name", "x") goes to the else branch and writes the
				// same section's "Value" entry.
				if (aSectionName.Contains(".") &&
					(aKey == "Value" || aKey == "Enable"))
				{
					// Option registry, security or variables structured with the properties
					TStringList MELRILIXSectionToken = MELRILIXStrUtils.StrTokenize(aSectionName, ".");

					// Only evaluated in builds with DEBUG defined.
					Debug.Assert(MELRILIXSectionToken.Count == 2, "TCCHOrganizedSecurity SetData faild parsing");
					string MyKey, MySection;
					MySection = MELRILIXSectionToken.Strings[0];
					MyKey = MELRILIXSectionToken.Strings[1];

					// gets the section in aSection
					ThisSection = BeforeAssignement(aSectionName);
					ThisSection.SetString(aKey, aValue);

					// Writing "Value" also adds "Enable" = "1" if it is missing, so a new key
					// starts enabled. Writing "Enable" alone leaves "Value" absent.
					if (aKey == "Value")
					{
						if (ThisSection.KeyExists("Enable") == false)
						{
							ThisSection.SetString("Enable", "1");
						}
					}
					SetData_result = true;
					// The callback receives the split names, for example ("User", "Name"), just as
					// the else branch reports them.
					DoKey(MySection, MyKey, enumOperation.oInsert);
				}
				else
				{
					// Common application properties
					ThisSection = BeforeAssignement(aSectionName + "." + aKey);
					ThisSection.SetString("Value", aValue);
					if (ThisSection.KeyExists("Enable") == false)
					{
						ThisSection.SetString("Enable", "1");
					}
					SetData_result = true;
					DoKey(aSectionName, aKey, enumOperation.oInsert);
				}
			}
			else
			{
				SetData_result = false;
			}
			return SetData_result;
		}

		public virtual bool SetKeyEnable(string aSection, string aKey, bool aEnabled)
		{
			bool SetKeyEnable_result = true;
			TCCHNewProperties ThisSection;
			// BeforeAssignement creates a missing section, so enabling a key that was never set
			// leaves a section containing only "Enable".
			ThisSection = BeforeAssignement(aSection + "." + aKey);
			if (ThisSection != null)
			{
				ThisSection.SetBoolean("Enable", aEnabled);
			}
			else
			{
				SetKeyEnable_result = false;
			}
			return SetKeyEnable_result;
		}

		public void SetPath(string aPath)
		{
			FFilePath = aPath;
			setDirty();
		}

		public string getPath()
		{
			string getPath_result = FFilePath;
			return getPath_result;
		}

		/// <summary>
		/// Marks the whole property list dirty, not a single section.
		/// </summary>
		public void setDirty()
		{
			PropertyList.SetDirty();
		}
	}
}
