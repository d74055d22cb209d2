/*
 * Keeps settings as named sections of key/value strings and moves them between memory and several
 * storage forms. TCCHNewProperties holds one section: its setters store a value only when it
 * differs, then mark the section dirty and tell registered listeners, and its load and save
 * methods clear that flag. TCCHPropertiesList maps section names to such objects and sets itself
 * as their Owner, so a section can take over the list's dirty flag before an ini save. Removed
 * sections stay in the list as null entries, which SaveToIni(String) erases from the file. Both
 * classes read and write the same data as ini text, as NUL-terminated lines in a TCCHVIOs stream,
 * or as one binary record per section. TCCHStopWatch measures tick-count intervals and passes them
 * to TraceLog.
 */
#region Uses Directives (UsesList)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using inStopWatch;
using ShineOn.Rtl;
#endregion Uses Directives (UsesList)

namespace GalnoRix
{
	
	
	// All type methods declare their return value as Boolean for operation success or failure

	public class TCCHNewProperties : TCCHProperties
	{
		/// <summary>
		/// Listeners told when keys of this section are set or removed; a copy starts with an empty
		/// list, so listeners are not carried over.
		/// </summary>
		private TCCHListenerList<ICCHPropertiesListener> fPropertiesListener;

		//---------- Constructors ----------
		public TCCHNewProperties()
		{
			Owner = null;
			fPropertiesListener = new TCCHListenerList<ICCHPropertiesListener>("TCCHNewProperties");
			SectionName = String.Empty;
			IsDirty = false;
		}
		
		/// <summary>
		/// Copies the base data, section name and dirty flag. Owner is left null, so the copy takes
		/// over no list's dirty flag until one is assigned.
		/// </summary>
		public TCCHNewProperties(TCCHNewProperties aProperties)
			: base(aProperties)
		{
			Owner = null;
			fPropertiesListener = new TCCHListenerList<ICCHPropertiesListener>("TCCHNewProperties");
			SectionName = aProperties.SectionName;
			IsDirty = aProperties.IsDirty;
		}
		
		//---------- Properties ----------
		public TCCHPropertiesList Owner { get; set; }
		/// <summary>
		/// LoadFromMemIni and SaveToIni(String, TIniFile) use this name as the ini section, and
		/// listener events report it.
		/// </summary>
		public String SectionName { get; set; }
		/// <summary>
		/// Set by the setters and RemoveKey, cleared by the load and save methods;
		/// SaveToIni(String, TIniFile) writes nothing while it is false.
		/// </summary>
		public Boolean IsDirty { get; set; }
		
		//---------- Methods ----------
		public Boolean LoadFromStream(TCCHVIOs aStream)
		{
			Boolean Result = true;

			// Passes an empty buffer, position and length of zero; the overload replaces the
			// buffer with each line it reads.
			if (!(LoadFromStream(aStream, "", 0, 0)))
				return false;
			return Result;

		}
		
		/// <summary>
		/// Reads NUL-terminated "key=value" lines from the current position up to the next line
		/// starting with '[', which is the header of the following section. Returns false when a
		/// line has no part after '=' or when an exception is not re-raised; keys read before that
		/// stay set. IsDirty is cleared whenever the loop ends without an exception.
		/// </summary>
		public Boolean LoadFromStream(TCCHVIOs aStream, string aBuffer, Int32 aBufferPosition, Int32 aBufferLength)
		{
			Boolean Result;
			Result = true;
			
			#region try
			try {
				while (aStream.Position < aStream.Size)
				{
					String keyNam, keyVal;
				
					// The start of each line is kept so that a section header can be handed back
					// to the caller unread.
					Int64 lSaveStream = aStream.Position;
					aBuffer = aStream.ReadLine("\0");
					if (aBuffer[0] == '[') {
						// Rewinding lets TCCHPropertiesList.LoadFromStream read this header as the
						// start of the next section.
						aStream.Position = lSaveStream;
						break;
					}
					
					// For "Width=120" this gives First "Width" and Second "120"; a line without
					// '=' leaves Second null and ends the load with false.
					var list = Melrilix.Data.StringPair.Split(aBuffer, "=");
					if (list.Second != null)
					{
						keyNam = list.First;
						keyVal = list.Second;
						SetString(keyNam, keyVal);
					}
					else
					{
						Result = false;
						break;
					}

				}
			}
			#endregion try
			#region catch
			catch (Exception aException) {
				// MELRILIXShouldReRaise decides which exceptions leave the method; all others turn
				// into a false result.
				if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  			throw aException;
				return false;
			}
			#endregion catch

			IsDirty = false;
			return Result;
		}
		
		/// <summary>
		/// Reads text lines until the reader has no more lines or a line starts with '[', storing
		/// each non-blank line as a key/value pair. Lines are added to a TStringList and split by
		/// its Names and Values, so "Mode=fast" sets key "Mode" to "fast".
		/// </summary>
		public Boolean LoadFromIni(System.IO.Stream aStream)
		{
			Boolean aResult = true;
			string ALine;
			Int64 astreamPosition;
			TStringList aStringList;
			Int32 aIndex;
			StreamReader aReader;
			
			aStringList = new TStringList();
			aIndex = 0;
			aReader = new StreamReader(aStream);
			do
			{
				try {
						// Recorded before each read so that a header line can be put back by
						// resetting the stream to this position.
						astreamPosition = aStream.Position;
						ALine = aReader.ReadLine();

						// Blank lines are skipped. continue jumps to the loop test, so reading
						// stops when the reader has no more lines.
						if (ALine.Trim() == "")
							continue;

						if ((ALine.Length >= 1) && (ALine[0] == '['))
						{
							aStream.Position = astreamPosition;
							break;
						}

						aStringList.Add(ALine);
						// aIndex counts the lines added so far, so it points at the line just
						// added; blank lines never reach the list and do not move it.
						SetString(aStringList.Names[aIndex], aStringList.Values[aStringList.Names[aIndex]]);        
						++aIndex;
				} catch (Exception aException) {
					// An exception that is not re-raised ends the load with false; keys set before
					// it remain.
					aStringList = null;
					aResult = false;
				    if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  					throw aException;
					return aResult;
				}
			} while (!aReader.EndOfStream);

			aStringList = null;

			IsDirty = false;
			return aResult;
		}
		
		/// <summary>
		/// Reads one binary section record: the section name, then alternating key and value
		/// strings until the terminator string written by SaveToStream2 appears where a key is
		/// expected. Nothing here catches, so reading past the end of the stream throws out of this
		/// method.
		/// </summary>
		public Boolean LoadFromStream2(System.IO.Stream aStream)
		{
		  BinaryReader BinR = new BinaryReader(aStream);
		  SectionName = BinR.ReadString();
		  String astring = BinR.ReadString();
		  while (astring != "^^^^^^^^^^^^^^")
		  {
		     var keyvalue = BinR.ReadString();
		     SetString(astring, keyvalue);
		     astring = BinR.ReadString();        
		  }
		  return true;
		}
		
		/// <summary>
		/// Writes each key with a non-empty value as a "key=value" line in ANSI encoding; keys with
		/// empty values are left out and so do not come back on the next load.
		/// </summary>
		public Boolean SaveToIni(System.IO.Stream aStream)
		{
			Boolean aResult = true;
			try {
				string AKey, AValue, ALineString;
				StreamWriter StreamIniWriter;
				
				StreamIniWriter = new StreamWriter(aStream, AnsiEncoding.Ansi);

				var iterator = GetIterator();
				try {
					while (iterator.GetNextItem(out AKey, out AValue)) {
						if (string.IsNullOrEmpty(AValue))
							continue;
						ALineString = string.Format("{0}={1}", AKey, AValue);
						StreamIniWriter.WriteLine(ALineString);
						// Flushing after each line leaves no text waiting in this writer, which
						// TCCHPropertiesList.SaveToIni(Stream) relies on when it writes its own
						// lines to the same stream between sections.
						StreamIniWriter.Flush();
					}
				} finally { if(iterator != null) iterator.Dispose(); }
			} catch (Exception aException) {
				aResult = false;
			    if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  				throw aException;
				return aResult;
			}
			IsDirty = false;
			return aResult;
		}
		
		/// <summary>
		/// Same line format as SaveToIni(Stream), but each line ends with a NUL, as LoadFromStream
		/// expects.
		/// </summary>
		public Boolean SaveToStream(TCCHVIOs aStream)
		{
			Boolean aResult = true;
			try {
				string AKey, AValue, ALineString;
				
				var iterator = GetIterator();
				try {
					while (iterator.GetNextItem(out AKey, out AValue)) {
						if (string.IsNullOrEmpty(AValue))
							continue;
						ALineString = string.Format("{0}={1}", AKey, AValue);
						aStream.WriteLine(ALineString, "\0");
					}
				} finally { if(iterator != null) iterator.Dispose(); }
			} catch (Exception aException) {
				if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  				throw aException;
				aResult = false;
				return aResult;
			}
			IsDirty = false;
			return aResult;
		}
		
		/// <summary>
		/// Writes the binary record LoadFromStream2 reads: the section name, a key and value string
		/// for each non-empty value, then the terminator. BinaryWriter prefixes each string with
		/// its length.
		/// </summary>
		public Boolean SaveToStream2(System.IO.Stream aStream)
		{
		   string AKey, AValue;
		   //---------- Create the Binary Writer ----------
		   BinaryWriter BinW = new BinaryWriter(aStream);

       var iterator = GetIterator();
		   try {
    		//---------- Write the data to disk ----------
    		BinW.Write(SectionName);
    		while (iterator.GetNextItem(out AKey, out AValue))
    		{
      		if (!(string.IsNullOrEmpty(AValue))) 
      		{
        		BinW.Write(AKey);
        		BinW.Write(AValue);
      		}
    		}
      } finally { if(iterator != null) iterator.Dispose(); }
    		// Written after the iterator is released and also for a section with no values, so
    		// every record ends with it.
    		BinW.Write("^^^^^^^^^^^^^^");
		   return true;
		}
		
		public void SetSectionName(String aSection)
		{
			SectionName = aSection;
		}
		
		public string GetSectionName()
		{
			return SectionName;
		}
		
		private void FireAddedListener(string aKey)
		{
			foreach (ICCHPropertiesListener aMELRILIXPropertiesListener in fPropertiesListener)
				aMELRILIXPropertiesListener.ItemWasAdded(SectionName, aKey);
		}
		
		private void FireRemovedListener(string aKey)
		{
			foreach (ICCHPropertiesListener aMELRILIXPropertiesListener in fPropertiesListener)
				aMELRILIXPropertiesListener.ItemWasDeleted(SectionName, aKey);
		}
		
		/// <summary>
		/// Stores the value only when the key is missing or its current text differs; then the
		/// section turns dirty and listeners get ItemWasAdded, also when an existing key changes.
		/// Returns false when nothing changed, otherwise the base result.
		/// </summary>
		public override Boolean SetString(String aKey, String aValue)
		{
			Boolean Result = false;
			
			// avoid event bubbling. only fire event if value changed
	    if (!(KeyExists(aKey)) || (AsString(aKey, ")~(") != aValue))
	    {
  	    IsDirty = true;
			  Result = base.SetString(aKey, aValue);
	      FireAddedListener(aKey);
  	  }
			return Result;
		}

		// Simulate the SetString without affecting the stored value
		public void SimulateSetString(String aKey, String aValue)
		{
	    // Uses the same test as SetString and fires ItemWasAdded, but leaves the stored value and
	    // IsDirty as they are.
	    if (!(KeyExists(aKey)) || (AsString(aKey, ")~(") != aValue))
	    {
	      FireAddedListener(aKey);
	    }
		}
		
		/// <summary>
		/// With "Count" stored as 5, SetInteger("Count", 5) returns false, fires nothing and keeps
		/// IsDirty; SetInteger("Count", 6) stores 6, sets IsDirty and notifies listeners.
		/// </summary>
		public override Boolean SetInteger(String aKey, Int32 aValue)
		{
			Boolean Result = false;
			
			// avoid event bubbling. only fire event if value changed
			if (!(KeyExists(aKey)) || (AsInteger(aKey, Int32.MaxValue) != aValue))
			{
	    	IsDirty = true;
				Result = base.SetInteger(aKey, aValue);
	     	FireAddedListener(aKey);
	  	}
			return Result;
		}
		
		/// <summary>
		/// A missing key always passes the KeyExists test, so a new key set to false is still
		/// stored and reported even though false is the comparison default.
		/// </summary>
		public override Boolean SetBoolean(String aKey, Boolean aValue)
		{
			Boolean Result = false;
			
			// avoid event bubbling. only fire event if value changed
			if (!(KeyExists(aKey)) || (AsBoolean(aKey, false) != aValue))
			{
	    	IsDirty = true;
				Result = base.SetBoolean(aKey, aValue);
	      FireAddedListener(aKey);
	  	}
			return Result;
		}
		
		/// <summary>
		/// As with SetBoolean, a missing key is stored and reported even when the value equals the
		/// comparison default of 0.
		/// </summary>
		public override Boolean SetCurrency(String aKey, Decimal aValue)
		{
			Boolean Result = false;
			
			// avoid event bubbling. only fire event if value changed
			if (!(KeyExists(aKey)) || (AsCurrency(aKey, 0) != aValue))
			{
	  	  IsDirty = true;
				Result = base.SetCurrency(aKey, aValue);
	    	FireAddedListener(aKey);
  		}
			return Result;
		}
		
		/// <summary>
		/// A missing key is stored and reported whatever the value; for an existing key the
		/// comparison uses the value AsDateTime returns.
		/// </summary>
		public override Boolean SetDateTime(String aKey, DateTime aValue)
		{
			Boolean Result = false;
			// avoid event bubbling. only fire event if value changed
			if (!(KeyExists(aKey)) || (AsDateTime(aKey, (DateTime)(new TDateTime(-1))) != aValue))
			{
    		IsDirty = true;
				Result = base.SetDateTime(aKey, aValue);
   			FireAddedListener(aKey);
  		}
			return Result;
		}
		
		[Obsolete("Use CopyFrom which does the exact same thing, but has a correct method name.")]
		public void CopyTo(TCCHNewProperties aProperties)
		{
			// Takes entries from aProperties into this object through Join, not the other way
			// round.
			Join(aProperties);
		}
		
		/// <summary>
		/// Takes over the entries of aProperties through Join, inherited from TCCHProperties.
		/// </summary>
		public void CopyFrom(TCCHNewProperties aProperties)
		{
			Join(aProperties);
		}
		
		
		/// <summary>
		/// Listeners added here get ItemWasAdded and ItemWasDeleted calls for this section only.
		/// </summary>
		public void InsertPropertiesListener(ICCHPropertiesListener aListener)
		{
			fPropertiesListener.Add(aListener);
		}
		
		public void RemovePropertiesListener(ICCHPropertiesListener aListener)
		{
			fPropertiesListener.Remove(aListener);
		}
		
		/// <summary>
		/// Clears the section, then copies keys from the ini file: with an empty SectionName every
		/// section in the file is read into this one object, otherwise only the section of that
		/// name. A missing file trips a debug assertion and leaves the section empty. IsDirty is
		/// cleared after all keys are read; a failure part way returns false and keeps the keys
		/// read so far.
		/// </summary>
		public Boolean LoadFromIni(String aIniFileName)
		{
			Boolean Result;
			TStringList aStringList, aTempStringList;
			TIniFile aIniFile = null;
			
			Result = true;
			
			#region try
			try
			{
			  // Empty runs first, so keys from an earlier load that are absent from the file do
			  // not survive.
			  Empty();
			  aStringList = new TStringList();

        if (File.Exists(aIniFileName))
        {
           aIniFile = new TIniFile(aIniFileName);
        }
        else Debug.Assert(false, "Inifile not exists");

			  if (aIniFile != null)
  			{
 				  if (String.IsNullOrEmpty(SectionName))
  			  {
            aIniFile.ReadSections(aStringList);
  			  }
  			  else
  			  {
  			    aStringList.Add(SectionName);
  			  }
  			}
			}
			#endregion try
			#region catch
			catch (Exception aException) {
				Result = false;
				aIniFile = null;
			  aStringList = null;
			    if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  					throw aException;
				return Result;
			}
			#endregion catch
			
			#region try
			try {
				aTempStringList = new TStringList();
				#region try
				try {
					for (var a = 0; a < aStringList.Count; a++) {
						// When several sections are read, a key found in more than one of them
						// keeps the value from the last section read.
						aIniFile.ReadSection(aStringList.Strings[a], aTempStringList);
						for (var i = 0; i < aTempStringList.Count; i++) {
							String ASetting;
							ASetting = aIniFile.ReadString(aStringList.Strings[a], aTempStringList.Strings[i], "");
							// Loading goes through SetString, so listeners hear of each key; the
							// dirty flag this sets is cleared after the loop.
							SetString(aTempStringList.Strings[i], ASetting);
						}
					}

					aTempStringList = null;

					IsDirty = false;
				}
				#endregion try
				#region catch
				catch (Exception aException) {
			    if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  					throw aException;
					Result = false;
				}
				#endregion catch
			} finally { aStringList = null; }
			#endregion try

			aIniFile = null;

			return Result;
		}
		
		/// <summary>
		/// Clears the section and loads only the keys of the section named SectionName from an ini
		/// file already held in memory; an absent section leaves it empty.
		/// </summary>
		public void LoadFromMemIni(TMemIniFile aMemIni)
		{
			Empty();
			
			var aStringList = new TStringList();
			aMemIni.ReadSection(SectionName, aStringList);
			for (Int32 i = 0; i < aStringList.Count; i++)
			{
				String ASetting = aMemIni.ReadString(SectionName, aStringList.Strings[i], "");
				SetString(aStringList.Strings[i], ASetting);
			}
			
			aStringList = null;
			
			IsDirty = false;
		}
		
    /// <summary>
    /// Copies the owning list's dirty flag into a clean section, so a list marked dirty, for
    /// example through SetDirty, writes all of its sections. A section that is already dirty stays
    /// dirty, and the flag is never cleared here.
    /// </summary>
    public void SaveToIni_transfertDirtyFlag()
    {
      // MELRILIX-Logic. For unknown reason, for every Table MELRILIX read the Display file first
      // Sets the Owner-pointer, so MELRILIX-Tables know from where it is loaded.
      // Then calls the SaveToIni procedure.
      // When there is no change in particular section this function will not help because no Update
      // call will be introduced

      // Owner may be null for Format Sonderzeichen.

      if (Owner != null)          
      {
        if (IsDirty == false) 
          IsDirty = (Owner).IsDirty;
      }
    }
    
		
		public Boolean SaveToIni(String aIniFileName, TIniFile ainiFile)
		{
			Boolean Result;
			// When no TIniFile is passed, this method opens the file itself; only in that case
			// does a read-only file end the save early, returning true and leaving the section
			// dirty.
			bool mustfree = (ainiFile == null);
			Result = true;

      SaveToIni_transfertDirtyFlag();
			
			// A clean section writes nothing and reports success.
			if (!IsDirty)
				return Result;
      
      // windows-API situation for RoamingUser (AppData\Programs Files !!)
      if (mustfree)                  
      {
        if (File.Exists(aIniFileName))
        {
          var attrib = File.GetAttributes(aIniFileName);
          if ((attrib & FileAttributes.ReadOnly) != 0)
  					return Result;
        }
      }
			
			#region try
			try {
				if (mustfree)
					ainiFile = new TIniFile(aIniFileName);
					
				string AKey, AValue;
				// Keys removed from the section are removed from the file.
				var fileKeys = new TStringList();
				// Keys in the file's section that this object no longer holds are deleted first,
				// so the file section ends up matching the object.
				ainiFile.ReadSection(SectionName, fileKeys);
				for (Int32 i = 0; i < fileKeys.Count; i++)
					if (!KeyExists(fileKeys.Strings[i]))
						ainiFile.DeleteKey(SectionName, fileKeys.Strings[i]);
				var iterator = GetIterator();
				try {
					while (iterator.GetNextItem(out AKey, out AValue)) {
						// Empty values are deleted from the file instead of being written as
						// "key=", matching how the stream savers drop them.
						if (!string.IsNullOrEmpty(AValue)) {
							ainiFile.WriteString(SectionName, AKey, AValue);
						} else {
							ainiFile.DeleteKey(SectionName, AKey);
						}
					}
				} finally { if(iterator != null) iterator.Dispose(); }
			}
			#endregion try
			#region catch
			catch (Exception aException) {
				Result = false;
			    if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  					throw aException;
			}
			#endregion catch
			#region finally
			finally {
				if (mustfree)
					ainiFile = null;
			}
			#endregion finally

			// A failed write keeps the section dirty, so the next save tries it again.
			if (Result)
				IsDirty = false;

			return Result;
		}
		
		/// <summary>
		/// Opens and writes the file itself by passing no TIniFile.
		/// </summary>
		public Boolean SaveToIni(String aIniFileName)
		{
			return SaveToIni(aIniFileName, null);
		}
		
		/// <summary>
		/// IsDirty turns true only when the base class reports success; the ItemWasDeleted notice
		/// follows regardless of that result.
		/// </summary>
		public override Boolean RemoveKey(String aKey)
		{
			Boolean Result;
			Result = base.RemoveKey(aKey);
			if (Result)
			{
    		IsDirty = true;
			}
    	FireRemovedListener(aKey);
			return Result;
		}
	}
	
	/// <summary>
	/// Maps section names to TCCHNewProperties objects and reads or writes whole sets of sections.
	/// A null entry stands for a removed section: GetSection returns null for it, the stream and
	/// binary savers skip it, and SaveToIni(String) erases it from the file.
	/// </summary>
	public class TCCHPropertiesList : ICCHPropertiesList, IEnumerable<KeyValuePair<string, TCCHNewProperties>>, System.Collections.IEnumerable
	{
		protected TCCHHashTable<TCCHNewProperties> fSectionHashTable = null;
		protected TCCHListenerList<ICCHPropertiesListener> fPropertiesListListener = null;

		//---------- Constructors ----------
		public TCCHPropertiesList()
		{
			fSectionHashTable = new TCCHHashTable<TCCHNewProperties>(true);
			fPropertiesListListener = new TCCHListenerList<ICCHPropertiesListener>("TCCHPropertiesList");
		}
		
		/// <summary>
		/// Deep copy: each section is copied through the TCCHNewProperties copy constructor, and
		/// null entries stay null, so removals are kept. Listeners, the list's IsDirty flag and the
		/// sections' Owner link are not copied.
		/// </summary>
		public TCCHPropertiesList(TCCHPropertiesList aMELRILIXPropertiesList)
		{
			fSectionHashTable = new TCCHHashTable<TCCHNewProperties>(true);
			fPropertiesListListener = new TCCHListenerList<ICCHPropertiesListener>("TCCHPropertiesList (Clone)");

			string Key;
			TCCHNewProperties item, new_item;
			var iterator = aMELRILIXPropertiesList.GetIterator();
			try {
				while (iterator.GetNextItem(out Key, out item)) {
				    new_item = item == null ? null : new TCCHNewProperties(item);
					fSectionHashTable[Key] = new_item;
				}
			} finally { if(iterator != null) iterator.Dispose(); }
		}
		
		//---------- Properties ----------		
		public TCCHNewProperties this[string aSectionName]
		{
			// Returns null for an unknown or removed section instead of creating one.
			get { return GetSection(aSectionName); }
		}
		
		public Dictionary<string, TCCHNewProperties>.KeyCollection Sections
		{
			get { return fSectionHashTable.Keys; }
		}

		/// <summary>
		/// Set only by SetDirty or by direct assignment; sections copy it through
		/// SaveToIni_transfertDirtyFlag before they save.
		/// </summary>
		public bool IsDirty { get; set; }
		
		//---------- Methods ----------		
		public TCCHNewProperties AddSection(string aSectionName)
		{
			// A section already stored under the same name is replaced by the new, empty one.
			// Setting Owner lets the section take over this list's dirty flag when it is saved.
			TCCHNewProperties result;
			result = new TCCHNewProperties();
			result.Owner = this;
			result.SetSectionName(aSectionName);
			fSectionHashTable[aSectionName] = result;
			FireSectionWasAdded(aSectionName);
			return result;
		}
		
		protected void FireSectionWasAdded(string aSectionName)
		{
			foreach (ICCHPropertiesListListener aMELRILIXPropertiesListListener in fPropertiesListListener)
				aMELRILIXPropertiesListListener.SectionWasAdded(aSectionName);
		}
		
		public TCCHNewProperties GetSection(string aSectionName)
		{
		  if (fSectionHashTable.KeyExists(aSectionName))
		  {
		    return fSectionHashTable[aSectionName];
		  }
			else return null;
		}
		
		public void InsertPropertiesListListener(ICCHPropertiesListListener aPropertiesListListener)
		{
			fPropertiesListListener.Add((ICCHPropertiesListener)aPropertiesListListener);
		}
		
		public void RemovePropertiesListListener(ICCHPropertiesListListener aPropertiesListListener)
		{
			fPropertiesListListener.Remove(aPropertiesListListener);
		}
		
		public Boolean RemoveSection(string aSectionName)
		{
			Boolean SectionExists;
			// Passing null leaves no section under the name; SectionExists reports whether the
			// name was there before.
			fSectionHashTable.SetKeyValue(aSectionName, null, out SectionExists);

			// for compatibility reason. previous version return TRUE always. 
			// there was no place it checks if the key exists.
			if (SectionExists)
				FireSectionWasDeleted(aSectionName);
			return true;
		}
		
		protected void FireSectionWasDeleted(string aSectionName)
		{
			foreach (ICCHPropertiesListListener aMELRILIXPropertiesListListener in fPropertiesListListener)
				aMELRILIXPropertiesListListener.SectionWasDeleted(aSectionName);
		}
		
		public Boolean SectionExist(string aSectionName)
		{
		  return fSectionHashTable.KeyExists(aSectionName);
		}
		
		/// <summary>
		/// Opens the file once as TMemIniFile only to list its sections. Each section is then
		/// loaded by its own TCCHNewProperties.LoadFromIni(String), which opens the file again and,
		/// because SectionName is set, reads only that section. The first failing section ends the
		/// load with false, leaving earlier sections stored.
		/// </summary>
		public Boolean LoadFromIni(String aIniFileName)
		{
			// every section in the inifile is read into its own properties object.
			if (File.Exists(aIniFileName))
			{
				TMemIniFile aMemIni;
				aMemIni = new TMemIniFile(aIniFileName);
  			if (aMemIni == null) 
  				return false;
  				
  			#region try
  			try {
    			var aSectionList = new TStringList();
    			aMemIni.ReadSections(aSectionList);
    			for (Int32 i = 0; i < aSectionList.Count; i++)
    			{
    				String ASection = aSectionList.Strings[i];
    				TCCHNewProperties ANewProperties = new TCCHNewProperties();
    				ANewProperties.Owner = this;
    				ANewProperties.SetSectionName(ASection);

  				  if (ANewProperties.LoadFromIni(aIniFileName))
  				  {
  				    fSectionHashTable[ASection] = ANewProperties;
  				  }
  				  else return false;
    			}
    			
    			return true;
          } finally { TObjectExtender.Free(aMemIni); }
  			#endregion try
			}
			else
			{
        Debug.Assert(false, "Inifile not exists");
        return false;
			}
		}
		
		/// <summary>
		/// A read-only file ends the save with false before anything is opened. All sections share
		/// one TIniFile, which UpdateFile writes out in the finally block, also when a section
		/// fails.
		/// </summary>
		public Boolean SaveToIni(String aIniFileName)
		{
			if (System.IO.File.Exists(aIniFileName))
			{
		    var attrib = File.GetAttributes(aIniFileName);
		    if ((attrib & FileAttributes.ReadOnly) != 0)
					return false;
			}

			var fIniFileName = new TIniFile(aIniFileName);
			if (fIniFileName == null) 
				return false;

			#region try
			try {
        string ASection;
        TCCHNewProperties aMELRILIXPropertiesSection;
        var iterator = fSectionHashTable.GetIterator();
			  try 
			  {
          while (iterator.GetNextItem(out ASection, out aMELRILIXPropertiesSection))
          {
            if (aMELRILIXPropertiesSection == null)      // no value means delete section
            {
              // RemoveSection leaves a null value, so removed sections are erased from the file
              // here.
              fIniFileName.EraseSection(ASection);
            }
            else
            {
              // Passing the shared TIniFile keeps the section from opening its own; clean sections
              // write nothing unless this list is dirty.
              if (!aMELRILIXPropertiesSection.SaveToIni(aIniFileName, fIniFileName))
    					  return false;
    				}
          }
			  }
			  finally { if(iterator != null) iterator.Dispose(); }	
			  return true;
		  } finally { 
    		fIniFileName.UpdateFile(); 
    		TObjectExtender.Free(fIniFileName);
		  } 
			#endregion try
		}
		
		// [PGroupInfo] KategorieGelesen=P      <- [SectionName] KeyName=KeyValue
    public bool LoadFromIni_GetSectionName(String Strs, out String Section)
    {
		  // Accepts a line only when it starts with '[' and ends with ']': "[PGroupInfo]" gives
		  // Section "PGroupInfo", "[]" gives an empty name with true, and lines under two
		  // characters are rejected before any index is read.
		  Section = null;
			if (Strs.Length < 2)
				return false;
				
			bool Result = (Strs[0] == '[') && (Strs[Strs.Length-1] == ']');
			if (Result)
			{
				Section = Strs.Substring(1, Strs.Length-2);
			}
			return Result;
    }
    
    public bool LoadFromIni_GetKeyValue(String KeyValue, out String Key, out String Value)
    {
			// Key and Value are set from the split in every case; the result is true only when the
			// line contains '=', so callers must check it before using them.
			var loStrPair = Melrilix.Data.StringPair.Split(KeyValue, "=");
			Key = loStrPair.First;
			Value = loStrPair.Second;
      return KeyValue.Contains('=');
    }
    
    /// <summary>
    /// Removes, in place, lines that are blank or start with '#' or ';' after trimming; kept lines
    /// are not trimmed. The loop runs once per original line, and CurrIndex moves only past kept
    /// lines because Delete shifts later lines down: for ["a", "", "b"] the blank line is deleted
    /// at index 1, then "b" is checked at index 1 and kept.
    /// </summary>
    public void LoadFromIni_TrimStringList(TStringList AStringList)
    {
		  string Trimmed;
			int CurrIndex, LastIndex;
			
			LastIndex = AStringList.Count;
			CurrIndex = 0;
			for (Int32 i=0; i<LastIndex; i++) {
				Trimmed = AStringList.Strings[CurrIndex].Trim();

				if ((Trimmed.Length == 0) || Trimmed.StartsWith(@"#") || Trimmed.StartsWith(@";"))  {
					AStringList.Delete(CurrIndex);							//from list
				} else {
					CurrIndex += 1;
				}
			} // for
	  }
    
		/// <summary>
		/// Parses ANSI ini text: the whole stream is read into a list, comment and blank lines are
		/// dropped, and the lines are walked with the section being built held in ANewProperties. A
		/// header stores that section and starts a new one; key lines before the first header and
		/// lines without '=' are skipped. A later section with the same name replaces the earlier
		/// one.
		/// </summary>
		public Boolean LoadFromIni(System.IO.Stream aStream)
		{
			Boolean Result = true;
			
			#region try
			try {
				TCCHNewProperties ANewProperties = null;
				String Section, Key, Value;
				var ASettingList = new TStringList();

				#region try
				try {
					var iniFile = new StreamReader(aStream, AnsiEncoding.Ansi);
					while (!iniFile.EndOfStream)
					    ASettingList.Add(iniFile.ReadLine());

					LoadFromIni_TrimStringList(ASettingList);

					for (var i=0; i<ASettingList.Count; ++i) {
						if (LoadFromIni_GetSectionName(ASettingList.Strings[i], out Section)) {
							if (ANewProperties != null)
							{
					  		fSectionHashTable[ANewProperties.GetSectionName()] = ANewProperties;
					  	}
							ANewProperties = new TCCHNewProperties();
							ANewProperties.Owner = this;
							ANewProperties.SetSectionName(Section);
						}
						else if ((ANewProperties != null) && (LoadFromIni_GetKeyValue(ASettingList.Strings[i], out Key, out Value)))
						{
							ANewProperties.SetString(Key, Value);
						}
					}  //for
					// The last section has no following header to store it, so it is stored after
					// the loop.
					if (ANewProperties != null)
					{
			  			fSectionHashTable[ANewProperties.GetSectionName()] = ANewProperties;
			  		}
				}
				#endregion try
				finally { ASettingList = null; }
			}
			#endregion try
			#region catch
			catch (Exception aException) {
				Result = false;
			    if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  					throw aException;
			}
			#endregion catch

			return Result;
		}
		
		/// <summary>
		/// Reads binary section records from the start of the stream to its end, storing each under
		/// its own name, in the layout SaveToStream2 writes.
		/// </summary>
		public Boolean LoadFromStream2(System.IO.Stream aStream)
		{
		  bool Result = true;

		  #region try
		  try {
			long Atell = aStream.Length;
			// Loading always starts at position 0, wherever the caller left the stream.
			aStream.Position = 0;
			while (aStream.Position < Atell)
			{
        var ANewProperties = new TCCHNewProperties();
        ANewProperties.Owner = this;
				if (ANewProperties.LoadFromStream2(aStream))
  			{
   	      fSectionHashTable[ANewProperties.GetSectionName()] = ANewProperties;
  			}
  			else
  			{
  			  Result = false;
  			}
      }
      #endregion try
      #region catch
		  } catch (Exception aException) {
			    if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  					throw aException;
			Result = false;
			return Result;
      #endregion catch
			}
			return Result;
		}
		
		/// <summary>
		/// Reads sections from the start of a TCCHVIOs stream: each "[name]" line starts a section
		/// whose LoadFromStream reads up to the next header. A header not ending in ']' or with an
		/// empty name is skipped, and the lines after it are read and ignored until the next
		/// header. A failing section ends the load with false at once.
		/// </summary>
		public Boolean LoadFromStream(TCCHVIOs aStream)
		{
			Boolean Result = true;

			#region try
			try { 
				aStream.Position = 0;
				while (aStream.Position < aStream.Size)
				{
					String SectionName;
					Int32 ALength;

					var Temp = aStream.ReadLine("\0");

					if (Temp[0] == '[')
					{
						ALength = Temp.Length;
						SectionName = "";
						if (Temp[ALength-1] == ']')
						{
							SectionName = Temp.Substring(1, ALength-2);
						}
						if (SectionName == "")
							continue;

						TCCHNewProperties ANewProperties = new TCCHNewProperties();
						ANewProperties.SetSectionName(SectionName);
						if (!(ANewProperties.LoadFromStream(aStream, "", 0, 0)))
							return false;
  					fSectionHashTable[ANewProperties.GetSectionName()] = ANewProperties;
  				}
				}
			}
			#endregion try
			#region catch
			catch (Exception aException) {
				Result = false;
			    if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  					throw aException;
			}
			#endregion catch
			return Result;
		}

		/// <summary>
		/// Writes each non-null section as a binary record, one after another in table order; the
		/// first section that fails ends the save with false.
		/// </summary>
		public Boolean SaveToStream2(System.IO.Stream aStream)
		{
			bool Result = true;
			#region try
			try {
		  		string ASection;
		  		TCCHNewProperties AsectionMELRILIXPropertiesSection;
				var iterator = fSectionHashTable.GetIterator();
				try {
			  		while (iterator.GetNextItem(out ASection, out AsectionMELRILIXPropertiesSection)) {
	        		if (AsectionMELRILIXPropertiesSection != null) {
	   	      		if (!(AsectionMELRILIXPropertiesSection.SaveToStream2(aStream))){
            			Result = false;
				    	    return Result;
        			}
	        		}
			  		}
				} finally { if(iterator != null) iterator.Dispose(); }
			}
			#endregion try
			#region catch
			catch (Exception aException) {
			    if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  					throw aException;
				Result = false;
				return Result;
			}
			#endregion catch
			return Result;
		}		
		
		/// <summary>
		/// Writes a "[name]" header, the section's "key=value" lines and a line holding one space
		/// for each non-null section. Header and separator go through this writer while section
		/// lines go through each section's own writer on the same stream, so both flush after every
		/// line to keep the text in order.
		/// </summary>
		public Boolean SaveToIni(System.IO.Stream aStream)
		{
			Boolean Result = true;
			string ASection;
			TCCHNewProperties AsectionMELRILIXPropertiesSection;
			string ASectionNameString, Skipline;
			
			#region try
			try {
			Skipline = " ";
			StreamWriter IniFileWriter = new StreamWriter(aStream, AnsiEncoding.Ansi);
			var iterator = fSectionHashTable.GetIterator();
			try {
			  while (iterator.GetNextItem(out ASection, out AsectionMELRILIXPropertiesSection))
			  {
			    if (AsectionMELRILIXPropertiesSection != null)
			    {
    			  ASectionNameString = string.Format("[{0}]", ASection);
			      IniFileWriter.WriteLine(ASectionNameString);
			      IniFileWriter.Flush();
				  	if (!(AsectionMELRILIXPropertiesSection.SaveToIni(aStream)))
			  	  	{
			  		    	Result = false;
				    	    return Result;
  					}
				  	IniFileWriter.WriteLine(Skipline);
			      IniFileWriter.Flush();
  				}
			  }
      } finally { if(iterator != null) iterator.Dispose(); }
		}
		#endregion try
		#region catch
		catch (Exception aException) {
			    if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  					throw aException;
			Result = false;
		}
		#endregion catch
		    return Result;
		}

		/// <summary>
		/// Writes "[name]" followed by the section's lines, each ended by NUL, which is the layout
		/// LoadFromStream(TCCHVIOs) parses.
		/// </summary>
		public Boolean SaveToStream(TCCHVIOs aStream)
		{
			Boolean Result = true;
			
			#region try
			try {	
				string ASection;
				TCCHNewProperties AsectionMELRILIXPropertiesSection;
				string ASectionNameString;

				var iterator = fSectionHashTable.GetIterator();
				try {
					while (iterator.GetNextItem(out ASection, out AsectionMELRILIXPropertiesSection)) {
						if (AsectionMELRILIXPropertiesSection != null) {
	    					ASectionNameString = string.Format("[{0}]", ASection);
							aStream.WriteLine(ASectionNameString, "\0");
				  			AsectionMELRILIXPropertiesSection.SaveToStream(aStream);
  						}
					}
				} finally { if(iterator != null) iterator.Dispose(); }
			}
			#endregion try
			#region catch
			catch (Exception aException) {
				Result = false;
			    if (MELRILIXException.MELRILIXShouldReRaise(aException))
	  					throw aException;
			}
			#endregion catch

			return Result;
		}
		
		public ICCHPropertiesList CloneEx()
		{
			ICCHPropertiesList result;
			result = new TCCHPropertiesList(this);
			return result;
		}
		
		public void Empty()
		{
			// Fires no SectionWasDeleted events, unlike RemoveSection.
			fSectionHashTable.Empty();
		}
		
		// for outer progs. use with Care!!!
		public void SetDirty()
		{
			// Sections read this flag before saving, so setting it makes SaveToIni(String) write
			// every section.
			IsDirty = true;
		}
		
		public ICCHHashIterator<TCCHNewProperties> GetIterator()
		{
		    return fSectionHashTable.GetIterator();
		}

        #region IEnumerable<KeyValuePair<string, TCCHNewProperties>> Members

        /// <summary>
        /// Enumeration uses the same hash-table iterator as GetIterator, so callers see removed
        /// sections as null values, as the savers do.
        /// </summary>
        public IEnumerator<KeyValuePair<string, TCCHNewProperties>> GetEnumerator()
        {
            return GetIterator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetIterator();
        }

        #endregion
	}
	
	
	/// <summary>
	/// Measures time with Environment.TickCount: TotalMilliseconds counts from creation,
	/// ElapsedMilliseconds from the last ReStart, and the Trace methods pass either value with a
	/// user list to TraceLog.TimingTrace. Instances come only from Start, since the constructor is
	/// private.
	/// </summary>
	public class TCCHStopWatch : ICCHStopWatch
	{
	  /// <summary>
	  /// User list for the Trace overloads that take no WindowsUsers argument.
	  /// </summary>
	  private string[] FUsers;

		// use this function to build new TCCHStopWatch
		public static TCCHStopWatch Start()
		{
			return new TCCHStopWatch();
		}

		//---------- Propterty Fields ----------
		private Int32 FTimeStart = 0;
		private Int32 FTimeReStart = 0;
		private TCCHStopWatch()
		{
			FTimeStart = System.Environment.TickCount;
			// Restart equals start, so both counts agree until ReStart is called.
			FTimeReStart = FTimeStart;
	    // Called after FTimeStart is set, so the assertion in TestValidConstructor holds.
	    SetTraceUsers(new string[] { "DEBUGTRACE_ALL_USERS" });
		}
		
		//---------- Properties ----------
		public Int32 ElapsedMilliseconds
		{
			get 
			{
				TestValidConstructor();
				// With a ReStart at tick 5000 and a read at tick 5400, this gives 400, while
				// TotalMilliseconds keeps counting from creation.
				var Result = System.Environment.TickCount - FTimeReStart;
				return Result;
			}
		}
		
		public Int32 TotalMilliseconds
		{
			get 
			{
				TestValidConstructor();
				var Result = System.Environment.TickCount - FTimeStart;
				return Result;
			}
		}
		
		//---------- Methods ----------
		protected void TestValidConstructor()
		{
			// The assertion acts only in debug builds.
			Debug.Assert(FTimeStart != 0, "TCCHStopWatch.TestValidConstructor: use Start to create TCCHStopWatch");
		}
		
		public void TraceElapsedTime(string[] WindowsUsers, string AText)
		{
			TestValidConstructor();
			InternalTraceTime(WindowsUsers, AText, ElapsedMilliseconds);
		}
		
		public void TraceElapsedTime(string AText)
		{
			TestValidConstructor();
			InternalTraceTime(FUsers, AText, ElapsedMilliseconds);
		}
		
		public void TraceTotalTime(string AText)
		{
			TestValidConstructor();
			InternalTraceTime(FUsers, AText, TotalMilliseconds);
		}
		
		public void TraceTotalTime(string[] WindowsUsers, string AText)
		{
			TestValidConstructor();
			InternalTraceTime(WindowsUsers, AText, TotalMilliseconds);
		}
		
		protected void InternalTraceTime(string[] WindowsUsers, string AText, Int32 Milliseconds)
		{
			TestValidConstructor();
			TraceLog.TimingTrace(WindowsUsers, AText, Milliseconds);
		}
		
		public void ReStart()
		{
			TestValidConstructor();
			FTimeReStart = System.Environment.TickCount;
		}
		
		public void SetTraceUsers(string[] WindowsUsers)
		{
			TestValidConstructor();
			// The array is copied, so later changes to the caller's array do not change the users
			// traced.
			FUsers = new string [WindowsUsers.Length];
			for (var i=0; i<FUsers.Length; ++i) {
				FUsers[i] = WindowsUsers[i];
			}
		}
	}
	
	/// <summary>
	/// Adds no members to TCCHStorageCreator.
	/// </summary>
	public class TCCHStorageCreatorClass : TCCHStorageCreator
	{}
	
	
	
	
	
}
