/*
 * Reads the file version of GalnoRix.dll and turns a dotted version string into a four-part
 * TCCHDLLVersionInfo. The two methods are independent, but the string from GetEngineFileVersion
 * can be passed to FileVersionToVersionInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;

// All the relevant Version information needed to produce product info.

namespace GalnoRix
{
    public class VersionInformation
    {
        /// <summary>
        /// GetEngineFileVersion
        /// </summary>
        public static string GetEngineFileVersion()
        {
            string Result = "";
            TCCHVersionInfo Info;
            // GalnoRix.dll is looked for only in the application base directory.
            Info = new TCCHVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"GalnoRix.dll"));
            // When InfoFound is false, the result stays the empty string.
            if (Info.InfoFound)
            {
                Result = Info.FileVersion;
            }
            Info = null;
            return Result;
        }

        /// <summary>
        /// FileVersionToVersionInfo
        /// </summary>
        public static TCCHDLLVersionInfo FileVersionToVersionInfo(string aFileVersion)
        {
            // Result is a struct whose fields are all set to zero first, so any string not made of
            // exactly four parts yields 0.0.0.0.
            TCCHDLLVersionInfo Result;
            Result.Major = 0;
            Result.Minor = 0;
            Result.Patch = 0;
            Result.Build = 0;
            List<string> VersionParts = new List<string>(aFileVersion.Split('.'));
            if (VersionParts.Count == 4)
            {
                // Convert.ToUInt16 throws on a part that is empty, not a number, or above 65535,
                // as in "1.2.3.70000".
                Result.Major = Convert.ToUInt16(VersionParts[0]);
                Result.Minor = Convert.ToUInt16(VersionParts[1]);
                Result.Patch = Convert.ToUInt16(VersionParts[2]);
                Result.Build = Convert.ToUInt16(VersionParts[3]);
            }
            VersionParts = null;
            return Result;
        }
    }
}
