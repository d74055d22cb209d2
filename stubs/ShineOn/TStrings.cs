// Stand-in for ShineOn (the Delphi RTL for .NET, not served here): Delphi's string lists, with
// only the members GalnoRix calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ShineOn.Rtl
{
    /// <summary>What a sorted list does with an added duplicate.</summary>
    public enum TDuplicates { dupIgnore, dupAccept, dupError }

    /// <summary>A list of strings with Delphi's name=value and delimited-text views.</summary>
    public abstract class TStrings
    {
        /// <summary>
        /// A sorted TStringList in Delphi raises an error when an item is set by index. This stub
        /// replaces the item anyway, which can leave a sorted list out of order.
        /// </summary>
        protected readonly List<string> FItems = new List<string>();

        public int Count => FItems.Count;

        public string this[int index]
        {
            get { return FItems[index]; }
            set { FItems[index] = value; }
        }

        /// <summary>The items by index (Delphi's Strings[]).</summary>
        public TStrings Strings => this;

        /// <summary>The name part of each name=value item.</summary>
        public NamesView Names => new NamesView(this);

        /// <summary>The value of the first item named so, set or read by name.</summary>
        public ValuesView Values => new ValuesView(this);

        public char Delimiter { get; set; } = ',';

        public virtual int Add(string s)
        {
            FItems.Add(s);
            return FItems.Count - 1;
        }

        public virtual void Delete(int index)
        {
            FItems.RemoveAt(index);
        }

        public virtual void Clear()
        {
            FItems.Clear();
        }

        public virtual int IndexOf(string s)
        {
            return FItems.FindIndex(x => string.Equals(x, s, StringComparison.OrdinalIgnoreCase));
        }

        public int IndexOfName(string name)
        {
            for (int i = 0; i < FItems.Count; i++)
            {
                int eq = FItems[i].IndexOf('=');
                if (eq >= 0 && string.Equals(FItems[i].Substring(0, eq), name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        /// <summary>The items, each ended by a line break; set, it splits lines.</summary>
        public string Text
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var s in FItems) sb.Append(s).Append("\r\n");
                return sb.ToString();
            }
            set
            {
                Clear();
                if (string.IsNullOrEmpty(value)) return;
                var lines = value.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
                int n = lines.Length;
                if (lines[n - 1].Length == 0) n--;
                for (int i = 0; i < n; i++) Add(lines[i]);
            }
        }

        /// <summary>The items joined by Delimiter; set, it splits on Delimiter.</summary>
        public string DelimitedText
        {
            get { return string.Join(Delimiter.ToString(), FItems); }
            set
            {
                Clear();
                if (string.IsNullOrEmpty(value)) return;
                // By default, Delphi's DelimitedText also splits on spaces and honours quote
                // characters. This stub splits only on Delimiter and keeps quotes and spaces
                // inside items, and its getter never adds quotes.
                foreach (var s in value.Split(Delimiter)) Add(s);
            }
        }

        public void LoadFromStream(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252), true, 4096, true))
                Text = reader.ReadToEnd();
        }

        public sealed class NamesView
        {
            private readonly TStrings owner;
            internal NamesView(TStrings owner) { this.owner = owner; }

            public string this[int index]
            {
                get
                {
                    string s = owner[index];
                    int eq = s.IndexOf('=');
                    return eq >= 0 ? s.Substring(0, eq) : "";
                }
            }
        }

        public sealed class ValuesView
        {
            private readonly TStrings owner;
            internal ValuesView(TStrings owner) { this.owner = owner; }

            public string this[string name]
            {
                get
                {
                    int i = owner.IndexOfName(name);
                    return i < 0 ? "" : owner[i].Substring(owner[i].IndexOf('=') + 1);
                }
                set
                {
                    int i = owner.IndexOfName(name);
                    if (string.IsNullOrEmpty(value))
                    {
                        if (i >= 0) owner.Delete(i);
                    }
                    else if (i < 0) owner.Add(name + "=" + value);
                    else owner[i] = name + "=" + value;
                }
            }
        }
    }

    /// <summary>A string list that can be kept sorted (case-insensitive, as Delphi's).</summary>
    public class TStringList : TStrings
    {
        private bool sorted;

        public TDuplicates Duplicates { get; set; } = TDuplicates.dupIgnore;

        public bool Sorted
        {
            get { return sorted; }
            set
            {
                if (value && !sorted) Sort();
                sorted = value;
            }
        }

        public void Sort()
        {
            // Delphi compares with the locale-aware AnsiCompareText. This stub sorts with an
            // ordinal case-insensitive comparison, so punctuation and accented letters can sort
            // differently.
            FItems.Sort(StringComparer.OrdinalIgnoreCase);
        }

        public override int Add(string s)
        {
            if (!sorted) return base.Add(s);
            int index = 0;
            if (Find(s, ref index))
            {
                if (Duplicates == TDuplicates.dupIgnore) return index;
                // Delphi raises EStringListError here, but this stub throws
                // InvalidOperationException.
                if (Duplicates == TDuplicates.dupError) throw new InvalidOperationException("String list does not allow duplicates");
            }
            FItems.Insert(index, s);
            return index;
        }

        /// <summary>Binary search of a sorted list: true when found, index where it is or would go.</summary>
        public bool Find(string s, ref int index)
        {
            int lo = 0, hi = FItems.Count - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                int c = string.Compare(FItems[mid], s, StringComparison.OrdinalIgnoreCase);
                if (c == 0) { index = mid; return true; }
                if (c < 0) lo = mid + 1; else hi = mid - 1;
            }
            index = lo;
            return false;
        }

        public override int IndexOf(string s)
        {
            if (!sorted) return base.IndexOf(s);
            int index = 0;
            return Find(s, ref index) ? index : -1;
        }
    }
}
