/*
 * Declares the contract for product activation and unlock keys. It covers activating with an
 * optional temporary key, producing demo and installation keys, and reading or writing a key held
 * outside the process. It also covers reading a key part by index and rebuilding a key with one
 * part changed. Values convert to and from hexadecimal or integer key form using a divider and a
 * range. Key checks report through TCCHValidateResult, and the activation dialog's outcome travels
 * as a TCCHActivationResult. Two delegate types carry section and key change notices with an
 * enumOperation.
 */
using System;
using System.Collections.Generic;
using ShineOn.Rtl;

namespace GalnoRix
{
    public delegate void OnChangeSectionDelegate(string aSectionName, enumOperation aOperation);
    public delegate void OnChangeKeyDelegate(string aSection, string aKey, enumOperation aOperation);

    public interface ICCHUnlockCodeBasic
    {
        bool ActivateProduct();
        bool ActivateProduct(bool aUseTempKey, string aTempKey);
        /// <summary>
        ///  Only for network installation basic environment
        /// </summary>
        bool SetConfigurationFromUser(TCCHActivationResult aUserActivation, bool ashowRestart, string aOldActivationKey);
        string getDemoKey(int aProductIndex);
        string getInstallationKey();
        bool WriteKeyExternally(string aKey);
        bool retrieveExternalKey(out string aNewKey);
        /// <summary>
        /// Takes an existing key, a category and a new value. The new key comes back through
        /// keyResult, and the bool reports whether it was produced.
        /// </summary>
        bool modifyKeyPart(string aExistingKey, int aCategory, int aNewValue, out string keyResult, bool aWriteExternal);
        bool Proceed();
        ICCHResMan getResMan();
        void ShowErrorMessage(TCCHValidateResult akeyResult);
        bool getKeyValueFromHexa(string aKey, UInt16 aDivider, UInt16 aNbItems, UInt16 aNbRange, ref int aValue);
        bool getKeyValueFromInteger(UInt16 aKey, UInt16 aDivider, UInt16 aNbRange, ref int aValue);
        string generateKeyAsHexa(UInt16 aDivider, UInt16 aNbRange, Int32 aValue);
        int generateKeyAsInteger(UInt16 aDivider, int aValue, UInt16 aNbRange);
        bool getKeysIDentification(eLanguage alanguage, out IList<int> aValues, out IList<string> aDescriptions, string aProvidedKey);
        bool getKeyPartValue(string aWholeKey, int index, out int value);
        TCCHValidateResult ValidateAllKeys(string aKey, bool aCheckWithOldKey);
        bool IsDemoVersion(string aKey);
        string generateAKey(int aCategory, int aValue);
        ICCHBasicSecurity getConfiguration();
        bool GetUnlockInfo(eLanguage alanguage, out TStringList akeys, out IList<int> aValues, out IList<string> aDescriptions, string aProvidedKey);
        void SetUseTempKey(bool Value);
        eLanguage getlanguage();
    }

    /// <summary>
    /// vrOk is 0, so a zero result means the key passed. Values 1 to 3 are the separate failure
    /// kinds.
    /// </summary>
    public enum TCCHValidateResult : int
    {
        vrOk = 0,
        vrInvalidKey = 1,
        vrInvalidTransfert = 2,
        vrInvalidCombinaison = 3
    }

    public enum TCCHActivationFrom : int
    {
        afStartUp = 0,
        afHelpAbout = 1
    }

    public struct TCCHActivationResult
    {
        public int Choice;
        public string Key;
        public bool Accept;
    }
}
