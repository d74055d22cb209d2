using System;
using System.Globalization;
using System.Text;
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

    /// <summary>Names of the languages in resource paths.</summary>
    public static class MELRILIXTypes
    {
        public static readonly string[] LangResName = { "EN", "FR" };

        public static string LangResNameToStr(eLanguage aLanguage)
        {
            return LangResName[(int)aLanguage];
        }
    }

    /// <summary>Shell folder ids used by name.</summary>
    public enum CSIDL
    {
        CSIDL_APPDATA = ShellFolders.CSIDL_APPDATA
    }

    /// <summary>Shell folders of the shared data.</summary>
    public static class enumShell
    {
        /// <summary>The data folder shared by all users.</summary>
        public const int SSHGFP_SHARED_APPDATA_FULLPATH = ShellFolders.CSIDL_COMMON_APPDATA;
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

        /// <summary>Characters a Windows file name cannot hold.</summary>
        public static readonly char[] INVALID_WINDOWS_FILE_CHARSET = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>True for a non-empty text of hexadecimal digits only.</summary>
        public static bool IsHexaString(string aText)
        {
            if (string.IsNullOrEmpty(aText)) return false;
            foreach (char c in aText)
            {
                if (!Uri.IsHexDigit(c)) return false;
            }
            return true;
        }

        /// <summary>Fills aStrings with the parts of aText between the delimiters.</summary>
        public static void StringToStrings(string aText, ref TStringList aStrings, string aDelimiter)
        {
            if (aStrings == null) aStrings = new TStringList();
            aStrings.Clear();
            foreach (var part in (aText ?? "").Split(new[] { aDelimiter }, StringSplitOptions.None))
                aStrings.Add(part);
        }

        /// <summary>
        /// The text encrypted (TCCHEncryptedVIOs) and written as hexadecimal, so it fits an INI
        /// value.
        /// </summary>
        public static string EncryptString(string aText, out TCCHEncryptionError aError)
        {
            var data = new TCCHMemoryStream();
            var encrypted = new TCCHEncryptedVIOs(data, TFileMode.fmCreate, false, false);
            encrypted.Write(Encoding.UTF8.GetBytes(aText ?? ""));
            var bytes = new byte[data.Size];
            data.Position = 0;
            data.Read(bytes, 0, bytes.Length);
            aError = TCCHEncryptionError.eeSuccess;
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>The text EncryptString encrypted; empty with eeFailed when it is not such a text.</summary>
        public static string DecryptString(string aText, out TCCHEncryptionError aError)
        {
            aError = TCCHEncryptionError.eeFailed;
            if (!IsHexaString(aText) || aText.Length % 2 != 0) return "";
            var bytes = new byte[aText.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(aText.Substring(2 * i, 2), 16);
            try
            {
                var encrypted = new TCCHEncryptedVIOs(new TCCHMemoryStream(bytes), TFileMode.fmOpenRead, true, false);
                var plain = new byte[encrypted.Size];
                encrypted.Read(plain, 0, plain.Length);
                aError = TCCHEncryptionError.eeSuccess;
                return Encoding.UTF8.GetString(plain);
            }
            catch (EEncryptedDataException)
            {
                return "";
            }
        }

        /// <summary>
        /// A key name that never equals aKey and is the same on every call, so the encrypted value
        /// can be found again: "K" and a hash of the name in hexadecimal.
        /// </summary>
        public static string EncodeKeyName(string aKey, out TCCHEncryptionError aError)
        {
            aError = TCCHEncryptionError.eeSuccess;
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return "K" + BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(aKey ?? ""))).Replace("-", "").Substring(0, 32);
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
