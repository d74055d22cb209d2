// Stand-in for ShineOn (the Delphi RTL for .NET, not served here): SysUtils routines, file search,
// and small Delphi types, with only the members GalnoRix calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ShineOn.Rtl
{
    public static class SysUtils
    {
        /// <summary>
        /// Delphi's Format: %[index:][-][width][.precision]type with types d u e f g n m p s x,
        /// and %% for a percent sign.
        /// </summary>
        public static string Format(string format, object[] args)
        {
            var sb = new StringBuilder();
            int argIndex = 0;
            int i = 0;
            while (i < format.Length)
            {
                char c = format[i++];
                if (c != '%') { sb.Append(c); continue; }
                if (i < format.Length && format[i] == '%') { sb.Append('%'); i++; continue; }
                bool left = false;
                int width = -1, precision = -1;
                // Unlike Delphi's Format, '*' for an index, width or precision taken from an
                // argument is not read here; it reaches the type switch and throws.
                int n = ReadNumber(format, ref i);
                if (i < format.Length && format[i] == ':') { argIndex = n; i++; n = ReadNumber(format, ref i); }
                if (i < format.Length && format[i] == '-') { left = true; i++; n = ReadNumber(format, ref i); }
                width = n;
                if (i < format.Length && format[i] == '.') { i++; precision = ReadNumber(format, ref i); }
                // Delphi raises EConvertError with this message, where this stub throws
                // FormatException.
                if (i >= format.Length) throw new FormatException("Format '" + format + "' invalid or incompatible with argument");
                char type = char.ToLowerInvariant(format[i++]);
                if (argIndex >= args.Length) throw new FormatException("Format '" + format + "' invalid or incompatible with argument");
                object arg = args[argIndex++];
                string s;
                // Every conversion uses the invariant culture, so the decimal and thousands
                // separators and the 'm' currency sign ignore the locale settings that Delphi's
                // Format follows.
                var inv = CultureInfo.InvariantCulture;
                switch (type)
                {
                    // 'u' is formatted as signed, and 'x' of a negative int widens to 64 bits: -1
                    // gives "-1" and "FFFFFFFFFFFFFFFF", where Delphi gives 4294967295 and
                    // "FFFFFFFF".
                    case 'd':
                    case 'u':
                        s = Convert.ToInt64(arg, inv).ToString(inv);
                        if (precision > 0) s = Convert.ToInt64(arg, inv).ToString("D" + precision, inv);
                        break;
                    case 'x':
                        s = Convert.ToInt64(arg, inv).ToString(precision > 0 ? "X" + precision : "X", inv);
                        break;
                    case 'f':
                        s = Convert.ToDouble(arg, inv).ToString("F" + (precision < 0 ? 2 : precision), inv);
                        break;
                    case 'n':
                        s = Convert.ToDouble(arg, inv).ToString("N" + (precision < 0 ? 2 : precision), inv);
                        break;
                    case 'm':
                        s = Convert.ToDecimal(arg, inv).ToString("C" + (precision < 0 ? 2 : precision), inv);
                        break;
                    case 'e':
                        s = Convert.ToDouble(arg, inv).ToString("E" + (precision < 0 ? 15 : precision - 1), inv);
                        break;
                    case 'g':
                        s = Convert.ToDouble(arg, inv).ToString(precision < 0 ? "G15" : "G" + precision, inv);
                        break;
                    case 'p':
                        s = Convert.ToInt64(arg, inv).ToString("X8", inv);
                        break;
                    case 's':
                        s = Convert.ToString(arg, inv) ?? "";
                        if (precision >= 0 && s.Length > precision) s = s.Substring(0, precision);
                        break;
                    default:
                        throw new FormatException("Format '" + format + "' invalid or incompatible with argument");
                }
                if (width > s.Length) s = left ? s.PadRight(width) : s.PadLeft(width);
                sb.Append(s);
            }
            return sb.ToString();
        }

        private static int ReadNumber(string format, ref int i)
        {
            int start = i;
            while (i < format.Length && char.IsDigit(format[i])) i++;
            return i == start ? -1 : int.Parse(format.Substring(start, i - start), CultureInfo.InvariantCulture);
        }

        /// <summary>The integer in s (decimal, or hexadecimal after '$'), else the default.</summary>
        public static int StrToIntDef(string s, int defaultValue)
        {
            if (s == null) return defaultValue;
            s = s.Trim();
            if (s.StartsWith("$"))
                return int.TryParse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int hex) ? hex : defaultValue;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;
        }

        /// <summary>
        /// The full path of a file name. Mapped network drives are a Windows notion; here the
        /// full path is the universal name.
        /// </summary>
        public static string ExpandUNCFileName(string fileName)
        {
            return string.IsNullOrEmpty(fileName) ? fileName : Path.GetFullPath(fileName);
        }
    }

    /// <summary>File attribute bits of a search.</summary>
    public static class TFileAttribute
    {
        public const int faReadOnly = 0x01;
        public const int faHidden = 0x02;
        public const int faSysFile = 0x04;
        public const int faVolumeID = 0x08;
        public const int faDirectory = 0x10;
        public const int faArchive = 0x20;
        public const int faAnyFile = 0x3F;
    }

    /// <summary>Delphi's FindFirst/FindNext/FindClose over the file system.</summary>
    public struct TSearchRec
    {
        public string Name;
        public int Attr;
        public long Size;
        public DateTime Time;
        private IEnumerator<FileSystemInfo> entries;
        private int wanted;

        public static int FindFirst(string path, int attr, ref TSearchRec searchRec)
        {
            string dir = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(dir)) dir = ".";
            string pattern = Path.GetFileName(path);
            if (string.IsNullOrEmpty(pattern)) pattern = "*";
            if (!Directory.Exists(dir)) return 2;
            // GetFileSystemInfos lists no "." or ".." entries, which Delphi's FindFirst on Windows
            // returns when directories are asked for.
            searchRec.entries = ((IEnumerable<FileSystemInfo>)new DirectoryInfo(dir).GetFileSystemInfos(pattern)).GetEnumerator();
            searchRec.wanted = attr;
            return FindNext(ref searchRec);
        }

        /// <summary>0 with the next entry in the record, else 18 (no more files).</summary>
        public static int FindNext(ref TSearchRec searchRec)
        {
            if (searchRec.entries == null) return 18;
            while (searchRec.entries.MoveNext())
            {
                var info = searchRec.entries.Current;
                int a = 0;
                if ((info.Attributes & FileAttributes.ReadOnly) != 0) a |= TFileAttribute.faReadOnly;
                if ((info.Attributes & FileAttributes.Hidden) != 0) a |= TFileAttribute.faHidden;
                if ((info.Attributes & FileAttributes.System) != 0) a |= TFileAttribute.faSysFile;
                if ((info.Attributes & FileAttributes.Directory) != 0) a |= TFileAttribute.faDirectory;
                if ((info.Attributes & FileAttributes.Archive) != 0) a |= TFileAttribute.faArchive;
                // As Delphi: normal files always match; special attributes only when asked for.
                if ((a & (TFileAttribute.faHidden | TFileAttribute.faSysFile | TFileAttribute.faDirectory) & ~searchRec.wanted) != 0)
                    continue;
                searchRec.Name = info.Name;
                searchRec.Attr = a;
                searchRec.Size = info is FileInfo f ? f.Length : 0;
                searchRec.Time = info.LastWriteTime;
                return 0;
            }
            return 18;
        }

        public static void FindClose(ref TSearchRec searchRec)
        {
            searchRec.entries?.Dispose();
            searchRec.entries = null;
        }
    }

    /// <summary>Delphi's TDateTime: days since 1899-12-30 (the OLE automation date).</summary>
    public struct TDateTime
    {
        private readonly double value;

        public TDateTime(double value)
        {
            this.value = value;
        }

        public static explicit operator DateTime(TDateTime d)
        {
            return DateTime.FromOADate(d.value);
        }
    }

    /// <summary>Delphi's Free for any object.</summary>
    public static class TObjectExtender
    {
        public static void Free(object obj)
        {
            (obj as IDisposable)?.Dispose();
        }
    }

    /// <summary>Path helpers.</summary>
    public static class NetUtils
    {
        public static string AddTrailingPathDelimiter(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            char last = path[path.Length - 1];
            return last == '\\' || last == Path.DirectorySeparatorChar ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>Adds to list every file under dir (its sub-folders too) that matches mask.</summary>
        public static void GrepDirectories(string dir, string mask, TStrings list)
        {
            if (!Directory.Exists(dir)) return;
            foreach (var file in Directory.GetFiles(dir, mask, SearchOption.AllDirectories))
                list.Add(file);
        }
    }

    /// <summary>Delphi's interface list.</summary>
    public interface IInterfaceList
    {
        object this[int index] { get; set; }
        int Count { get; }
        int Add(object item);
        void Delete(int index);
        int Remove(object item);
    }

    /// <summary>A list of interface references.</summary>
    public class TInterfaceList : IInterfaceList, IEnumerable
    {
        private readonly List<object> items = new List<object>();

        public object this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public int Count => items.Count;

        public int Add(object item)
        {
            items.Add(item);
            return items.Count - 1;
        }

        public void Delete(int index)
        {
            items.RemoveAt(index);
        }

        /// <summary>Removes the item; returns its former index, or -1.</summary>
        public int Remove(object item)
        {
            int i = items.IndexOf(item);
            if (i >= 0) items.RemoveAt(i);
            return i;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
