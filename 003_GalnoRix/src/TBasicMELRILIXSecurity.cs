/*
 * Base security store: an in-memory property list of named sections with string entries, loaded
 * from and saved to an ini file at FFilePath. Initialize must run first, because it creates the
 * list. Until then, methods that use FTheProperty without a null check throw a
 * NullReferenceException. Writes go through BeforeAssignement, which creates a missing section.
 * Inserts and deletes of sections and keys raise the optional OnChangeSection and OnChangeKey
 * callbacks through DoSection and DoKey. Subclasses override Load, Save and the data methods to
 * change the file format or the key layout.
 */
using System.Diagnostics;
using System.IO;

namespace GalnoRix
{
	public class TBasicMELRILIXSecurity : ICCHBasicSecurity
	{
		/// <summary>
		/// The file read by Load and written by Save. It is set by Initialize.
		/// </summary>
		protected string FFilePath = string.Empty;
		/// <summary>
		/// Null until Initialize runs. SetData, SimulateSetData and KeyExists check it for null;
		/// the other members do not.
		/// </summary>
		protected ICCHPropertiesList FTheProperty = null;
		/// <summary>
		/// An optional callback. While it is null, section changes go unreported.
		/// </summary>
		protected OnChangeSectionDelegate FOnNewSection = null;
		/// <summary>
		/// An optional callback. While it is null, key changes go unreported.
		/// </summary>
		protected OnChangeKeyDelegate FOnNewKey = null;
		protected string FObjectName = string.Empty;

		public OnChangeSectionDelegate OnChangeSection
		{
			get { return FOnNewSection; }
			set	{ FOnNewSection = value; }
		}

		public OnChangeKeyDelegate OnChangeKey
		{
			get { return FOnNewKey; }
			set { FOnNewKey = value; }
		}

		public ICCHPropertiesList PropertyList
		{
			get
			{
				ICCHPropertiesList PropertyList_result = FTheProperty;
				return PropertyList_result;
			}
		}

		public string ObjectName
		{
			get
			{
				string ObjectName_result = FObjectName;
				return ObjectName_result;
			}
			set
			{
				FObjectName = value;
			}
		}

		/// <summary>
		/// Returns the existing section or adds a new one. Only the add raises DoSection with
		/// oInsert, so each new section is announced once.
		/// </summary>
		protected TCCHNewProperties BeforeAssignement(string aSectionName)
		{
			TCCHNewProperties BeforeAssignement_result;

			// gets the section in aSection
			if (FTheProperty.SectionExist(aSectionName))
			{
				BeforeAssignement_result = FTheProperty.GetSection(aSectionName);
			}
			else
			{
				BeforeAssignement_result = FTheProperty.AddSection(aSectionName);
				DoSection(aSectionName, enumOperation.oInsert);
			}
			return BeforeAssignement_result;
		}

		protected void DoKey(string aSection, string aKey, enumOperation aOperation)
		{
			if (FOnNewKey != null)
			{
				FOnNewKey(aSection, aKey, aOperation);
			}
		}

		protected void DoSection(string aSectionName, enumOperation aOperation)
		{
			if (FOnNewSection != null)
			{
				FOnNewSection(aSectionName, aOperation);
			}
		}

		public virtual bool GetData(string aSectionName, string aKey, ref string aValue)
		{
			bool GetData_result;

			// A missing section returns false and leaves aValue unchanged. An existing section
			// returns true, with aValue passed to AsString as its second argument.
			GetData_result = FTheProperty.SectionExist(aSectionName);
			if (GetData_result)
			{
				TCCHNewProperties ThisSection = FTheProperty.GetSection(aSectionName);
				aValue = ThisSection.AsString(aKey, aValue);
				GetData_result = true;
			}
			return GetData_result;
		}

		public virtual void Initialize(string aFilePath)
		{
			FFilePath = aFilePath;
			FTheProperty = new TCCHPropertiesList();
		}

		/// <summary>
		/// Always builds a TBasicMELRILIXSecurity, even when called on a subclass. Only the list
		/// copy and the path are carried over; the object name and callbacks are not.
		/// </summary>
		public virtual ICCHBasicSecurity Clone()
		{
			ICCHBasicSecurity Clone_result;
			TBasicMELRILIXSecurity MELRILIXSecurity = new TBasicMELRILIXSecurity();
			MELRILIXSecurity.FTheProperty = FTheProperty.CloneEx();
			MELRILIXSecurity.FFilePath = FFilePath;
			Clone_result = MELRILIXSecurity;
			return Clone_result;
		}

		public virtual bool KeyExists(string aSectionName, string aKey)
		{
			bool KeyExists_result;

			if (FTheProperty != null && FTheProperty.SectionExist(aSectionName))
			{
				KeyExists_result = FTheProperty.GetSection(aSectionName).KeyExists(aKey);
			}
			else
			{
				KeyExists_result = false;
			}
			return KeyExists_result;
		}

		public virtual void Load()
		{
			// Load the content of a file into the property list
			FTheProperty.LoadFromIni(FFilePath);
		}

		public virtual bool Save()
		{
			// Save the properties list
			bool Save_result = FTheProperty.SaveToIni(FFilePath);
			TraceLog.Trace("TBasicMELRILIXSecurity.Save", "Save Result : " + Save_result + " Path : " + FFilePath);
			return Save_result;
		}

		public virtual bool SimulateSetData(string aSectionName, string aKey, string aValue)
		{
			bool SimulateSetData_result;
			if (FTheProperty != null)
			{
				TCCHNewProperties ThisSection;

				// gets the section in aSection
				ThisSection = BeforeAssignement(aSectionName);
				// The section is still created if missing, and the key callback still fires.
				ThisSection.SimulateSetString(aKey, aValue);
				SimulateSetData_result = true;
				DoKey(aSectionName, aKey, enumOperation.oInsert);
			}
			else
			{
				SimulateSetData_result = false;
			}
			return SimulateSetData_result;
		}

		public virtual bool SetData(string aSectionName, string aKey, string aValue)
		{
			bool SetData_result;
			if (FTheProperty != null)
			{
				TCCHNewProperties ThisSection;

				// gets the section in aSection
				ThisSection = BeforeAssignement(aSectionName);
				ThisSection.SetString(aKey, aValue);
				SetData_result = true;
				DoKey(aSectionName, aKey, enumOperation.oInsert);
			}
			else
			{
				SetData_result = false;
			}
			return SetData_result;
		}

		public virtual bool RemoveSection(string aSectionName)
		{
			bool RemoveSection_result = FTheProperty.RemoveSection(aSectionName);
			if (RemoveSection_result)
			{
				DoSection(aSectionName, enumOperation.oDelete);
			}
			return RemoveSection_result;
		}

		public virtual bool RemoveKey(string aSectionName, string aKey)
		{
			bool RemoveKey_result = true;

			// A missing section leaves the result true and raises no callbacks. For example,
			// RemoveKey("A", "x") with no section "A" returns true.
			if (FTheProperty.GetSection(aSectionName) != null)
			{
				RemoveKey_result = FTheProperty.GetSection(aSectionName).RemoveKey(aKey);
				if (RemoveKey_result)
				{
					// Removing the last key also drops its section. The section delete notice is
					// raised before the key delete notice.
					if (FTheProperty.GetSection(aSectionName).Count == 0)
					{
						FTheProperty.RemoveSection(aSectionName);
						DoSection(aSectionName, enumOperation.oDelete);
					}
					DoKey(aSectionName, aKey, enumOperation.oDelete);
				}
			}
			return RemoveKey_result;
		}

		public virtual bool AddSection(string aSectionName)
		{
			// An existing section makes the method return false, without any notification.
			bool AddSection_result = !FTheProperty.SectionExist(aSectionName);

			if (AddSection_result)
			{
				FTheProperty.AddSection(aSectionName);
				AddSection_result = true;
				DoSection(aSectionName, enumOperation.oInsert);
			}
			return AddSection_result;
		}

	}
}
