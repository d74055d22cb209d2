using System;
using ShineOn.Rtl;

namespace GalnoRix
{
    /// <summary>Read access to typed resources by path.</summary>
    public interface ICCHResMan
    {
        bool PathExists(string inPath);
        string GetString(string inPath);
        int GetInt(string inPath);
        double GetDec(string inPath);
        bool GetBool(string inPath);
        TCCHVIOs GetStream(string inPath);
        int GetLines(string inPath, TStrings aLines);
    }

    /// <summary>Where a resource manager reads from.</summary>
    public interface ICCHResManInfo
    {
        string GetFileName();
    }

    /// <summary>A request for a storage, by identifier.</summary>
    public interface ICCHStorageQuery
    {
        string Identifier { get; }
    }

    /// <summary>A storage supplied by a creator.</summary>
    public interface ICCHStorage
    {
    }

    /// <summary>Supplies the storage a query asks for.</summary>
    public interface ICCHStorageCreator
    {
        void GetStorage(ICCHStorageQuery aStorageQuery, out ICCHStorage aStorage);
    }

    /// <summary>A template's signature and its calculation version check.</summary>
    public interface ICCHTemplateSignature
    {
        TCCHSupportedAction ValidateCalcVersion(string Value);
        TCCHSupportedAction ValidateCalcVersion(string Value1, string Value2);
    }

    /// <summary>A template header kept in a compound file.</summary>
    public interface ICCHTemplateCompoundHeader
    {
        void LoadFromCompound(TCompound ACompound);
        void SaveToCompound(TCompound ACompound);
        bool IsVisibleWithCalcInTemplateManager(string ACalcVersion);
        bool CanOpenWithCalcInTemplateManager(string ACalcVersion);
    }

    /// <summary>What a calculation version may do with a template.</summary>
    [Flags]
    public enum TCCHSupportedAction
    {
        saNone = 0,
        saCanOpen = 1,
        saCanView = 2,
        saCanRollForward = 4
    }
}
