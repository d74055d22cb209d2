using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using ShineOn.Rtl;
using MelrilixNative;
using GalnoRix.Classes;

namespace GalnoRix
{
  /// <summary>
  /// TCCHVIOs is an abstract base class and defined the common interface of all VIOs.<br />
  /// A standard set of read and write operations can be applied to all of them, regardless of wether the device itself is a sequential or random file, a Winsock stream or does not even exist.<br />
  /// Whether a device is sequential or not can be determined from the Capability property.<br />
  /// The advantage of being independent of the physical source is that user can easily write source agnostic code. Any source of bytes can be treated physical devices as sequential streams of values (numeric types, Booleans or characters).<br />
  /// Every VIO knows about its current read position. It is automatically incremented with every read operation, so that the next read operation starts at the correct location. The position pointer is reset for an opening on a source. If you want to seek another position, use the Seek method.
  /// </summary>
  public abstract class TCCHVIOs : TStream
  {
    #region Static Properties

    public const string SH_DESKTOP = "$SH_DESKTOP";
    public const string SH_INTERNET = "$SH_INTERNET";
    public const string SH_PROGRAMS = "$SH_PROGRAMS";
    public const string SH_CONTROLS = "$SH_CONTROLS";
    public const string SH_PRINTERS = "$SH_PRINTERS";
    public const string SH_PERSONAL = "$SH_PERSONAL";
    public const string SH_FAVORITES = "$SH_FAVORITES";
    public const string SH_STARTUP = "$SH_STARTUP";
    public const string SH_RECENT = "$SH_RECENT";
    public const string SH_SENDTO = "$SH_SENDTO";
    public const string SH_BITBUCKET = "$SH_BITBUCKET";
    public const string SH_STARTMENU = "$SH_STARTMENU";
    public const string SH_MYMUSIC = "$SH_MYMUSIC";
    public const string SH_MYVIDEOS = "$SH_MYVIDEOS";
    public const string SH_DESKTOPDIRECTORY = "$SH_DESKTOPDIRECTORY";
    public const string SH_DRIVES = "$SH_DRIVES";
    public const string SH_NETWORK = "$SH_NETWORK";
    public const string SH_NETHOOD = "$SH_NETHOOD";
    public const string SH_FONTS = "$SH_FONTS";
    public const string SH_TEMPLATES = "$SH_TEMPLATES";
    public const string SH_COMMON_STARTMENU = "$SH_COMMON_STARTMENU";
    public const string SH_COMMON_PROGRAMS = "$SH_COMMON_PROGRAMS";
    public const string SH_COMMON_STARTUP = "$SH_COMMON_STARTUP";
    public const string SH_COMMON_DESKTOPDIRECTORY = "$SH_COMMON_DESKTOPDIRECTORY";
    public const string SH_APPDATA = "$SH_APPDATA";
    public const string SH_PRINTHOOD = "$SH_PRINTHOOD";
    public const string SH_LOCAL_APPDATA = "$SH_LOCAL_APPDATA";
    public const string SH_ALTSTARTUP = "$SH_ALTSTARTUP";
    public const string SH_COMMON_ALTSTARTUP = "$SH_COMMON_ALTSTARTUP";
    public const string SH_COMMON_FAVORITES = "$SH_COMMON_FAVORITES";
    public const string SH_INTERNET_CACHE = "$SH_INTERNET_CACHE";
    public const string SH_COOKIES = "$SH_COOKIES";
    public const string SH_HISTORY = "$SH_HISTORY";
    public const string SH_COMMON_APPDATA = "$SH_COMMON_APPDATA";
    public const string SH_WINDOWS = "$SH_WINDOWS";
    public const string SH_SYSTEM = "$SH_SYSTEM";
    public const string SH_PROGRAM_FILES = "$SH_PROGRAM_FILES";
    public const string SH_MYPICTURES = "$SH_MYPICTURES";
    public const string SH_PROFILE = "$SH_PROFILE";
    public const string SH_SYSTEMx86 = "$SH_SYSTEMx86";
    public const string SH_PROGRAM_FILESx86 = "$SH_PROGRAM_FILESx86";
    public const string SH_PROGRAM_FILES_COMMON = "$SH_PROGRAM_FILES_COMMON";
    public const string SH_PROGRAM_FILES_COMMONX86 = "$SH_PROGRAM_FILES_COMMONX86";
    public const string SH_COMMON_TEMPLATES = "$SH_COMMON_TEMPLATES";
    public const string SH_COMMON_DOCUMENTS = "$SH_COMMON_DOCUMENTS";
    public const string SH_COMMON_ADMINTOOLS = "$SH_COMMON_ADMINTOOLS";
    public const string SH_ADMINTOOLS = "$SH_ADMINTOOLS";
    public const string SH_CONNECTIONS = "$SH_CONNECTIONS";
    public const string SH_COMMON_MUSIC = "$SH_COMMON_MUSIC";
    public const string SH_COMMON_PICTURES = "$SH_COMMON_PICTURES";
    public const string SH_COMMON_VIDEO = "$SH_COMMON_VIDEO";
    public const string SH_TEMPORARY_PATH = "$SH_TEMPORARY_PATH";
    public const string SH_DUMMY = "$SH_DUMMY";

    /// <summary>
    /// The order of this array is significant, because the static constructor passes each index as
    /// a CSIDL folder id. Entry 26 must stay SH_APPDATA because CSIDL_APPDATA is 26. SH_DUMMY fills
    /// the ids that have no folder (12, 15, 50, 51, 52). SH_TEMPORARY_PATH must remain last because
    /// it is filled from the temp path and not from the shell.
    /// </summary>
    public static string[] ShellStringArray = new string[] {
      SH_DESKTOP,
      SH_INTERNET,
      SH_PROGRAMS,
      SH_CONTROLS,
      SH_PRINTERS,
      SH_PERSONAL,
      SH_FAVORITES,
      SH_STARTUP,
      SH_RECENT,
      SH_SENDTO,
      SH_BITBUCKET,
      SH_STARTMENU,
      SH_DUMMY,
      SH_MYMUSIC,
      SH_MYVIDEOS,
      SH_DUMMY,
      SH_DESKTOPDIRECTORY,
      SH_DRIVES,
      SH_NETWORK,
      SH_NETHOOD,
      SH_FONTS,
      SH_TEMPLATES,
      SH_COMMON_STARTMENU,
      SH_COMMON_PROGRAMS,
      SH_COMMON_STARTUP,
      SH_COMMON_DESKTOPDIRECTORY,
      SH_APPDATA,
      SH_PRINTHOOD,
      SH_LOCAL_APPDATA,
      SH_ALTSTARTUP,
      SH_COMMON_ALTSTARTUP,
      SH_COMMON_FAVORITES,
      SH_INTERNET_CACHE,
      SH_COOKIES,
      SH_HISTORY,
      SH_COMMON_APPDATA,
      SH_WINDOWS,
      SH_SYSTEM,
      SH_PROGRAM_FILES,
      SH_MYPICTURES,
      SH_PROFILE,
      SH_SYSTEMx86,
      SH_PROGRAM_FILESx86,
      SH_PROGRAM_FILES_COMMON,
      SH_PROGRAM_FILES_COMMONX86,
      SH_COMMON_TEMPLATES,
      SH_COMMON_DOCUMENTS,
      SH_COMMON_ADMINTOOLS,
      SH_ADMINTOOLS,
      SH_CONNECTIONS,
      SH_DUMMY,
      SH_DUMMY,
      SH_DUMMY,
      SH_COMMON_MUSIC,
      SH_COMMON_PICTURES,
      SH_COMMON_VIDEO,
      SH_TEMPORARY_PATH
    };

    /// <summary>
    /// Resolved folder path for each entry of ShellStringArray, at the same index, with no trailing
    /// backslash. The value is empty where the folder could not be resolved.
    /// </summary>
    public static string[] ShellStringArrayValue;

    /// <summary>
    /// Maps an upper-cased placeholder such as "$SH_APPDATA" to its resolved path. It only holds
    /// folders that resolved successfully.
    /// </summary>
    public static TCCHHashTable<string> ShellStringHashtable = null;

    /// <summary>
    /// Combination of all capability flags, for callers that need to test against the full set.
    /// </summary>
    public const TCCHVIOsCapabilities AllVioCapabilities = TCCHVIOsCapabilities.vioAllCapabilities;

    /// <summary>
    /// Fills ShellStringArrayValue and ShellStringHashtable once per process, so placeholders
    /// resolve to this machine's folders. The position of each placeholder in ShellStringArray is
    /// passed to the shell as the folder id. This means ShellStringArray must stay aligned with the
    /// CSIDL numbers.
    /// </summary>
    static TCCHVIOs()
    {
      TraceLog.DeepTrace("CCHVIOs.pas", "Initialization starts");

      ShellStringHashtable = new TCCHHashTable<string>(true);
      ShellStringArrayValue = new string[ShellStringArray.Length];

      // The loop stops one short of the end because the last slot, SH_TEMPORARY_PATH, has no shell
      // folder id. It is filled from the temp path below instead.
      for (int i = 0; i < ShellStringArray.Length - 1; ++i)
      {
        string APath;
        // The loop index is the folder id itself. For example, index 26 asks for CSIDL_APPDATA and
        // fills SH_APPDATA. The SH_DUMMY entries hold the numbers the shell list skips (12, 15, 50
        // to 52), so that every later entry stays on its id.
        if (ShellFolders.ShellGetFolderPath(i, out APath))
        {
          // Trailing separators are removed so that all stored values have the same form.
          // CollapseShellPath relies on this when it skips exactly one separator after the prefix,
          // and Path.Combine relies on it when it adds the separator back. For example,
          // "C:\Windows\" is stored as "C:\Windows".
          ShellStringArrayValue[i] = APath.TrimEnd(new char[] { '\\', '/' });
          // Keys are stored upper-cased so that ExpandShellPath can look up a placeholder in any
          // casing.
          ShellStringHashtable.Insert(ShellStringArray[i].ToUpper(), ShellStringArrayValue[i]);
        }
        else
        {
          // A folder that cannot be resolved gets an empty value and no hashtable entry.
          // CollapseShellPath then skips it and never produces its placeholder.
          ShellStringArrayValue[i] = "";
        }
      }

      // The temp path ends with a separator, which is trimmed below in the same way as the shell
      // folders.
      string sysDir = System.IO.Path.GetTempPath();
      if (!string.IsNullOrEmpty(sysDir))
      {
        ShellStringArrayValue[TCCHVIOs.ShellStringArray.Length - 1] = sysDir.TrimEnd(new char[] { '\\', '/' });
        ShellStringHashtable.Insert(ShellStringArray[TCCHVIOs.ShellStringArray.Length - 1].ToUpper(), ShellStringArrayValue[TCCHVIOs.ShellStringArray.Length - 1]);
      }

      TraceLog.DeepTrace("CCHVIOs.pas", "Initialization ends");
    }

    /// <summary>
    /// Replaces the longest matching special-folder prefix of a path with its placeholder, so that
    /// the stored path does not depend on the current user's folder layout. Matching ignores case,
    /// but the part after the prefix keeps its original casing. A null path throws at the
    /// upper-casing step.
    /// </summary>
    public static string CollapseShellPath(string aPathFilename)
    {
      string Result = aPathFilename;
      int maxIndex = -1;
      aPathFilename = aPathFilename.ToUpper();

      for (int i = 0; i < ShellStringArray.Length; ++i)
      {
        // Both sides are upper-cased, so the prefix test ignores case.
        string ShellPath = ShellStringArrayValue[i].ToUpper();
        if (string.IsNullOrEmpty(ShellPath))
          continue;

        // Several folders can match because folders nest. For example, a path under the AppData
        // folder also starts with the profile folder. The longest match is kept below, so that the
        // most specific placeholder wins. The prefix must end at a separator or at the end of the
        // path, so a sibling folder whose name only begins the same way does not match.
        if (aPathFilename.StartsWith(ShellPath) && (aPathFilename.Length == ShellPath.Length || "\\/".IndexOf(aPathFilename[ShellPath.Length]) >= 0))
        {
          if (maxIndex == -1)
            maxIndex = i;
          else
          {
            // Compares lengths of the stored values. Upper-casing does not change length for
            // ordinary path characters, so the longest prefix wins. For example, if the profile is
            // "C:\Users\U" (10 chars) and personal is "C:\Users\U\Documents" (20 chars), then
            // "C:\Users\U\Documents\a.txt" picks personal.
            if (ShellStringArrayValue[maxIndex].Length < ShellPath.Length)
              maxIndex = i;
          }
        }
      }

      if (maxIndex != -1)
      {
        int len = ShellStringArrayValue[maxIndex].Length;
        // The prefix is skipped together with the one separator that follows it, since stored
        // values carry no trailing backslash. In the example above, this skips 21 characters and
        // leaves "a.txt". The result is then "$SH_PERSONAL\a.txt".
        string subStr = Result.SafeSubstring(len + 1);
        if (ShellStringArrayValue[maxIndex].Length == 3)
          Result = Path.Combine(ShellStringArray[maxIndex], subStr);
        else
          Result = Path.Combine(ShellStringArray[maxIndex], subStr);
      }
      return Result;
    }

    /// <summary>
    /// Reverses CollapseShellPath: a leading "$" token up to the first directory separator is
    /// looked up and replaced by the folder path it stood for. Paths that do not start with "$" are
    /// returned unchanged, and so are null and empty paths.
    /// </summary>
    public static string ExpandShellPath(string aPathFilename)
    {
      string Result = aPathFilename;

      if (!string.IsNullOrEmpty(aPathFilename))
      {
        if (Result.StartsWith("$"))
        {
          // The placeholder token runs up to the first separator. If the path has no separator,
          // the whole string is the token and the remaining part is empty.
          int idxSepDir = aPathFilename.IndexOf(Path.DirectorySeparatorChar);
          if (idxSepDir == -1)
            idxSepDir = aPathFilename.Length;

          string ShellString = aPathFilename.SafeSubstring(0, idxSepDir);
          // The separator itself is skipped. Path.Combine puts it back between the folder and the
          // rest.
          string subStr = aPathFilename.SafeSubstring(idxSepDir + 1);

          // The lookup is upper-cased to match how the keys were inserted in the static
          // constructor.
          string shellPath = ShellStringHashtable[ShellString.ToUpper()];
          if (!string.IsNullOrEmpty(shellPath))
          {
            Result = Path.Combine(shellPath, subStr);
            // Paths starting with two backslashes are network (UNC) paths. They are expanded
            // through SysUtils.ExpandUNCFileName instead of Path.GetFullPath. The length check
            // keeps a bare two-backslash string out of that branch.
            if (Result.Length > 2 && Result.StartsWith(@"\\"))
              Result = SysUtils.ExpandUNCFileName(Result);
            else
              Result = Path.GetFullPath(Result);
          }
        }
      }
      return Result;
    }

    #endregion

    BinaryReader fBinaryReader;
    protected BinaryReader InternalBinaryReader
    {
      get
      {
        if (fBinaryReader == null)
          fBinaryReader = new BinaryReader(this, AnsiEncoding.Ansi);
        return fBinaryReader;
      }
    }

    BinaryWriter fBinaryWriter;
    protected BinaryWriter InternalBinaryWriter
    {
      get
      {
        // The writer is created on first use and writes into this stream itself. Every Write*
        // method that goes through it moves Position and grows Size in the same way as a direct
        // Write.
        if (fBinaryWriter == null)
          fBinaryWriter = new BinaryWriter(this);
        return fBinaryWriter;
      }
    }

    StreamReader fStreamReader;
    protected StreamReader InternalStreamReader
    {
      get
      {
        // The reader is created on first use and is bound to this stream.
        if (fStreamReader == null)
          fStreamReader = new StreamReader(this);
        return fStreamReader;
      }
    }

    StreamWriter fStreamWriter;
    protected StreamWriter InternalStreamWriter
    {
      get
      {
        // The writer is created on first use and is bound to this stream.
        if (fStreamWriter == null)
          fStreamWriter = new StreamWriter(this);
        return fStreamWriter;
      }
    }

    public TCCHVIOs()
    {
    }

    #region Public Properties

    /// <summary>
    /// Gets the capabilities of the current VIO object.
    /// </summary>
    public abstract TCCHVIOsCapabilities Capability { get; }

    /// <summary>
    /// Checks whether the current position is at the beginning of the stream.
    /// </summary>
    public bool BOF
    {
      get
      {
        // True only at position zero. An empty stream is at BOF and EOF at the same time.
        return Position == 0;
      }
    }

    /// <summary>
    /// Check current position in a stream.
    /// </summary>
    public bool EOF
    {
      get
      {
        // Uses >= so that a position set beyond Size still counts as the end.
        return (Position >= Size);
      }
    }

    /// <summary>Source Stream has changed.</summary>
    public abstract bool Changed { get; }

    #endregion Public Properties

    #region Write and Read Methods

    /// <summary>
    /// WriteInteger writes Buffer to VIO. Size of an integer is 32bit/4byte.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteInteger raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The 32bit Integer</param>
    [Obsolete("Integer type is replaced by Int32.")]
    public virtual void WriteInteger(int Buffer)
    {
      // Forwards to WriteInt32, so data written by this method and by WriteInt32 is byte-for-byte
      // identical: four bytes, little-endian.
      this.WriteInt32(Buffer);
    }

    /// <summary>
    /// ReadInteger reads 32bit integer from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadInteger raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The value of the read Integer.</returns>
    [Obsolete("Integer type is replaced by Int32.")]
    public virtual int ReadInteger(out int Buffer)
    {
      return this.ReadInt32(out Buffer);
    }

    /// <summary>
    /// Reads the readInt32 value.
    /// </summary>
    /// <returns>The value of the read Integer.</returns>
    [Obsolete("Integer type is replaced by Int32.")]
    public virtual int ReadInteger()
    {
      return this.ReadInt32();
    }

    /// <summary>
    /// WriteCardinal writes Buffer to VIO. Size of a cardinal is 32/bit.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteCardinal raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The 32bit Cardinal</param>
    [Obsolete("Cardinal type is replaced by UInt32.")]
    public virtual void WriteCardinal(UInt32 Buffer)
    {
      // Forwards to WriteUInt32, so data written under either name can be read back with either
      // method.
      this.WriteUInt32(Buffer);
    }

    /// <summary>
    /// ReadCardinal reads 32bit Cardinal from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadCardinal raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Value of the read Cardinal.</returns>
    [Obsolete("Cardinal type is replaced by UInt32.")]
    public virtual UInt32 ReadCardinal(out UInt32 Buffer)
    {
      return this.ReadUInt32(out Buffer);
    }

    /// <summary>
    /// Reads the readUInt32 value.
    /// </summary>
    /// <returns>The Value of the read Cardinal.</returns>
    [Obsolete("Cardinal type is replaced by UInt32.")]
    public virtual UInt32 ReadCardinal()
    {
      return this.ReadUInt32();
    }

    /// <summary>
    /// WriteReal writes Buffer to VIO.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteReal raises an exception if it is not possible to write to the stream.
    /// </summary>
    [Obsolete("Real type is replaced by double.")]
    public virtual void WriteReal(double Buffer)
    {
      // Stored as an 8-byte double through WriteDouble.
      this.WriteDouble(Buffer);
    }

    /// <summary>
    /// ReadReal reads a Real from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadReal raises an exception if it is not possible to read from the stream.
    /// </summary>
    [Obsolete("Real type is replaced by double.")]
    public virtual double ReadReal(out double Buffer)
    {
      return this.ReadDouble(out Buffer);
    }

    /// <summary>
    /// Reads the readDouble value.
    /// </summary>
    [Obsolete("Real type is replaced by double.")]
    public virtual double ReadReal()
    {
      return this.ReadDouble();
    }

    /// <summary>
    /// WriteChar writes Buffer to VIO. Size of a char is 8bit/1byte.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteChar raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The Character</param>
    public virtual void WriteChar(char Buffer)
    {
      // Each character is stored as exactly one ANSI byte, so only characters of the ANSI code
      // page survive a write and read round trip.
      byte ch = AnsiEncoding.GetByte(Buffer);
      this.WriteByte(ch);
    }

    /// <summary>
    /// ReadChar reads one character from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadChar raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Character</returns>
    public virtual char ReadChar(out char Buffer)
    {
      Buffer = this.ReadChar();
      return Buffer;
    }

    /// <summary>
    /// Reads the readChar value.
    /// </summary>
    /// <returns>The Character</returns>
    public virtual char ReadChar()
    {
      // The byte is decoded with the same ANSI mapping that WriteChar uses, so the two methods
      // stay symmetric.
      byte ch = this.ReadByte();
      return AnsiEncoding.GetChar(ch);
    }

    /// <summary>
    /// WriteBoolean writes Buffer to VIO. Size of a Boolean is 8bit/1byte.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteBoolean raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The Boolean</param>
    public virtual void WriteBoolean(bool Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    /// <summary>
    /// ReadBoolean reads a Boolean from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadBoolean raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Boolean</returns>
    public virtual bool ReadBoolean(out bool Buffer)
    {
      Buffer = this.ReadBoolean();
      return Buffer;
    }

    /// <summary>
    /// Reads the readBoolean value.
    /// </summary>
    /// <returns>The Boolean</returns>
    public virtual bool ReadBoolean()
    {
      return InternalBinaryReader.ReadBoolean();
    }

    /// <summary>
    /// WriteWord writes Buffer to VIO. Size of a Word is 16bit/2byte.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteWord raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The 16bit Word</param>
    [Obsolete("Word type is replaced by UInt16.")]
    public virtual void WriteWord(ushort Buffer)
    {
      // Forwards to WriteUInt16, which writes two bytes.
      this.WriteUInt16(Buffer);
    }

    /// <summary>
    /// ReadWord reads 16bit /Word from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadWord raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Value of the read Word</returns>
    [Obsolete("Word type is replaced by UInt16.")]
    public virtual ushort ReadWord(out ushort Buffer)
    {
      return this.ReadUInt16(out Buffer);
    }

    /// <summary>
    /// Reads the readUInt16 value.
    /// </summary>
    /// <returns>The Value of the read Word</returns>
    [Obsolete("Word type is replaced by UInt16.")]
    public virtual ushort ReadWord()
    {
      return this.ReadUInt16();
    }

    /// <summary>
    /// WriteLongWord writes Buffer to VIO. Size of a LongWord is 32bit/4byte.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteLongWord raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The 32bit LongWord</param>
    [Obsolete("LongWord type is replaced by UInt32.")]
    public virtual void WriteLongWord(UInt32 Buffer)
    {
      this.WriteUInt32(Buffer);
    }

    /// <summary>
    /// ReadLongWord reads 32bit LongWord from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadLongWord raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Value of the read LongWord</returns>
    [Obsolete("LongWord type is replaced by UInt32.")]
    public virtual UInt32 ReadLongWord(out UInt32 Buffer)
    {
      return this.ReadUInt32(out Buffer);
    }

    /// <summary>
    /// Reads the readUInt32 value.
    /// </summary>
    /// <returns>The Value of the read LongWord</returns>
    [Obsolete("LongWord type is replaced by UInt32.")]
    public virtual UInt32 ReadLongWord()
    {
      return this.ReadUInt32();
    }

    /// <summary>
    /// WriteShortInt writes Buffer to VIO. Size of a ShortInt is 8bit/1byte.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteShortInt raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The 8bit ShortInt</param>
    [Obsolete("ShortInt type is replaced by SByte.")]
    public virtual void WriteShortInt(sbyte Buffer)
    {
      // Forwards to WriteSByte, which writes one byte.
      this.WriteSByte(Buffer);
    }

    /// <summary>
    /// ReadShortInt reads 8bit ShortInt from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadShortInt raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Value of the read ShortInt</returns>
    [Obsolete("ShortInt type is replaced by SByte.")]
    public virtual sbyte ReadShortInt(out sbyte Buffer)
    {
      return this.ReadSByte(out Buffer);
    }

    /// <summary>
    /// Reads the readSByte value
    /// </summary>
    /// <returns>The Value of the read ShortInt</returns>
    [Obsolete("ShortInt type is replaced by SByte.")]
    public virtual sbyte ReadShortInt()
    {
      return this.ReadSByte();
    }

    /// <summary>
    /// WriteSmallInt writes Buffer to VIO. Size of a SmallInt is 16bit/2byte.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteSmallInt raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The 16bit SmallInt</param>
    [Obsolete("SmallInt type is replaced by Int16.")]
    public virtual void WriteSmallInt(Int16 Buffer)
    {
      // Forwards to WriteInt16, which writes two bytes.
      this.WriteInt16(Buffer);
    }

    /// <summary>
    /// ReadSmallInt reads 16bit SmallInt from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadSmallInt raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Value of the read SmallInt</returns>
    [Obsolete("SmallInt type is replaced by Int16.")]
    public virtual Int16 ReadSmallInt(out Int16 Buffer)
    {
      return this.ReadInt16(out Buffer);
    }

    /// <summary>
    /// Reads the readInt16 value.
    /// </summary>
    /// <returns>The Value of the read SmallInt</returns>
    [Obsolete("SmallInt type is replaced by Int16.")]
    public virtual Int16 ReadSmallInt()
    {
      return this.ReadInt16();
    }

    /// <summary>
    /// WriteLongInt writes Buffer to VIO. Size of a LongInt is 32bit/4byte.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteLongInt raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The 32bit LongInt</param>
    [Obsolete("LongInt type is replaced by Int32.")]
    public virtual void WriteLongInt(int Buffer)
    {
      // Forwards to WriteInt32. LongInt and Integer share the same four-byte format.
      this.WriteInt32(Buffer);
    }

    /// <summary>
    /// ReadLongInt reads 32bit LongInt from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadLongInt raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Value of the read LongInt</returns>
    [Obsolete("LongInt type is replaced by Int32.")]
    public virtual int ReadLongInt(out int Buffer)
    {
      return this.ReadInt32(out Buffer);
    }

    /// <summary>
    /// Reads the readInt32 value.
    /// </summary>
    [Obsolete("LongInt type is replaced by Int32.")]
    public virtual int ReadLongInt()
    {
      return this.ReadInt32();
    }

    /// <summary>
    /// WriteSByte writes Buffer to VIO. Size of a SByte is 8bit/1byte.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteSByte raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The 8bit SByte</param>
    public virtual void WriteSByte(sbyte Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    /// <summary>
    /// ReadSByte reads 8bit SByte from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadSByte raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Value of the read SByte</returns>
    public virtual sbyte ReadSByte(out sbyte Buffer)
    {
      Buffer = this.ReadSByte();
      return Buffer;
    }

    /// <summary>
    /// Reads the readSByte value.
    /// </summary>
    /// <returns>The Value of the read SByte</returns>
    public virtual sbyte ReadSByte()
    {
      return InternalBinaryReader.ReadSByte();
    }

    /// <summary>
    /// WriteInt16 writes Buffer to VIO. Size of an Int16 is 16bit/2byte.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteInt16 raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The 16bit Int16</param>
    public virtual void WriteInt16(Int16 Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    /// <summary>
    /// ReadInt16 reads 16bit Int16 from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadInt16 raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Value of the read Int16</returns>
    public virtual Int16 ReadInt16(out Int16 Buffer)
    {
      Buffer = this.ReadInt16();
      return Buffer;
    }

    /// <summary>
    /// Reads the readInt16 value.
    /// </summary>
    /// <returns>The Value of the read Int16</returns>
    public virtual Int16 ReadInt16()
    {
      return InternalBinaryReader.ReadInt16();
    }

    /// <summary>
    /// WriteInt32 writes Buffer to VIO. Size of an Int32 is 32bit/4byte.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteInt32 raises an exception if it is not possible to write to the stream.
    /// </summary>
    /// <param name="Buffer">The 32bit Int32</param>
    public virtual void WriteInt32(Int32 Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    /// <summary>
    /// ReadInt32 reads 32bit Int32 from VIO and returns it to Buffer.<br />
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// ReadInt32 raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Value of the read Int32</returns>
    public virtual Int32 ReadInt32(out Int32 Buffer)
    {
      Buffer = this.ReadInt32();
      return Buffer;
    }

    /// <summary>
    /// Reads the readInt32 value.
    /// </summary>
    /// <returns>The Value of the read Int32</returns>
    public virtual Int32 ReadInt32()
    {
      return InternalBinaryReader.ReadInt32();
    }

    public virtual void WriteInt64(Int64 Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    public virtual Int64 ReadInt64(out Int64 Buffer)
    {
      Buffer = this.ReadInt64();
      return Buffer;
    }

    public virtual Int64 ReadInt64()
    {
      return InternalBinaryReader.ReadInt64();
    }

    /// <summary>WriteByte writes a Byte to VIO.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.
    /// WriteByte raises an exception if it is not possible to write to the stream.
    /// </summary>
    public virtual void WriteByte(byte Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    /// <summary>ReadByte reads 8bit byte from VIO and returns as Buffer.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.
    /// ReadByte raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <param name="Buffer">The Value of the read Byte</param>
    /// <returns>The Value of the read Byte</returns>
    public virtual byte ReadByte(out byte Buffer)
    {
      Buffer = this.ReadByte();
      return Buffer;
    }

    public virtual byte ReadByte()
    {
      return InternalBinaryReader.ReadByte();
    }

    /// <summary>
    /// WriteUInt16 writes an Unsigned Integer to the Vio.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.
    /// WriteUInt16 raises an exception if it is not possible to write to the stream.
    /// </summary>
    public virtual void WriteUInt16(UInt16 Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    /// <summary>ReadUInt16 reads 16bit UInt16 from VIO and returns as Buffer.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.
    /// ReadUInt16 raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <param name="Buffer">The Value of the read UInt16</param>
    /// <returns>The Value of the read UInt16</returns>
    public virtual UInt16 ReadUInt16(out UInt16 Buffer)
    {
      Buffer = this.ReadUInt16();
      return Buffer;
    }

    public virtual UInt16 ReadUInt16()
    {
      return InternalBinaryReader.ReadUInt16();
    }

    /// <summary>
    /// WriteUInt32 writes an Unsigned Integer to the Vio.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.
    /// WriteUInt32 raises an exception if it is not possible to write to the stream.
    /// </summary>
    public virtual void WriteUInt32(UInt32 Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    /// <summary>ReadUInt32 reads 32bit UInt32 from VIO and returns as Buffer.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.
    /// ReadUInt32 raises an exception if it is not possible to read from the stream.
    /// </summary>
    /// <returns>The Value of the read UInt32</returns>
    public virtual UInt32 ReadUInt32(out UInt32 Buffer)
    {
      Buffer = this.ReadUInt32();
      return Buffer;
    }

    public virtual UInt32 ReadUInt32()
    {
      return InternalBinaryReader.ReadUInt32();
    }

    public virtual void WriteUInt64(UInt64 Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    public virtual UInt64 ReadUInt64(out UInt64 Buffer)
    {
      Buffer = this.ReadUInt64();
      return Buffer;
    }

    public virtual UInt64 ReadUInt64()
    {
      return InternalBinaryReader.ReadUInt64();
    }

    /// <summary>
    /// WriteSingle writes a Single to the Vio.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.
    /// WriteSingle raises an exception if it is not possible to write to the stream.
    /// </summary>
    public virtual void WriteSingle(float Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    public virtual float ReadSingle(out float Buffer)
    {
      Buffer = this.ReadSingle();
      return Buffer;
    }

    public virtual float ReadSingle()
    {
      return InternalBinaryReader.ReadSingle();
    }

    /// <summary>
    /// WriteDouble writes a Double to the Vio.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.
    /// WriteDouble raises an exception if it is not possible to write to the stream.
    /// </summary>
    public virtual void WriteDouble(double Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    public virtual double ReadDouble(out double Buffer)
    {
      Buffer = this.ReadDouble();
      return Buffer;
    }

    public virtual double ReadDouble()
    {
      return InternalBinaryReader.ReadDouble();
    }

    /// <summary>
    /// WriteCurrency writes a Decimal to the Vio.<br /> 
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.
    /// WriteCurrency raises an exception if it is not possible to write to the stream.
    /// </summary>
    [Obsolete("Currency type is replaced by decimal.")]
    public virtual void WriteCurrency(decimal Buffer)
    {
      this.WriteDecimal(Buffer);
    }

    [Obsolete("Currency type is replaced by decimal.")]
    public virtual decimal ReadCurrency(out decimal Buffer)
    {
      return this.ReadDecimal(out Buffer);
    }

    [Obsolete("Currency type is replaced by decimal.")]
    public virtual decimal ReadCurrency()
    {
      // Reads the same 16-byte decimal that WriteCurrency writes through WriteDecimal.
      return InternalBinaryReader.ReadDecimal();
    }

    /// <summary>
    /// WriteDecimal writes a Decimal to the Vio.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteDecimal raises an exception if it is not possible to write to the stream.
    /// </summary>
    public virtual void WriteDecimal(decimal Buffer)
    {
      InternalBinaryWriter.Write(Buffer);
    }

    /// <summary>
    /// ReadDecimal reads decimal from the Vio
    /// </summary>
    public virtual decimal ReadDecimal(out decimal Buffer)
    {
      Buffer = this.ReadDecimal();
      return Buffer;
    }

    public virtual decimal ReadDecimal()
    {
      return InternalBinaryReader.ReadDecimal();
    }

    /// <summary>
    /// WriteComp writes a comp to the Vio.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteComp raises an exception if it is not possible to write to the stream.
    /// </summary>
    [Obsolete("Comp type is replaced by double.")]
    public virtual void WriteComp(double Buffer)
    {
      // Comp values are stored as an 8-byte double, in the same format as WriteDouble.
      this.WriteDouble(Buffer);
    }

    [Obsolete("Comp type is replaced by double.")]
    public virtual double ReadComp(out double Buffer)
    {
      return this.ReadDouble(out Buffer);
    }

    [Obsolete("Comp type is replaced by double.")]
    public virtual double ReadComp()
    {
      return this.ReadDouble();
    }

    /// <summary>
    /// WriteExtended writes an extended to the Vio
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.<br />
    /// WriteExtended raises an exception if it is not possible to write to the stream.
    /// </summary>
    [Obsolete("Extended type is replaced by double.")]
    public virtual void WriteExtended(double Buffer)
    {
      // Extended values are stored as an 8-byte double, so precision beyond double is not kept.
      this.WriteDouble(Buffer);
    }

    /// <summary>
    /// ReadExtended reads an extended from the Vio
    /// </summary>
    [Obsolete("Extended type is replaced by double.")]
    public virtual double ReadExtended(out double Buffer)
    {
      return this.ReadDouble(out Buffer);
    }

    [Obsolete("Extended type is replaced by double.")]
    public virtual double ReadExtended()
    {
      return this.ReadDouble();
    }

    /// <summary>
    /// WriteString writes Buffer to VIO.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.
    /// WriteString raises an exception if it is not possible to write to the stream.
    /// </summary>
    public virtual void WriteString(string Buffer)
    {
      // The prefix is the byte count from GetBytes, not the character count, so ReadString reads
      // back exactly the bytes that were written. Like every value written through BinaryWriter,
      // it is stored little-endian.
      byte[] b = this.GetBytes(Buffer);
      this.WriteInt32(b.Length);
      this.Write(b);
    }

    public virtual string ReadString(out string Buffer)
    {
      Buffer = this.ReadString();
      return Buffer;
    }

    /// <summary>
    /// Reads the format written by WriteString: an Int32 byte count followed by that many bytes,
    /// decoded by GetString. A zero count gives an empty string.
    /// </summary>
    public virtual string ReadString()
    {
      int nLength = this.ReadInt32();
      // The length is checked before the buffer is allocated. This stops a damaged prefix from
      // producing a negative or very large array.
      if (nLength < 0)
        throw new InvalidDataException("Invalid string length.");
      // This check is only possible on seekable streams. For example, with Size 100 and Position
      // 14 after the prefix, a count of 200 exceeds the 86 remaining bytes and throws before any
      // allocation. Non-seekable streams skip the check.
      if (CanSeek && nLength > Size - Position)
        throw new EndOfStreamException();
      byte[] b = new byte[nLength];
      this.Read(b);
      return this.GetString(b);
    }

    /// <summary>
    /// WriteText writes Text-Buffer to VIO and not terminates it in any way.
    /// IMPORTANT NOTE: If working with seek-able streams, the Position pointer is also updated accordingly. The Size of the stream is updated automatically.
    /// WriteText raises an exception if it is not possible to write to the stream.
    /// </summary>
    public virtual void WriteText(string Buffer)
    {
      // An empty string writes nothing, so the stream and its position are left unchanged.
      if (Buffer.Length > 0)
      {
        byte[] b = GetBytes(Buffer);
        Write(b);
      }
    }

    /// <summary>
    /// Writes a maximum length of string, deprecated use a string instead.
    /// </summary>
    [Obsolete("ShortString type is replaced by String.")]
    public virtual void WriteShortString(string Buffer)
    {
      // One length byte is followed by the bytes of the text. ReadShortString reads back exactly
      // that many bytes.
      byte[] b = GetBytes(Buffer);
      this.WriteByte((byte)b.Length);
      this.Write(b);
    }

    [Obsolete("ShortString type is replaced by String.")]
    public virtual string ReadShortString(out string Buffer)
    {
      Buffer = this.ReadShortString();
      return Buffer;
    }

    [Obsolete("ShortString type is replaced by String.")]
    public virtual string ReadShortString()
    {
      // The length comes from a single byte, so at most 255 bytes are read for the text.
      byte nLength = this.ReadByte();
      byte[] b = new byte[(int)nLength];
      this.Read(b);
      return this.GetString(b);
    }

    const string DefaultDelimiter = "\0";
    /// <summary>
    /// WriteLine writes a Buffer to VIO that is terminated by '#0' (not valid to Delphi). 
    /// </summary>
    public virtual void WriteLine(string Buffer)
    {
      this.WriteLine(Buffer, DefaultDelimiter);
    }

    /// <summary>
    /// Writes the text and then the delimiter, with no length prefix. Reading it back therefore
    /// needs ReadLine with the same delimiter, and the text itself must not contain that delimiter.
    /// </summary>
    public virtual void WriteLine(string Buffer, string Delimiter)
    {
      Write(GetBytes(Buffer));
      Write(GetBytes(Delimiter));
    }

    /// <summary>
    /// ReadLine reads a string from VIO until '#0'.
    /// </summary>
    public virtual string ReadLine(out string Buffer)
    {
      Buffer = ReadLine(DefaultDelimiter);
      return Buffer;
    }

    /// <summary>
    /// ReadLine reads a string from VIO until Delimiter.
    /// </summary>
    public virtual string ReadLine(out string Buffer, string Delimiter)
    {
      Buffer = ReadLine(Delimiter);
      return Buffer;
    }

    /// <summary>
    /// ReadLine reads a string from VIO until Delimiter, '#0' if none is given.
    /// </summary>
    public virtual string ReadLine(string Delimiter)
    {
      // Reads one byte at a time, decoding each as an ANSI character, until the delimiter has been
      // consumed. The delimiter itself is not included in the result. Reading past the end of the
      // stream throws from ReadByte and does not return a partial line.
      var sb = new StringBuilder();
      char ch;
      int j;
      // A null or empty delimiter falls back to "\0", which is the terminator that
      // WriteLine(string) writes.
      if (string.IsNullOrEmpty(Delimiter))
        Delimiter = DefaultDelimiter;
      int dLength = Delimiter.Length;
      // A single-character delimiter only needs a direct comparison per character. Longer
      // delimiters need the matching loop below.
      if (dLength == 1) // Simple
      {
        char dChar = Delimiter[0];
        while (this.ReadChar(out ch) != dChar)
        {
          sb.Append(ch);
        }
      }
      else    // Generic
      {
        j = 0;
        // j counts how many leading characters of the delimiter have matched in a row. The loop
        // ends once all dLength characters have matched. For example, with delimiter "\r\n", the
        // input "ab\r\n" returns "ab".
        do
        {
          if (this.ReadChar(out ch) == Delimiter[j])
          {
            j++;
          }
          else
          {
            if (j == 0)
            {
              sb.Append(ch);
            }
            else
            {
              // On a mismatch after a partial match, the characters matched so far were real data.
              // They are written back to the result; the current character follows them, unless it
              // starts the delimiter again.
              sb.Append(Delimiter.Substring(0, j));
              j = 0;
              if (ch == Delimiter[0])
                j = 1;
              else
                sb.Append(ch);
            }
          }
        } while (j < dLength);
      }

      return sb.ToString();
    }
    #endregion Write and Read Methods
  }

  /// <summary>
  /// WindowsSHFolders contains functions to do with Windows Shell Folders: CSIDL_APPDATA, CSIDL_LOCAL_APPDATA, etc.
  /// </summary>
  public class ShellFolders
  {
    #region Public Class Constants

    public const int CSIDL_DESKTOP = 0;
    public const int CSIDL_INTERNET = 1;
    public const int CSIDL_PROGRAMS = 2;
    public const int CSIDL_CONTROLS = 3;
    public const int CSIDL_PRINTERS = 4;
    public const int CSIDL_PERSONAL = 5;
    public const int CSIDL_FAVORITES = 6;
    public const int CSIDL_STARTUP = 7;
    public const int CSIDL_RECENT = 8;
    public const int CSIDL_SENDTO = 9;
    public const int CSIDL_BITBUCKET = 10;
    public const int CSIDL_STARTMENU = 11;
    public const int CSIDL_MYMUSIC = 13;
    public const int CSIDL_MYVIDEOS = 14;
    public const int CSIDL_DESKTOPDIRECTORY = 16;
    public const int CSIDL_DRIVES = 17;
    public const int CSIDL_NETWORK = 18;
    public const int CSIDL_NETHOOD = 19;
    public const int CSIDL_FONTS = 20;
    public const int CSIDL_TEMPLATES = 21;
    public const int CSIDL_COMMON_STARTMENU = 22;
    public const int CSIDL_COMMON_PROGRAMS = 23;
    public const int CSIDL_COMMON_STARTUP = 24;
    public const int CSIDL_COMMON_DESKTOPDIRECTORY = 25;
    public const int CSIDL_APPDATA = 26;
    public const int CSIDL_PRINTHOOD = 27;
    public const int CSIDL_LOCAL_APPDATA = 28;
    public const int CSIDL_ALTSTARTUP = 29;
    public const int CSIDL_COMMON_ALTSTARTUP = 30;
    public const int CSIDL_COMMON_FAVORITES = 31;
    public const int CSIDL_INTERNET_CACHE = 32;
    public const int CSIDL_COOKIES = 33;
    public const int CSIDL_HISTORY = 34;
    public const int CSIDL_COMMON_APPDATA = 35;
    public const int CSIDL_WINDOWS = 36;
    public const int CSIDL_SYSTEM = 37;
    public const int CSIDL_PROGRAM_FILES = 38;
    public const int CSIDL_MYPICTURES = 39;
    public const int CSIDL_PROFILE = 40;
    public const int CSIDL_SYSTEMX86 = 41;
    public const int CSIDL_PROGRAM_FILESX86 = 42;
    public const int CSIDL_PROGRAM_FILES_COMMON = 43;
    public const int CSIDL_PROGRAM_FILES_COMMONX86 = 44;
    public const int CSIDL_COMMON_TEMPLATES = 45;
    public const int CSIDL_COMMON_DOCUMENTS = 46;
    public const int CSIDL_COMMON_ADMINTOOLS = 47;
    public const int CSIDL_ADMINTOOLS = 48;
    public const int CSIDL_CONNECTIONS = 49;
    public const int CSIDL_COMMON_MUSIC = 53;
    public const int CSIDL_COMMON_PICTURES = 54;
    public const int CSIDL_COMMON_VIDEO = 55;
    public const int CSIDL_FLAG_CREATE = 0x8000;

    public const int MAXSHELLEMEMENTS = 42;
    /// <summary>
    /// The folder ids in this array and the names in ShellCSIDLStringArray belong together by
    /// index, so the two arrays must be edited together. The static constructor of TCCHVIOs does
    /// not read this array. It uses the ShellStringArray index as the id instead.
    /// </summary>
    public static int[] ShellCSIDLArray = new int[] { CSIDL_DESKTOP,
                                                      CSIDL_PROGRAMS,
                                                      CSIDL_CONTROLS,
                                                      CSIDL_PRINTERS,
                                                      CSIDL_PERSONAL,
                                                      CSIDL_FAVORITES,
                                                      CSIDL_STARTUP,
                                                      CSIDL_RECENT,
                                                      CSIDL_SENDTO,
                                                      CSIDL_BITBUCKET,
                                                      CSIDL_STARTMENU,
                                                      CSIDL_MYMUSIC,
                                                      CSIDL_MYVIDEOS,
                                                      CSIDL_DESKTOPDIRECTORY,
                                                      CSIDL_DRIVES,
                                                      CSIDL_NETWORK,
                                                      CSIDL_NETHOOD,
                                                      CSIDL_FONTS,
                                                      CSIDL_TEMPLATES,
                                                      CSIDL_COMMON_STARTMENU,
                                                      CSIDL_COMMON_PROGRAMS,
                                                      CSIDL_COMMON_STARTUP,
                                                      CSIDL_DESKTOPDIRECTORY,
                                                      CSIDL_APPDATA,
                                                      CSIDL_PRINTHOOD,
                                                      CSIDL_LOCAL_APPDATA,
                                                      CSIDL_ALTSTARTUP,
                                                      CSIDL_COMMON_STARTUP,
                                                      CSIDL_COMMON_FAVORITES,
                                                      CSIDL_INTERNET_CACHE,
                                                      CSIDL_COOKIES,
                                                      CSIDL_HISTORY,
                                                      CSIDL_COMMON_APPDATA,
                                                      CSIDL_WINDOWS,
                                                      CSIDL_SYSTEM,
                                                      CSIDL_PROGRAM_FILES,
                                                      CSIDL_MYPICTURES,
                                                      CSIDL_PROFILE,
                                                      CSIDL_SYSTEMX86,
                                                      CSIDL_PROGRAM_FILESX86,
                                                      CSIDL_COMMON_MUSIC,
                                                      CSIDL_COMMON_PICTURES,
                                                      CSIDL_COMMON_VIDEO
                                                      };

    /// <summary>
    /// Holds the display names of ShellCSIDLArray in the same order.
    /// </summary>
    public static string[] ShellCSIDLStringArray = new string[] {"CSIDL_DESKTOP",
                                                                 "CSIDL_PROGRAMS",
                                                                 "CSIDL_CONTROLS",
                                                                 "CSIDL_PRINTERS",
                                                                 "CSIDL_PERSONAL",
                                                                 "CSIDL_FAVORITES",
                                                                 "CSIDL_STARTUP",
                                                                 "CSIDL_RECENT",
                                                                 "CSIDL_SENDTO",
                                                                 "CSIDL_BITBUCKET",
                                                                 "CSIDL_STARTMENU",
                                                                 "CSIDL_MYMUSIC",
                                                                 "CSIDL_MYVIDEOS",
                                                                 "CSIDL_DESKTOPDIRECTORY",
                                                                 "CSIDL_DRIVES",
                                                                 "CSIDL_NETWORK",
                                                                 "CSIDL_NETHOOD",
                                                                 "CSIDL_FONTS",
                                                                 "CSIDL_TEMPLATES",
                                                                 "CSIDL_COMMON_STARTMENU",
                                                                 "CSIDL_COMMON_PROGRAMS",
                                                                 "CSIDL_COMMON_STARTUP",
                                                                 "CSIDL_DESKTOPDIRECTORY",
                                                                 "CSIDL_APPDATA",
                                                                 "CSIDL_PRINTHOOD",
                                                                 "CSIDL_LOCAL_APPDATA",
                                                                 "CSIDL_ALTSTARTUP",
                                                                 "CSIDL_COMMON_STARTUP",
                                                                 "CSIDL_COMMON_FAVORITES",
                                                                 "CSIDL_INTERNET_CACHE",
                                                                 "CSIDL_COOKIES",
                                                                 "CSIDL_HISTORY",
                                                                 "CSIDL_COMMON_APPDATA",
                                                                 "CSIDL_WINDOWS",
                                                                 "CSIDL_SYSTEM",
                                                                 "CSIDL_PROGRAM_FILES",
                                                                 "CSIDL_MYPICTURES",
                                                                 "CSIDL_PROFILE",
                                                                 "CSIDL_SYSTEMx86",
                                                                 "CSIDL_PROGRAM_FILESx86",
                                                                 "CSIDL_COMMON_MUSIC",
                                                                 "CSIDL_COMMON_PICTURES",
                                                                 "CSIDL_COMMON_VIDEO"
                                                                 };

    #endregion

    #region Class Constants

    public const int SHGFP_TYPE_CURRENT = 0;
    public const int SHGFP_TYPE_DEFAULT = 1;

    /// <summary>
    /// The buffer size for SHGetFolderPath, which writes at most MAX_PATH characters.
    /// </summary>
    public const int Max_Path = 260;
    public const int S_OK = 0;
    #endregion
    [DllImport("shell32.dll", EntryPoint = "SHGetFolderPath")]
    static extern Int32 SHGetFolderPath(IntPtr hwndOwner, Int32 nFolder, IntPtr hToken, UInt32 dwFlags, [Out] StringBuilder pszPath);


    /// <summary>
    /// Asks the shell for the current path of a folder id. APath is always assigned, but it is only
    /// meaningful when the result is true.
    /// </summary>
    public static bool ShellGetFolderPath(int ACSIDL, out string APath)
    {
      StringBuilder pszPath = new StringBuilder(Max_Path);
      // The flags argument is 0 (SHGFP_TYPE_CURRENT), so the folder's current location is returned
      // and not its default.
      long hResult = ShellFolders.SHGetFolderPath(IntPtr.Zero, ACSIDL, IntPtr.Zero, 0, pszPath);
      // Only S_OK counts as success. Any other HRESULT, including S_FALSE, makes the method return
      // false.
      bool Result = (hResult == S_OK);
      APath = pszPath.ToString();
      return Result;
    }

    public ShellFolders()
    {
    }
  }

  #region TCCHErrorExceptions

  /// <summary>
  /// Provides the exception that is thrown when an error occurs during the EFCreate.<br />
  /// Implements public int LastError { get; protected set; }
  /// </summary>
  public class TCCHEFCreateError : Exception
  {
    /// <summary>
    /// The last reported system error, as returned by the GetLastError function.
    /// </summary>
    public int LastError { get; protected set; }

    /// <summary>
    /// Initializes a new instance of the TCCHEFCreateError class 
    /// </summary>
    /// <param name="ALastError">The last reported system error, as returned by the GetLastError function</param>
    public TCCHEFCreateError(int ALastError)
      : base()
    {
      // Keeps the system error code so that callers can react to the specific failure and not only
      // to the message.
      LastError = ALastError;
    }

    /// <summary>
    /// Initializes a new instance of the TCCHEFCreateError class 
    /// </summary>
    /// <param name="message">The exception's description</param>
    /// <param name="ALastError">The last reported system error, as returned by the GetLastError function</param>
    public TCCHEFCreateError(string message, int ALastError)
      : base(message)
    {
      LastError = ALastError;
    }
  }

  /// <summary>
  /// Provides the exception that is thrown when an error occurs during the EFOpen.<br />
  /// Implements public int LastError { get; protected set; }
  /// </summary>
  public class TCCHEFOpenError : Exception
  {
    /// <summary>
    /// The last reported system error, as returned by the GetLastError function.
    /// </summary>
    public int LastError { get; protected set; }

    /// <summary>
    /// Initializes a new instance of the TCCHEFOpenError class 
    /// </summary>
    /// <param name="ALastError">The last reported system error, as returned by the GetLastError function</param>
    public TCCHEFOpenError(int ALastError)
      : base()
    {
      // Keeps the system error code so that callers can react to the specific failure and not only
      // to the message.
      LastError = ALastError;
    }

    /// <summary>
    /// Initializes a new instance of the TCCHEFOpenError class 
    /// </summary>
    /// <param name="message">The exception's description</param>
    /// <param name="ALastError">The last reported system error, as returned by the GetLastError function</param>
    public TCCHEFOpenError(string message, int ALastError)
      : base(message)
    {
      LastError = ALastError;
    }
  }

  #endregion TCCHErrorExceptions
}
