/*
 * Resolves a file name to a full path and collects facts about that file: its last-write time as a
 * value and as short date and time strings, optionally the base address of a module in the current
 * process loaded from that path, and the strings from its version resource. Each constructor runs
 * GetVersionInfo, which first resets every private field and then calls the path, time and version
 * steps in order. Each public property only reads the private field that GetVersionInfo filled.
 * Calling GetVersionInfo again replaces everything gathered for the previous file.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace GalnoRix
{
    public class TCCHVersionInfo : inVersionInformation.ICCHVersionInfo
    {
        public bool FileFound
        {
            get { return FFileFound; }
        }

        public bool InfoFound
        {
            get { return FInfoFound; }
        }

        public string FilePath
        {
            get { return FFilePath; }
        }

        public DateTime FileDateTime
        {
            get { return FFileDateTime; }
        }

        public string FileDateStr
        {
            get { return FFileDateStr; }
        }

        public string FileTimeStr
        {
            get { return FFileTimeStr; }
        }

        public string Language
        {
            get { return FLanguage; }
        }

        public string CompanyName
        {
            get { return FCompanyName; }
        }

        public string FileDescription
        {
            get { return FFileDescription; }
        }

        public string FileVersion
        {
            get { return FFileVersion; }
        }

        public string InternalName
        {
            get { return FInternalName; }
        }

        public string LegalCopyright
        {
            get { return FLegalCopyright; }
        }

        public string LegalTradeMarks
        {
            get { return FLegalTradeMarks; }
        }

        public string OriginalFilename
        {
            get { return FOriginalFilename; }
        }

        public string ProductName
        {
            get { return FProductName; }
        }

        public string ProductVersion
        {
            get { return FProductVersion; }
        }

        public string Comments
        {
            get { return FComments; }
        }

        public string PrivateBuild
        {
            get { return FPrivateBuild; }
        }

        public string SpecialBuild
        {
            get { return FSpecialBuild; }
        }

        public uint BaseAddressActual
        {
            get { return FBaseAddressActual; }
        }

        public uint BaseAddressPreferred
        {
            get { return FBaseAddressPreferred; }
        }

        #region Private data

        /// <summary>
        /// Capacity given to the StringBuilder that SearchPath writes into, and the buffer length
        /// passed with it.
        /// </summary>
        const int MAX_PATH = 260;
        string FFileDescription = string.Empty;
        string FCompanyName = string.Empty;
        string FInternalName = string.Empty;
        string FOriginalFilename = string.Empty;
        string FComments = string.Empty;
        string FProductVersion = string.Empty;
        string FFileVersion = string.Empty;
        string FProductName = string.Empty;
        string FLegalCopyright = string.Empty;
        string FLegalTradeMarks = string.Empty;
        string FPrivateBuild = string.Empty;
        string FSpecialBuild = string.Empty;
        bool FInfoFound = false;
        string FLanguage = string.Empty;
        string FFilePath = string.Empty;
        bool FFileFound = false;
        /// <summary>
        /// Set to DateTime.Now on each reset, so it keeps that time when the file cannot be found.
        /// </summary>
        DateTime FFileDateTime;
        string FFileTimeStr = string.Empty;
        string FFileDateStr = string.Empty;
        uint FBaseAddressActual = 0;
        uint FBaseAddressPreferred = 0;

        #endregion Private data

        public TCCHVersionInfo(string AFileName, Boolean WithBaseAddress)
        {
            GetVersionInfo(AFileName, WithBaseAddress);
        }

        /// <summary>
        /// An empty name makes GetVersionInfo_GetFilePathName use the running program's own file,
        /// and base-address lookup is on.
        /// </summary>
        public TCCHVersionInfo() : this("")
        {
        }

        /// <summary>
        /// Base-address lookup defaults to on.
        /// </summary>
        public TCCHVersionInfo(string AFileName) : this(AFileName, true)
        {
        }

        //	Determines if the Version element "ProductVersion" is set to  "NPF"; meaning this file was complied by
        //	the System QA process. Returns True if it was, False if it wasn't or ProductVersion isn't available
        public bool CompiledBySystemQA()
        {
            bool Result;
            // Ordinal, case-sensitive match, so "npf" gives false, and so does the empty string
            // left behind when no version information was read.
            Result = "NPF" == FProductVersion;
            return Result;
        }

        /// <summary>
        /// Returns whether the file was found and puts its path in AFilePath, which is first
        /// cleared to "". A name with a directory part is made absolute against the current
        /// directory and checked with File.Exists. A bare name such as "x.dll" goes to SearchPath
        /// instead, and that result is taken without a further existence check.
        /// </summary>
        public bool GetVersionInfo_GetFilePathName(string aFileName, ref string AFilePath)
        {
            bool Result;
            int PathLength = 0;
            AFilePath = "";
            Result = true;
            string ConcatFileName = "";
            // An empty name means the executable named by the first command-line argument.
            if ("" == aFileName)
            {
                ConcatFileName = Environment.GetCommandLineArgs()[0]; // the Program file name
            }
            else
            {
                ConcatFileName = aFileName;
            }

            if ("" != Path.GetDirectoryName(ConcatFileName))
            {
                AFilePath = Path.GetFullPath(ConcatFileName);
                Result = File.Exists(AFilePath);
            }
            else
            {
                StringBuilder PathBuffer = new StringBuilder(MAX_PATH);
                int SearchCode = NativeMethods.SearchPath((string)null, ConcatFileName, (string)null, MAX_PATH,
                                                          PathBuffer, ref PathLength);
                // A positive return code counts as found; zero or a negative code leaves AFilePath
                // empty and returns false.
                if (0 < SearchCode)
                {
                    AFilePath = PathBuffer.ToString();
                }
                else
                {
                    Result = false;
                }
            }

            return Result;
        }

        /// <summary>
        /// Returns the last-write time through ADateTime, along with two strings. The date has the
        /// form yy-MM-dd. The time uses a 12-hour clock with no AM/PM marker, so 15:04:05 becomes
        /// "3:04:05".
        /// </summary>
        public void GetVersionInfo_GetFileTime(string AFilePath, ref DateTime ADateTime, ref string ADateStr,
                                               ref string ATimeStr)
        {
            ADateStr = "";
            ATimeStr = "";
            ADateTime = File.GetLastWriteTime(AFilePath);
            ADateStr = ADateTime.ToString("yy-MM-dd");
            ATimeStr = ADateTime.ToString("h:mm:ss");
        }

        /// <summary>
        /// Depends only on the current thread's culture and not on the file: "fr" gives "French"
        /// and every other language gives "English".
        /// </summary>
        public string GetVersionInfo_GetLanguage()
        {
            string Result;
            CultureInfo VarCultureInfo = Thread.CurrentThread.CurrentCulture;
            switch (VarCultureInfo.TwoLetterISOLanguageName.Substring(0, 2))
            {
                case "fr":
                    Result = "French";
                    break;
                default:
                    Result = "English";
                    break;
            }

            return Result;
        }

        /// <summary>
        /// Every field is cleared before anything is read, so a failed step never leaves values
        /// from an earlier call. If the path cannot be resolved, the method returns with FileFound
        /// false and no time, address or version data. Otherwise the time is always read, the base
        /// address only when asked for, and the version strings last.
        /// </summary>
        public void GetVersionInfo(string AFileName, Boolean WithBaseAddress)
        {
            FInfoFound = false;
            FFileFound = false;
            FFileDateTime = DateTime.Now;
            FFileDescription = "";
            FCompanyName = "";
            FInternalName = "";
            FOriginalFilename = "";
            FComments = "";
            FProductVersion = "";
            FFileVersion = "";
            FProductName = "";
            FLegalCopyright = "";
            FLegalTradeMarks = "";
            FPrivateBuild = "";
            FSpecialBuild = "";
            FLanguage = "";
            FFilePath = "";
            FFileTimeStr = "";
            FFileDateStr = "";
            FBaseAddressActual = 0;
            FBaseAddressPreferred = 0;
            FInfoFound = false;
            FFileFound = GetVersionInfo_GetFilePathName(AFileName, ref FFilePath);
            if (!FFileFound)
                return;
            GetVersionInfo_GetFileTime(FFilePath, ref FFileDateTime, ref FFileDateStr, ref FFileTimeStr);

            if (WithBaseAddress)
            {
                // The enum values are compared as integers, so any version ordered at or after
                // wsWin2K takes the module scan.
                if ((int) SDKUtils.GetWindowsVersion() >= (int) TWindowsVersion.wsWin2K)
                {
                    Process Process = Process.GetCurrentProcess();
                    ProcessModuleCollection Modules = Process.Modules;
                    // Scans the modules loaded in this process and stops at the first one whose
                    // file name equals the resolved path, ignoring case. If none matches,
                    // BaseAddressActual stays 0.
                    for (int Index = 0; Index < Modules.Count; ++Index)
                    {
                        if (0 == string.Compare(Modules[Index].FileName, FFilePath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The address passes through long before the unchecked cast to uint,
                            // so only its low 32 bits are kept.
                            FBaseAddressActual = (uint)(long)Modules[Index].BaseAddress;
                            break;
                        }
                    }
                }
                else
                {
                    Debug.Assert(false, "Gemini - Code not converted");
                }
            }

            FileVersionInfo VersionInfo;
            VersionInfo = FileVersionInfo.GetVersionInfo(FFilePath);
            // A null FileVersion is the signal that the file has no version resource. In that case
            // InfoFound stays false and all version strings, Language included, remain empty.
            if (VersionInfo.FileVersion != null)
            {
                // FInfoFound is set only here, once the file holds version information.
                FInfoFound = true;
                FLanguage = GetVersionInfo_GetLanguage();
                FFileDescription = VersionInfo.FileDescription;
                FCompanyName = VersionInfo.CompanyName;
                FInternalName = VersionInfo.InternalName;
                FOriginalFilename = VersionInfo.OriginalFilename;
                FComments = VersionInfo.Comments;
                FProductVersion = VersionInfo.ProductVersion;
                FFileVersion = VersionInfo.FileVersion;
                FProductName = VersionInfo.ProductName;
                FLegalCopyright = VersionInfo.LegalCopyright;
                FLegalTradeMarks = VersionInfo.LegalTrademarks;
                FPrivateBuild = VersionInfo.PrivateBuild;
                FSpecialBuild = VersionInfo.SpecialBuild;
            }
        }
    }
}
