/*
 * Maps a template header onto a compound, storing each header field as a string stream under a
 * path that starts with "Header". LoadFromCompound reads every field through GetHeaderStr;
 * SaveToCompound writes every field back through SetHeaderStr as new memory streams. Besides the
 * fields kept by the base header, the class holds a state text and an integer of add-in bit flags,
 * both of which persist as strings. If loading fails, the header is reset to its defaults.
 */
using System;
using System.Windows.Forms;
using MELRILIXPublicConstant;

namespace GalnoRix
{
    public class TCCHTemplateCompoundHeader : TCCHTemplateHeader, ICCHTemplateCompoundHeader
    {
        /// <summary>
        /// Default state, used when the compound has no State entry and after Reset.
        /// </summary>
        public static readonly string Template_Has_No_Error = "Has no error";

        // Headers
        public static readonly string HeaderPath            = "Header";
        // Header/CopyRight, Header/Signature, Header/LocalSignature 
        public static readonly string CopyRightPath         = "\\CopyRight";
        public static readonly string SignaturePath         = "\\Signature";
        public static readonly string LocalSignaturePath    = "\\LocalSignature";
        // Header/Version, Header/CalcVersion 
        public static readonly string VersionPath           = "\\Version";
        public static readonly string CalcVersionPath       = "\\CalcVersion";
        // Header/State, Header/FormList, Header/CreateVersion 
        public static readonly string StatePath             = "\\State";
        public static readonly string FormListPath          = "\\FormList";
        public static readonly string CreateVersionPath     = "\\CreateVersion";
        // Header/AddInsBitFields 
        // Description: 
        //   Bitfields of used AddIns
        public static readonly string AddInsBitFieldsPath   = "\\AddInsBitFields";
        string _State               = "";
        /// <summary>
        /// One bit per add-in, addressed by bit position through GetAddInsBit and SetAddInsBit.
        /// </summary>
        int    _AddInsBitFields     = 0;

        // Summary:
        //     Constructor for the template header.
        //
        // Parameters:
        //   ACompound: Compound to load the header from (optional).
        public TCCHTemplateCompoundHeader(TCompound ACompound = null)
        {
            // Set before any load, so a header built without a compound still reports the no-error
            // state.
            _State = Template_Has_No_Error;
            if (ACompound != null)
            {
                LoadFromCompound(ACompound);
            }
        }

        /// <summary>
        /// Returns an empty string when the compound has no stream at the path; the finally block
        /// frees the stream even if reading throws.
        /// </summary>
        protected string GetHeaderStr(TCompound ACompound, string ASubPath)
        {
            string Result = "";
            TCCHVIOs AVIOs = ACompound.Vios[HeaderPath + ASubPath];
            if (AVIOs != null)
            {
                try
                {
                    Result = AVIOs.ReadString();
                }
                finally
                {
                    AVIOs.Free();
                }
            }
            return Result;
        }

        /// <summary>
        /// Each call writes a fresh memory stream holding only the value, after setting the entry
        /// at the same path to null.
        /// </summary>
        protected void SetHeaderStr(TCompound ACompound, string ASubPath, string AValue)
        {
            TCCHVIOs AVIOs = new TCCHMemoryStream();
            AVIOs.WriteString(AValue);
            ACompound.Entries[HeaderPath + ASubPath] = null;
            ACompound.Vios[HeaderPath + ASubPath]    = AVIOs;
        }

        /// <summary>
        /// Base defaults: not predefined, user-defined; the setters below do nothing here, so
        /// assigning IsPredefined or IsUserDefined changes nothing unless a subclass overrides
        /// them.
        /// </summary>
        protected virtual bool GetIsMELRILIXGroup()
        {
            return false;
        }

        protected virtual bool GetIsUserGroup()
        {
            return true;
        }

        protected virtual void SetIsMELRILIXGroup(bool Value)
        {
        }

        protected virtual void SetIsUserGroup(bool Value)
        {               
        }

        public override void Reset()
        {
            base.Reset();
            _State = Template_Has_No_Error;
        }

        public virtual void LoadFromCompound(TCompound ACompound)
        {
            try
            {
                // Missing entries for these fields come back as empty strings rather than failing.
                CopyRight               = GetHeaderStr(ACompound, CopyRightPath);
                CalcVersion             = GetHeaderStr(ACompound, CalcVersionPath);
                Signature               = GetHeaderStr(ACompound, SignaturePath);
                Version                 = GetHeaderStr(ACompound, VersionPath);
                CreateVersion           = GetHeaderStr(ACompound, CreateVersionPath);
                if (ACompound.Entries[HeaderPath+StatePath] != null)
                {
                    _State = GetHeaderStr(ACompound, StatePath);
                }
                else
                {
                    _State = Template_Has_No_Error;
                }
                // Handle "Header/AddInsBitFields" element. The element contains the bit fields of AddIns but it
                // may not be present in the Template element set. The assignment is conditional so that it
                // stays compatible with old rule files.
                if (ACompound.Entries[HeaderPath + AddInsBitFieldsPath] != null)
                {
                    // A value that is not an integer, including an empty string, makes
                    // Convert.ToInt32 throw, which sends control to the catch block below.
                    _AddInsBitFields = Convert.ToInt32(GetHeaderStr(ACompound, AddInsBitFieldsPath));
                }
                else
                {
                    _AddInsBitFields = 0;
                }
            }
            catch
            {
                // Any exception during loading lands here; Reset restores the base defaults and
                // the state but does not touch _AddInsBitFields.
                Reset();
            }
        }

        /// <summary>
        /// Always writes State and AddInsBitFields, so a compound saved here passes both entry
        /// checks on the next load.
        /// </summary>
        public virtual void SaveToCompound(TCompound ACompound)
        {
            SetHeaderStr(ACompound, CopyRightPath,     CopyRight);
            SetHeaderStr(ACompound, CalcVersionPath,   CalcVersion);
            SetHeaderStr(ACompound, SignaturePath,     Signature);
            SetHeaderStr(ACompound, VersionPath,       Version);
            SetHeaderStr(ACompound, CreateVersionPath, CreateVersion);
            SetHeaderStr(ACompound, StatePath,         _State);
            SetHeaderStr(ACompound, AddInsBitFieldsPath, _AddInsBitFields.ToString());
        }

        public bool IsVisibleWithCalcInTemplateManager(string ACalcVersion)
        {
            // Both visibility checks ask ValidateCalcVersion for a set of supported-action flags
            // and test only the flag they need.
            TCCHSupportedAction Result = ValidateCalcVersion(ACalcVersion);
            return Result.HasFlag(TCCHSupportedAction.saCanView);
        }

        public bool CanOpenWithCalcInTemplateManager(string ACalcVersion)
        {
            TCCHSupportedAction Result = ValidateCalcVersion(ACalcVersion);
            return Result.HasFlag(TCCHSupportedAction.saCanOpen);
        }  

        public bool IsPredefined
        {
            get
            {
                return GetIsMELRILIXGroup();
            }
            set
            {
                SetIsMELRILIXGroup(value);
            }
        }

        public bool IsUserDefined
        {
            get
            {
                return GetIsUserGroup();
            }
            set
            {
                SetIsUserGroup(value);
            }
        }

        public string State
        {
            get
            {
                return _State;
            }
            set
            {
                _State = value;
            }
        }
		
        public virtual Boolean GetAddInsBit(int BitPos)
        {
            // Example: with BitPos 3 the mask is 8; fields 10 (binary 1010) give true. C# uses
            // only the low five bits of the shift count, so BitPos 32 tests bit 0.
            return ((_AddInsBitFields & (1 << BitPos)) != 0);
        }

        public virtual void SetAddInsBit(int BitPos, Boolean Value)
        {
          // Example: setting bit 0 on 10 gives 11, and clearing bit 3 on 10 gives 2; other bits
          // are unchanged.
          if (Value) 
            _AddInsBitFields |= (1 << BitPos);
          else
            _AddInsBitFields &= ~(1 << BitPos);
        }

        public virtual Int32 GetAddIns()
        {
            return _AddInsBitFields;
        }

        /// <summary>
        /// Replaces all add-in bits at once; SaveToCompound writes the value as a decimal string.
        /// </summary>
        public virtual void SetAddIns(Int32 AddIns)
        {
            _AddInsBitFields = AddIns;
        }
    }
}
