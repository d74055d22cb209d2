// Stand-in for ShineOn (the Delphi RTL for .NET, not served here): Delphi's INI files, with only
// the members GalnoRix calls. Files are read and written as ANSI (code page 1252) text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ShineOn.Rtl
{
    /// <summary>INI file held in memory as its lines, so comments and order survive a rewrite.</summary>
    public abstract class TCustomIniFile : IDisposable
    {
        /// <summary>
        /// Code page 1252 is fixed here, whereas the Windows profile API behind Delphi's TIniFile
        /// uses the system ANSI code page.
        /// </summary>
        private static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        private sealed class Section
        {
            public string Name;
            public readonly List<string> Lines = new List<string>();
        }

        private readonly List<string> header = new List<string>();
        private readonly List<Section> sections = new List<Section>();

        protected TCustomIniFile(string fileName)
        {
            FileName = fileName;
            if (!File.Exists(fileName)) return;
            Section current = null;
            foreach (var raw in File.ReadAllLines(fileName, Ansi))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new Section { Name = line.Substring(1, line.Length - 2).Trim() };
                    sections.Add(current);
                }
                else if (current == null) header.Add(raw);
                else current.Lines.Add(raw);
            }
        }

        public string FileName { get; }

        private Section FindSection(string name)
        {
            return sections.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsComment(string line)
        {
            string t = line.TrimStart();
            return t.Length == 0 || t[0] == ';' || t[0] == '#';
        }

        private static int FindKey(Section section, string key)
        {
            for (int i = 0; i < section.Lines.Count; i++)
            {
                string line = section.Lines[i];
                int eq = line.IndexOf('=');
                if (!IsComment(line) && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        public void ReadSections(TStrings strings)
        {
            strings.Clear();
            foreach (var s in sections) strings.Add(s.Name);
        }

        public void ReadSection(string section, TStrings strings)
        {
            strings.Clear();
            var sec = FindSection(section);
            if (sec == null) return;
            foreach (var line in sec.Lines)
            {
                int eq = line.IndexOf('=');
                if (!IsComment(line) && eq > 0) strings.Add(line.Substring(0, eq).Trim());
            }
        }

        public string ReadString(string section, string key, string defaultValue)
        {
            var sec = FindSection(section);
            int i = sec == null ? -1 : FindKey(sec, key);
            if (i < 0) return defaultValue;
            string line = sec.Lines[i];
            // Enclosing quotes stay part of the value here, whereas GetPrivateProfileString, which
            // Delphi's TIniFile reads through on Windows, drops a pair of single or double quotes
            // around it.
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        public bool ValueExists(string section, string key)
        {
            var sec = FindSection(section);
            return sec != null && FindKey(sec, key) >= 0;
        }

        public void WriteString(string section, string key, string value)
        {
            var sec = FindSection(section);
            if (sec == null)
            {
                sec = new Section { Name = section };
                sections.Add(sec);
            }
            int i = FindKey(sec, key);
            if (i >= 0) sec.Lines[i] = key + "=" + value;
            else
            {
                int at = sec.Lines.Count;
                while (at > 0 && sec.Lines[at - 1].Trim().Length == 0) at--;
                sec.Lines.Insert(at, key + "=" + value);
            }
            Changed();
        }

        public void DeleteKey(string section, string key)
        {
            var sec = FindSection(section);
            int i = sec == null ? -1 : FindKey(sec, key);
            if (i < 0) return;
            sec.Lines.RemoveAt(i);
            Changed();
        }

        public void EraseSection(string section)
        {
            var sec = FindSection(section);
            if (sec == null) return;
            sections.Remove(sec);
            Changed();
        }

        /// <summary>Called after each change; a file that writes through saves here.</summary>
        protected virtual void Changed()
        {
        }

        /// <summary>Writes the held lines to the file.</summary>
        public virtual void UpdateFile()
        {
            var lines = new List<string>(header);
            foreach (var s in sections)
            {
                lines.Add("[" + s.Name + "]");
                lines.AddRange(s.Lines);
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(FileName));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            File.WriteAllLines(FileName, lines, Ansi);
        }

        public void Free()
        {
            Dispose();
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>INI file whose every change reaches the disk at once, as Windows' profile API.</summary>
    public class TIniFile : TCustomIniFile
    {
        public TIniFile(string fileName) : base(fileName) { }

        protected override void Changed()
        {
            UpdateFile();
        }
    }

    /// <summary>INI file read into memory; changes reach the disk through UpdateFile.</summary>
    public class TMemIniFile : TCustomIniFile
    {
        public TMemIniFile(string fileName) : base(fileName) { }
    }
}
