using System;
using System.Globalization;
using System.Threading;
using ShineOn.Rtl;

namespace GalnoRix
{
    /// <summary>Policy for caught exceptions.</summary>
    public static class MELRILIXException
    {
        /// <summary>
        /// True for the failures no caller can recover from (out of memory, stack overflow,
        /// thread abort, access violation), which a catch-all must raise again.
        /// </summary>
        public static bool MELRILIXShouldReRaise(this Exception aException)
        {
            return aException is OutOfMemoryException || aException is StackOverflowException
                || aException is ThreadAbortException || aException is AccessViolationException;
        }
    }

    /// <summary>Disposing a VIOs through its Stream base.</summary>
    public static class TCCHVIOsExtensions
    {
        public static void Dispose(TCCHVIOs aVIOs)
        {
            ((IDisposable)aVIOs)?.Dispose();
        }
    }

    /// <summary>File name helpers.</summary>
    public static class FileUtils
    {
        /// <summary>The path ended by a directory separator ('\\' or the system's).</summary>
        public static string IncludeTrailingPathDelimiter(string aPath)
        {
            return NetUtils.AddTrailingPathDelimiter(aPath);
        }

        /// <summary>The full, universal form of a file name.</summary>
        public static string MELRILIXExpandUNCFileName(string aFileName)
        {
            return SysUtils.ExpandUNCFileName(aFileName);
        }
    }

    /// <summary>String helpers.</summary>
    public static partial class MELRILIXStrUtils
    {
        /// <summary>
        /// Compares dotted versions part by part: -1, 0 or 1. With aNumeric the parts compare as
        /// numbers ("10" after "9"), else as text; a missing part counts as 0 (or empty).
        /// </summary>
        public static int CompareVersion(string aVersion1, string aVersion2, bool aNumeric)
        {
            string[] p1 = (aVersion1 ?? "").Split('.');
            string[] p2 = (aVersion2 ?? "").Split('.');
            for (int i = 0; i < Math.Max(p1.Length, p2.Length); i++)
            {
                string a = i < p1.Length ? p1[i].Trim() : "";
                string b = i < p2.Length ? p2[i].Trim() : "";
                int c;
                if (aNumeric && long.TryParse(a.Length == 0 ? "0" : a, NumberStyles.Integer, CultureInfo.InvariantCulture, out long x)
                    && long.TryParse(b.Length == 0 ? "0" : b, NumberStyles.Integer, CultureInfo.InvariantCulture, out long y))
                    c = x.CompareTo(y);
                else
                    c = string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
                if (c != 0) return Math.Sign(c);
            }
            return 0;
        }

        /// <summary>The non-empty parts of aText between the delimiter characters.</summary>
        public static TStringList StrTokenize(string aText, string aDelimiters)
        {
            var result = new TStringList();
            foreach (var token in (aText ?? "").Split(aDelimiters.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                result.Add(token);
            return result;
        }

        public static TStringList StrTokenize(string aText, char aDelimiter)
        {
            return StrTokenize(aText, aDelimiter.ToString());
        }

        /// <summary>True when the version equals one of a ';' or ',' separated list.</summary>
        public static bool IsASupportedversion(string aVersion, string aSupportedVersions)
        {
            foreach (var supported in (aSupportedVersions ?? "").Split(';', ','))
            {
                if (supported.Trim().Length > 0 && CompareVersion(aVersion, supported.Trim(), true) == 0)
                    return true;
            }
            return false;
        }
    }
}
