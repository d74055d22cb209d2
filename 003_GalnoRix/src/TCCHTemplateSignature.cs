/*
 * Routes every public signature property through protected virtual getters and setters, so
 * subclasses choose where values live. Here only the create version is stored; the other getters
 * return fixed defaults and their setters discard the value. On these values it compares versions
 * and tests signature equality. It also uses the calc version's major part to decide whether a
 * template may be opened, only viewed, or rolled forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalnoRix
{
    public class TCCHTemplateSignature : ICCHTemplateSignature
    {
        /// <summary>
        /// The only value kept here; the other properties read defaults until a subclass overrides
        /// their accessors.
        /// </summary>
        private string _CreateVersion = "";

        public TCCHTemplateSignature()
        {
        }

        protected virtual string GetCopyRight()
        {
            return "";
        }

        protected virtual string GetSignature()
        {
            return "";
        }

        /// <summary>
        /// Default seen by CompareVersion and IsASupportedversion when no subclass supplies a
        /// version.
        /// </summary>
        protected virtual string GetVersion()
        {
            return "0.0.0";
        }

        protected virtual string GetLocalSignature()
        {
            return "";
        }

        protected virtual string GetCalcVersion()
        {
            return "0.0.0.0";
        }

        protected virtual string GetCreateVersion()
        {
            return _CreateVersion;
        }

        protected virtual void SetCopyRight(string Value)
        {
        }

        protected virtual void SetSignature(string Value)
        {
        }

        protected virtual void SetVersion(string Value)
        {
        }

        protected virtual void SetLocalSignature(string Value)
        {
        }

        protected virtual void SetCalcVersion(string Value)
        {
        }

        protected virtual void SetCreateVersion(string Value)
        {
            _CreateVersion = Value;
        }

        public string CopyRight
        {
            get { return GetCopyRight(); }
            set { SetCopyRight(value); }
        }

        public string Signature
        {
            get { return GetSignature(); }
            set { SetSignature(value); }
        }

        public string LocalSignature
        {
            get { return GetLocalSignature(); }
            set { SetLocalSignature(value); }
        }

        public string Version
        {
            get { return GetVersion(); }
            set { SetVersion(value); }
        }

        public string CalcVersion
        {
            get { return GetCalcVersion(); }
            set { SetCalcVersion(value); }
        }

        public string CreateVersion
        {
            get { return GetCreateVersion(); }
            set { SetCreateVersion(value); }
        }

        public virtual int CompareVersion(string Value)
        {
            return CompareVersion(GetVersion(), Value);
        }

        public virtual int CompareVersion(string Value1, string Value2)
        {
            return (int)MELRILIXStrUtils.CompareVersion(Value1, Value2, true);
        }

        public virtual bool IsEqSignature(string Value)
        {
            return GetSignature().Equals(Value);
        }

        public virtual bool IsEqSignature(string Value1, string Value2)
        {
            // string.Equals is ordinal and case-sensitive; a null Value1 throws
            // NullReferenceException, a null Value2 gives false.
            return Value1.Equals(Value2);
        }

        public virtual bool IsEqLocalSignature(string Value)
        {
            return GetLocalSignature().Equals(Value);
        }

        public virtual bool IsEqLocalSignature(string Value1, string Value2)
        {
            return Value1.Equals(Value2);
        }

        public virtual TCCHSupportedAction ValidateCalcVersion(string Value)
        {
            return ValidateCalcVersion(GetCalcVersion(), Value);
        }

        public virtual TCCHSupportedAction ValidateCalcVersion(string Value1, string Value2)
        {
            TCCHSupportedAction HResult = TCCHSupportedAction.saNone;
            List<string> HVersion1 = Value1.Split('.').ToList();
            List<string> HVersion2 = Value2.Split('.').ToList();
            if (HVersion2.Count < HVersion1.Count)
                HVersion2.Add("0");

            if (HVersion1.Count == HVersion2.Count)
            {
                try
                {
                    // An empty or non-numeric major part makes Convert.ToInt32 throw
                    // FormatException, which ends in saNone below.
                    int HMajorDiff = Convert.ToInt32(HVersion2[0]) - Convert.ToInt32(HVersion1[0]);
                    if (HMajorDiff == 0)
                    {
                        HResult |= TCCHSupportedAction.saCanOpen;
                        HResult |= TCCHSupportedAction.saCanView;
                    }
                    if (HMajorDiff < 0)
                    {
                        HResult |= TCCHSupportedAction.saCanView;
                        HResult &= ~TCCHSupportedAction.saCanOpen;
                    }
                    if (HMajorDiff > 0)
                    {
                        HResult |= TCCHSupportedAction.saCanRollForward;
                        HResult &= ~TCCHSupportedAction.saCanOpen;
                        HResult &= ~TCCHSupportedAction.saCanView;
                    }
                }
                catch (FormatException e)
                {
                    HResult = TCCHSupportedAction.saNone;
                    // Debug.Assert only stops debug builds; release builds just return saNone.
                    System.Diagnostics.Debug.Assert(false, e.Message);
                }
            }

            return HResult;
        }

        public bool IsCalcVersionEqual(string ACalcVersion, int[] AParam)
        {
            List<string> HCurrent = GetCalcVersion().Split('.').ToList();
            List<string> HOther = ACalcVersion.Split('.').ToList();
            int HCount = Math.Min(HCurrent.Count, HOther.Count);
            bool HResult = false;
            for (int idx = 0; idx < AParam.Length; ++idx)
            {
                HResult = AParam[idx] < HCount
                    && string.Compare(HCurrent[AParam[idx]], HOther[AParam[idx]]) == 0;
                if (!HResult)
                    break;
            }
            return HResult;
        }

        public bool CanRollForward(List<string> SupportedCalcVersions)
        {
            bool HResult = false;
            // Stops at the first supported calc version whose first part equals this template's;
            // an empty list gives false.
            for (int idx = 0; idx < SupportedCalcVersions.Count && !HResult; ++idx)
            {
                HResult = IsCalcVersionEqual(SupportedCalcVersions[idx], new int[] { 0 });
            }
            return HResult;
        }

        public virtual bool IsASupportedversion(string Supportedversions)
        {
            return IsASupportedversion(GetVersion(), Supportedversions);
        }

        public virtual bool IsASupportedversion(string version, string Supportedversions)
        {
            return MELRILIXStrUtils.IsASupportedversion(version, Supportedversions);
        }
    }
}
