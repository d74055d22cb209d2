/*
 * Declares a read-only contract for a file's path, timestamp and version-resource strings;
 * GetVersionInfo takes the file name and a flag for whether base addresses are also wanted, and
 * FileFound and InfoFound report two separate found states.
 */
using System;

namespace inVersionInformation
{
    public interface ICCHVersionInfo
    {
        bool FileFound{ get; }
        bool InfoFound{ get; }

	    string FilePath { get; }
	    DateTime FileDateTime { get; }
	    string FileDateStr{ get; }
	    string FileTimeStr{ get; }
 
	    string Language{ get; }
	    string CompanyName{ get; }
	    string FileDescription{ get; }
        string FileVersion { get; }
	    string InternalName{ get; }
	    string LegalCopyright{ get; }
    	string LegalTradeMarks{ get; }
	    string OriginalFilename{ get; }
	    string ProductName{ get; }
	    string ProductVersion{ get; }
	    string Comments{ get; }
	    string PrivateBuild{ get; }
	    string SpecialBuild{ get; }
        
	    /// <summary>
	    /// Being uint, each address is limited to 32 bits.
	    /// </summary>
	    uint BaseAddressActual { get; }
	    uint BaseAddressPreferred { get; }

        void GetVersionInfo(string AFileName, bool WithBaseAddress);
        bool CompiledBySystemQA();
    }	
}
