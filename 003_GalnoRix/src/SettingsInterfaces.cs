using System;
using ShineOn.Rtl;

namespace GalnoRix
{
    /// <summary>Marker of the objects kept in listener lists.</summary>
    public interface ICCHListener
    {
    }

    /// <summary>Told when a key of a section is added or changed, or deleted.</summary>
    public interface ICCHPropertiesListener
    {
        void ItemWasAdded(string aSection, string aKey);
        void ItemWasDeleted(string aSection, string aKey);
    }

    /// <summary>Told when a section is added or deleted.</summary>
    public interface ICCHPropertiesListListener
    {
        void SectionWasAdded(string aSectionName);
        void SectionWasDeleted(string aSectionName);
    }

    /// <summary>Told when a configuration key is modified.</summary>
    public interface ICCHConfigurationKeyModifiedListener : ICCHListener
    {
    }

    /// <summary>The sections of a settings file.</summary>
    public interface ICCHPropertiesList
    {
        TCCHNewProperties AddSection(string aSectionName);
        TCCHNewProperties GetSection(string aSectionName);
        bool SectionExist(string aSectionName);
        bool RemoveSection(string aSectionName);
        bool LoadFromIni(string aIniFileName);
        bool LoadFromIni(System.IO.Stream aStream);
        bool SaveToIni(string aIniFileName);
        bool SaveToIni(System.IO.Stream aStream);
        ICCHPropertiesList CloneEx();
        void Empty();
        void SetDirty();
        ICCHHashIterator<TCCHNewProperties> GetIterator();
    }

    /// <summary>A settings file read and written by section and key.</summary>
    public interface ICCHBasicSecurity
    {
        ICCHPropertiesList PropertyList { get; }
        OnChangeSectionDelegate OnChangeSection { get; set; }
        OnChangeKeyDelegate OnChangeKey { get; set; }
        string ObjectName { get; set; }
        void Initialize(string aFilePath);
        void Load();
        bool Save();
        ICCHBasicSecurity Clone();
        bool AddSection(string aSectionName);
        bool GetData(string aSectionName, string aKey, ref string aValue);
        bool SetData(string aSectionName, string aKey, string aValue);
        bool SimulateSetData(string aSectionName, string aKey, string aValue);
        bool KeyExists(string aSectionName, string aKey);
        bool RemoveKey(string aSectionName, string aKey);
        bool RemoveSection(string aSectionName);
    }

    /// <summary>A settings file whose keys can each be enabled or disabled.</summary>
    public interface ICCHOrganizedSecurity : ICCHBasicSecurity
    {
        bool KeyEnable(string aSection, string aKey);
        bool SetKeyEnable(string aSection, string aKey, bool aEnabled);
        string getPath();
    }

    /// <summary>A configuration read and written by section and key.</summary>
    public interface ICCHConfiguration
    {
        string AsString(string aSectionName, string aKey, string aDefaultValue);
        bool AsBoolean(string aSectionName, string aKey, bool aDefaultValue);
        int AsInteger(string aSectionName, string aKey, int aDefaultValue);
        string AsPath(string aSectionName, string aKey, string aDefaultValue);
        bool SetString(string aSectionName, string aKey, string aValue);
        bool SetBoolean(string aSectionName, string aKey, bool aValue);
        bool SetInteger(string aSectionName, string aKey, int aValue);
        bool SetDateTime(string aSectionName, string aKey, DateTime aValue);
        bool SetStrings(string aSectionName, string aKey, TStrings aValue);
        bool SetStrings(string aSectionName, string aKey, TStrings aValue, string aDelimitator);
        bool SetEncryptedString(string aSectionName, string aKey, string aValue);
        bool RemoveKey(string aSectionName, string aKey);
        bool SaveProperties();
    }

    /// <summary>The reading side of a configuration.</summary>
    public interface ICCHConfigurationReader
    {
        bool AsBoolean(string aSectionName, string aKey, bool aDefaultValue);
        int AsInteger(string aSectionName, string aKey, int aDefaultValue);
    }

    /// <summary>Marker of a configuration that can be modified.</summary>
    public interface ICCHConfigurationModifier
    {
    }

    /// <summary>A layered configuration.</summary>
    public interface ICCHSecurConfiguration : ICCHConfiguration
    {
        ICCHSecurConfiguration CloneEvents();
        void AddConfigurationSection(string aSectionName);
        enumLevelType GetLevelType();
        void SetLevelType(enumLevelType aLevelType);
        ICCHBasicSecurity GetSecurityLayerByName(string aLevelName);
        enumSecurityModeManager GetSecurityMode();
        bool KeyExists(string aSectionName, string aKey);
    }

    /// <summary>Carries the changes of a cloned configuration back.</summary>
    public interface ICCHSecurConfigurationHelper
    {
        Guid GetUID();
        bool ApplyChangeTo(ICCHSecurConfiguration aOwnerSecurityManager, bool aValidateGUID);
        bool ApplyChangeTo(ICCHOrganizedSecurity aBasicSecurity);
    }

    /// <summary>A configuration switched to the user level until the access is disposed.</summary>
    public interface ICCHConfigurationUserAccess : IDisposable
    {
        ICCHConfiguration Config { get; }
    }

    /// <summary>The interface language preference.</summary>
    public interface ICCHLanguageHelper
    {
        string GetMRULanguage(string aDefaultLanguage);
        void SetMRULanguage(string Language);
    }

    /// <summary>A key of a section.</summary>
    public interface ICCHKeyItem
    {
        string Key { get; }
    }

    /// <summary>Asks what to do about a missing configuration file; aBreak stops the load.</summary>
    public delegate void FileNotFoundDelegate(object aSender, enumFileType aFileType, ref string aFile, ref bool aBreak);
}
