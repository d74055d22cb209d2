/*
 * Encodes, decodes, validates and applies dash-separated unlock keys in which each four-hex-digit
 * part carries one category's value. Category parameters (divider, nbItems, nbRange, demo and
 * installation values) are read from a resource manager under an optional root key. A part decodes
 * by mapping g/h back to 0/1, parsing it as a 16-bit number, requiring it to be a multiple of the
 * divider, and taking the quotient modulo the range; encoding reverses this with a random
 * multiplier. Validation folds the decoded values into a bit mask, checks it against a blocked
 * list, and can check the transfer rules. Applied keys feed the security configuration and an
 * installer data file next to the application, and ActivateProduct ties these steps together at
 * startup through the optional accessor's dialogs.
 */
namespace GalnoRix {
using System;
using System.Collections.Generic;
using System.IO;
using ShineOn.Rtl;
    /// <summary>
    /// All state sits in the fields below and is shared by every method, including the temp-key
    /// flag, which changes what later calls write to disk.
    /// </summary>
    public class TCCHUnlockCodeBasic : ICCHUnlockCodeBasic {
        protected ICCHOrganizedSecurity Configuration { get { return FConfiguration; } }
        protected ICCHResMan ResMan { get { return FResMan; } }
        public ICCHUnlockCodeAccessor Accessor  { get { return FUnlockCodeAccessor; } set {FUnlockCodeAccessor=value;} }
        private ICCHResMan FResMan = null;
        /// <summary>
        /// May be null, for example in the temporary instance built by
        /// GetInfoForProductRegistration; SetConfiguration, SetConfigFromKey and ActivateProduct
        /// each test it before use.
        /// </summary>
        private ICCHOrganizedSecurity FConfiguration = null;
        /// <summary>
        /// Either empty or ending in a path delimiter, so concatenations such as FRootKey +
        /// "Unlock\\CategoryCount" always form a nested path.
        /// </summary>
        private String FRootKey = String.Empty;
        /// <summary>
        /// May be null; every dialog or message call in this class checks it first, so an instance
        /// without an accessor runs with no user interaction.
        /// </summary>
        protected ICCHUnlockCodeAccessor FUnlockCodeAccessor = null;
            /// <summary>
            /// Created on the first GetUnlockedData call and reused afterwards.
            /// </summary>
            private ICCHOrganizedSecurity FUnlockedData = null;
            /// <summary>
            /// When true, SetConfiguration does not save, retrieveExternalKey does not write its
            /// demo fallback, and SetConfigurationFromUser refuses to write the key externally.
            /// </summary>
            protected bool FUseTempKey = false;

        public TCCHUnlockCodeBasic(ICCHResMan aResMan, ICCHUnlockCodeAccessor aAccessor, ICCHOrganizedSecurity aConfig, String aRootKey){ Initialize(aResMan,aAccessor,aConfig,aRootKey); }

        protected void Initialize(ICCHResMan aResMan, ICCHUnlockCodeAccessor aAccessor, ICCHOrganizedSecurity aConfig, String aRootKey){
            // Lookups in this class go through this wrapper, which also receives the root key as
            // passed.
            FResMan = new TCCHResManWrapper(aResMan, aRootKey);
            FConfiguration = aConfig;
            Accessor = aAccessor;

            FRootKey = "";
            // An empty root key stays empty, so paths start directly at "Unlock\\"; any other
            // value gains a trailing delimiter.
            if (aRootKey != "") { FRootKey = FileUtils.IncludeTrailingPathDelimiter(aRootKey); }
        }

        public static TCCHUnlockCodeBasic CreateWithConfiguration(ICCHResMan aResMan, ICCHUnlockCodeAccessor  aAccessor, ICCHConfiguration aConfig, String aRootKey) {
            // Returns null unless aConfig also implements ICCHSecurConfiguration and has a layer
            // named "System.Software.dat" that is an ICCHOrganizedSecurity; an exception during
            // the lookup also leaves the result null.
            TCCHUnlockCodeBasic iResult = null;
             
            ICCHSecurConfiguration irSecurConfiguration = aConfig as ICCHSecurConfiguration;
            if ( (aConfig != null) && (irSecurConfiguration != null )) {
                try { 
                    ICCHBasicSecurity iSoftDat = irSecurConfiguration.GetSecurityLayerByName("System.Software.dat");
                    ICCHOrganizedSecurity SoftDat = iSoftDat as ICCHOrganizedSecurity;
                    if ((iSoftDat != null) && (SoftDat != null)) {
                        iResult = new TCCHUnlockCodeBasic( aResMan, aAccessor, SoftDat, aRootKey);
                    }
                } catch (Exception e) {
                    String aMsg = e.Message;
                }
            }
            return iResult;
        }

            #region hexToBin
        private int hexToBin(String text, out ushort buffer,int bufSize)
        {
            // The whole text is parsed as hex; text that is not hex or exceeds FFFF throws, and
            // the caller catches that. bufSize plays no part in the result.
            buffer = ushort.Parse(text, System.Globalization.NumberStyles.HexNumber);
            return -1; // Num Chars read : On this version, no error management : Does not set the correct lnth
        }
            #endregion


        // divider Receives the divider, nbItems the number of items in the unlocktable,
        // nbRange the range of random integers , value the unlockcode
        public bool getKeyValueFromHexa (String aKey, ushort aDivider, ushort aNbItems, ushort aNbRange, ref int aValue) {
          // Decodes one key part. Example: divider 3, range 10, part "GGHE" becomes "gghe", then
          // "001e" = 30; 30 % 3 = 0, 30 / 3 = 10, 10 % 10 = 0, so the value is 0, accepted when
          // nbItems is above 0.
          bool iResult = false;
          bool KeyOk = false;
          ushort iKey=0;

          // On a parse or divisibility failure aValue ends as -1. When the decoded value is too
          // large for aNbItems, it keeps that value while false is returned.
          aValue = -1;

          aKey = aKey.ToLower();

          // The encoder writes digits 0 and 1 as G and H. Lower-casing first lets these
          // replacements restore both cases.
          aKey = aKey.Replace('g','0');
          aKey = aKey.Replace('h','1');

          try {
            if(MELRILIXStrUtils.IsHexaString(aKey)) {
              // A part shorter than four characters is padded on the right, so "1e" is read as
              // 1E00, not 001E.
              String aTmpKey = aKey.PadRight(4, '0');
              // Convert the hexa received in binary
              hexToBin(aTmpKey,out iKey,2);
              KeyOk = true;
            }
          }    
          catch(Exception e) {
            // Parse errors, such as a part too long for 16 bits, leave KeyOk false and are
            // swallowed unless MELRILIXException.MELRILIXShouldReRaise asks for a rethrow.
            if(MELRILIXException.MELRILIXShouldReRaise(e)) { throw e; }
          }
          if(KeyOk) {
            if(getKeyValueFromInteger(iKey,aDivider,aNbRange,ref aValue)) {
              // The value must also index an existing item; with nbItems 5 and nbRange 10, decoded
              // values 5 to 9 are rejected.
              if(aValue<aNbItems) { iResult= true; }
            }
          }
            return iResult;
        }

        // divider Receives the divider, nbItems the number of items in the unlocktable,
        // nbRange the range of random integers , value the unlockcode
        public bool getKeyValueFromInteger (ushort aKey, ushort aDivider, ushort aNbRange, ref int aValue) {
            // aDivider must be nonzero, and aNbRange must be nonzero once the divisibility test
            // passes; otherwise integer division throws. Example: key 60, divider 3 gives 20, and
            // range 7 gives value 6.
            aValue = -1;
            // Test if divider a génré un overflow :
            bool iResult = (aKey % aDivider) == 0;

            if(iResult) {
              ushort iKey =  (ushort)(aKey / aDivider);
              aValue= (int)(iKey % aNbRange);
            }
            return iResult;
        }

        // My one does not test the string Length nor the return the number of chars written...
        private void BinToHex(ushort buffer, out String text, int bufSize) {
            // The format right-aligns the uppercase hex in four characters, and the padding spaces
            // become zeros, so 30 gives "001E".
            text = String.Format("{0,4:X}",buffer ).Replace(' ','0');
        }

        public String generateKeyAsHexa(ushort aDivider, ushort aNbRange, int aValue) {
            // This is returned unchanged, without the G/H mapping, when no key fits the
            // parameters.
            String aKeyStr = "FFFF";
            int aKey = generateKeyAsInteger(aDivider, aValue, aNbRange);
            if(aKey > -1) {
                // The formatted key comes from this second call, which draws its own random
                // multiplier. Both calls compute the same bound, so the check above still holds
                // for it.
                ushort iKey = (ushort)generateKeyAsInteger(aDivider, aValue, aNbRange);
                try {
                    BinToHex(iKey, out aKeyStr, 2);
                } catch (Exception e) {
                    if (MELRILIXException.MELRILIXShouldReRaise(e)) { throw e; }
                }
              // Example: 162 formats as "00A2" and is returned as "GGA2"; getKeyValueFromHexa
              // undoes this mapping.
              aKeyStr = aKeyStr.Replace('0', 'G');
              aKeyStr= aKeyStr.Replace('1', 'H');       
            }
            return aKeyStr;
        }

        // ex TDictionnary0666.generateValue
        public int generateKeyAsInteger( ushort aDivider, int aValue, ushort aNbRange) {
            // Builds key = (m * aNbRange + aValue) * aDivider with a random m, so dividing by
            // aDivider and taking the result modulo aNbRange returns aValue when aValue is below
            // aNbRange. Returns -1 when the bound below is under 1.
            int iResult = -1;
            // Set Upper limit
            int aTemp = (65535 / aDivider - aValue) / aNbRange;
            if (aTemp >= 1) {
                Random R = new Random();
                // Random.Next excludes its upper bound, so m runs from 1 to aTemp - 1, or is 1
                // when aTemp is 1. Example: m = 5 gives (5*10 + 4) * 3 = 162.
                iResult = R.Next(1, aTemp); //as LongWord
                iResult = (iResult * aNbRange + aValue) * aDivider; // as LongWord
            }
            return iResult;
        }


        public bool getKeysIDentification(eLanguage aLanguage,
            out IList<int> aValues,
            out IList<String> aDescriptions,
            String aProvidedKey) {
            bool iResult;
                // The key-name list filled by GetUnlockInfo replaces this one and is dropped; only
                // values and descriptions reach the caller.
                TStringList iKeys = new TStringList();
                try {
                iResult = GetUnlockInfo(aLanguage, out iKeys, out aValues,out aDescriptions, aProvidedKey);
                } finally { iKeys = null; }
                return iResult;
        }

        // ex getKeysIDentification
        public bool getKeysIDentification(eLanguage aLanguage, out IList<int> aValues, out IList<String> aDescriptions) {
            // An empty provided key makes GetUnlockInfo fall back to retrieveExternalKey.
            return getKeysIDentification( aLanguage, out aValues, out aDescriptions, "");
        }

        public bool getKeyPartValue(String aWholeKey, int index, out int value) {
            // Returns false with value 0 when index is outside the parts. Otherwise it returns the
            // decode result of the part at that position, using the category named under
            // Unlock\Categories\<index>.
            value = 0;
            bool iResult = false;
            ushort divider;
            int nbItems;
            ushort nbRange;
            String iEntry;

            TStringList iTestKey = new TStringList();
            iTestKey.Delimiter = '-';
            iTestKey.DelimitedText = aWholeKey;

            if((index < iTestKey.Count) && (index > -1)) {
                String iPartialKey = iTestKey.Strings[index];
                // The category name selects the parameter subtree, for example
                // Unlock\<name>\divider, read through the root-key prefix.
                iEntry =  FResMan.GetString(FRootKey + "Unlock\\Categories\\" + index.ToString());
                divider = (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\divider");
                nbItems = FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\nbItems");
                nbRange = (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\nbRange");
                iResult = getKeyValueFromHexa(iPartialKey, divider, (ushort)nbItems, nbRange, ref value);
            }
            iTestKey = null;
            return iResult;
        }

        // Ex function IsABlockedKey
        private bool ValidateAllKeys_IsABlockedKey(int aKey) {
            // The mask becomes a binary string without leading zeros; 0x204 gives "1000000100". A
            // blocked-list line matches only if it has the same form once its spaces and tabs are
            // removed.
            bool iResult = false;
            
            TStringList iBlackList;
            int iResultIndex = 0;

            String aStr = System.Convert.ToString(aKey, 2);
           

            iBlackList = new TStringList();
            try {
                FResMan.GetLines(FRootKey + "Unlock\\BlockedKeys", iBlackList);
                for (int IndexBlackList = 0; IndexBlackList < iBlackList.Count; IndexBlackList++) {
                    // Remove All Blanks
                    iBlackList.Strings[IndexBlackList] = iBlackList.Strings[IndexBlackList].Replace(" ", "");
                    // Remove Tab (non printable)
                    iBlackList.Strings[IndexBlackList] = iBlackList.Strings[IndexBlackList].Replace("\t", "");
                }

                if (iBlackList.Count > 0) {
                    iBlackList.Sort();
                    // Find runs only on the cleaned and sorted list; any match means the
                    // combination is blocked.
                    iResult = iBlackList.Find(aStr, ref iResultIndex);
                }
            }
            finally {
                iBlackList  = null;
            }
            return iResult;
        }

            public TCCHValidateResult ValidateAllKeys(String aKey, bool aCheckWithOldKey) {
                // Empty keys and keys whose part count differs from CategoryCount stay
                // vrInvalidKey without any part being decoded.
                TCCHValidateResult iResult = TCCHValidateResult.vrInvalidKey;
                int iValue=-1;
                if(aKey != "") {
                    int theKey = 0;
                    TStringList iAllKeys = new TStringList();
                    // Each part is split on '-'. Its position is its category index.
                    MELRILIXStrUtils.StringToStrings(aKey,ref iAllKeys, "-");
                    if(FResMan.GetInt(FRootKey + "Unlock\\CategoryCount") == iAllKeys.Count) {
                    for (int iCategoryIndex = 0; iCategoryIndex < iAllKeys.Count; iCategoryIndex++) {
                        String iStr = iAllKeys.Strings[iCategoryIndex];
                        // Every part must be exactly four characters, so the padding in
                        // getKeyValueFromHexa never applies here.
                        if(iStr.Length!=4) {
                          iResult=TCCHValidateResult.vrInvalidKey;
                          break; 
                        }
                        if(iCategoryIndex==0) {
                            // vrOk is set only at the first part. Later parts keep it unless a
                            // check fails, and the loop exits on the first failure.
                            iResult = TCCHValidateResult.vrOk;
                        }
                   
                        // A part whose category entry does not exist makes the whole key invalid.
                        if(!FResMan.PathExists(FRootKey + "Unlock\\Categories\\" + iCategoryIndex.ToString())) {
                            iResult=TCCHValidateResult.vrInvalidKey; 
                            break; 
                        }
                        String iEntry = FResMan.GetString(FRootKey + "Unlock\\Categories\\" + iCategoryIndex.ToString());
                        ushort divider = (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\divider");
                        ushort nbItems = (ushort) FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\nbItems");
                        ushort nbRange  = (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\nbRange");
                        if(!getKeyValueFromHexa(iStr, divider, (ushort)nbItems, nbRange, ref iValue)) {
                            iResult=TCCHValidateResult.vrInvalidKey; 
                        }
                        if(iResult!=TCCHValidateResult.vrOk) { break; }
                        // Each category owns 8 bit positions: values 2 at index 0 and 1 at index 1
                        // give 4 | 512 = 0x204. The positions stay distinct only for values 0 to 7
                        // and indices below 4, because C# masks int shift counts to five bits.
                        theKey= (1 << (iCategoryIndex*8 + iValue)) | theKey;
                    }
                    }
                    if(iResult==TCCHValidateResult.vrOk) { 
                        // The blocked-list check runs only after every part has decoded.
                        if(ValidateAllKeys_IsABlockedKey(theKey)) {
                            iResult= TCCHValidateResult.vrInvalidCombinaison;  
                        }
                    }
                    // The transfer check runs last and only on request, and only turns an
                    // otherwise valid key into vrInvalidTransfert.
                    if (iResult == TCCHValidateResult.vrOk & aCheckWithOldKey) {
                        if (!ValidateTransferKey(aKey)) {
                            iResult = TCCHValidateResult.vrInvalidTransfert;
                        }
                    }
                    iAllKeys = null;
                }
                return iResult;
            }

        // ex TDictionnary0666.isDemoVersion
        public bool IsDemoVersion(String aKey) {
            // Returns true when the demo category's part decodes to that category's DemoValue. It
            // also returns true when the key has too few parts or the part does not decode, so an
            // empty key counts as a demo key.
            bool iResult;
            int Index;
            int around;
            ushort divider;
            int nbItems;
            ushort nbRange;
            int keypart = 0;
            String aEntry;
        
            TStringList aKeys = new TStringList();
            aKeys.Delimiter = '-';
            aKeys.DelimitedText = aKey;

            Index= FResMan.GetInt(FRootKey + "Unlock\\Demo\\DemoCategoryIndex"); 
            aEntry= FResMan.GetString(FRootKey + "Unlock\\Categories\\" + Index.ToString());
            around  = FResMan.GetInt(FRootKey + "Unlock\\" + aEntry + "\\DemoValue");
            divider= (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + aEntry + "\\divider");
            nbItems= FResMan.GetInt(FRootKey + "Unlock\\" + aEntry + "\\nbItems");
            nbRange= (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + aEntry + "\\nbRange");
            iResult= true;
            if(aKeys.Count > Index) {
                if(getKeyValueFromHexa(aKeys.Strings[Index], divider, (ushort)nbItems, nbRange, ref keypart)) {
                    iResult= (keypart == around);
                }
            }
            aKeys=null;
            return iResult;
        }

        // ex TDictionnary0666.retrieveDemoKeys
        public String getDemoKey(int aProductIndex) {
            // Each category's part is generated from its DemoValue. At the ProductCategory
            // position a non-negative aProductIndex is used instead. Parts are random, so repeated
            // calls return different strings that decode to the same values.
            String iResult = "";
            // retreive Index of demo product
            int aDemoProduct;  
            int aDemoProductCategory = FResMan.GetInt(FRootKey + "Unlock\\Demo\\ProductCategory");

            String iEntry;
            int aCategoryCount = FResMan.GetInt(FRootKey + "Unlock\\CategoryCount");

            for (int k = 0; k < aCategoryCount ; k++) {
                iEntry = FResMan.GetString(FRootKey + "Unlock\\Categories\\" + k.ToString());  
                ushort divider= (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\divider");
                ushort nbRange= (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\nbRange");
                aDemoProduct= FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\DemoValue");
              
                if((k == aDemoProductCategory) && (aProductIndex > -1)) {
                    aDemoProduct = aProductIndex; 
                }
                iResult = iResult + generateKeyAsHexa(divider, nbRange, aDemoProduct) + "-";
            }
            // Drops the trailing '-'. CategoryCount must be at least 1, since Substring(0, -1) on
            // an empty string throws.
            iResult = iResult.Substring(0, iResult.Length - 1);
            return iResult;
        }

        // ex TDictionnary0666.generateAKey
        public String generateAKey(int aCategory, int aValue) {
            // Returns an empty string when aValue is not below the category's nbRange;
            // generateKeyAsHexa may still return "FFFF" when no multiplier fits.
            String iResult = "";
            String iEntry = FResMan.GetString(FRootKey + "Unlock\\Categories\\" + aCategory.ToString());
            ushort divider= (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\divider"); 
            ushort nbRange= (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\nbRange");
            if(aValue < nbRange) {
                iResult = generateKeyAsHexa(divider, nbRange, aValue);
            }
            return iResult;
        }

        // Does not change #aExistKey
        protected void SetConfigFromKey(int aIndex, String aKey, int aValue) {
            // With aValue -1 the value is decoded from aKey, and a part that fails to decode
            // leaves the configuration untouched. Any other aValue is used directly and aKey is
            // ignored.
            ushort divider;
            int value = 0;
            ushort nbItems;
            ushort nbRange;        
     
            String aEntry = FResMan.GetString(FRootKey + "Unlock\\Categories\\" + aIndex.ToString());
            divider = (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + aEntry + "\\divider");
            nbItems = (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + aEntry + "\\nbItems");
            nbRange = (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + aEntry + "\\nbRange");

            if(aValue == -1) {
                if(!getKeyValueFromHexa(aKey, divider,(ushort) nbItems, nbRange, ref value)) {
                    return;
                }
            }
            else { value = aValue; }

            String aKeyToTest;
            TStringList iEntries;
            int i;
            String iSection;
            String iPath;
            String option;
            String option1;

     
            TStringList keys = new TStringList(); // The Result keys to write
            // The lines under Unlock\Values\<category>\<value> are name=value pairs describing
            // what that value unlocks.
            FResMan.GetLines(FRootKey + "Unlock\\Values\\" + aEntry + "\\" + value.ToString(), keys);
            iEntries = new TStringList();
            iEntries.Delimiter = '.';
            for (i = 0; i < keys.Count; i++) {
                // Loading each entry to write in the configuration
                aKeyToTest = keys.Names[i]; //Name
                iSection = keys.Values[aKeyToTest]; //value   
                iEntries.DelimitedText = aKeyToTest;
                // Only names with exactly one '.' apply. "Section.Option=Data" writes Data to that
                // section and option, then calls SetKeyEnable with false; other lines are skipped.
                if (iEntries.Count == 2) {
                    iPath = FRootKey + "Unlock\\Values\\" + aEntry + "\\" + value.ToString();
                    option = iEntries.Strings[0]; //action value
                    option1 = iEntries.Strings[1]; //option
                    if(FConfiguration != null) {
                        FConfiguration.SetData(option, option1, iSection);
                        FConfiguration.SetKeyEnable(option, option1, false);
                    }
                }
            }
            iEntries = null;
            keys = null;
        }

        protected void SetConfigFromKey(int aIndex, String aKey) {
            SetConfigFromKey(aIndex, aKey, -1);
        }

        public void SetConfiguration(String aKey) {
          // Does nothing without a configuration. Each part is applied to the category at its
          // position; the whole key is then stored as Application/UnlockKey and saved unless the
          // temp-key flag is set.
          if(FConfiguration == null) { return; }
        
          TStringList iEntries = new TStringList();
          iEntries.Delimiter = '-';
          iEntries.DelimitedText=aKey; 
          for (int index = 0; index < iEntries.Count; index++) {
              SetConfigFromKey(index, iEntries.Strings[index]);
          }
          iEntries = null;

          if(FConfiguration!=null) {
            FConfiguration.SetData("Application", "UnlockKey", aKey );
            if (!FUseTempKey) { FConfiguration.Save(); }
          }
        }

        // ex TCCHActivationDialog.modifyKeyPart.DivString
        // This function modifies a key, for a given index, after having computed the new value
        // (used in the branding editor, through the TDictionnary class) : The return Key does not change
        public virtual bool modifyKeyPart(String aExistingKey, int aCategory, int aNewValue, out String keyResult, bool aWriteExternal) {
            // Replaces the part at aCategory with a freshly generated part for aNewValue. If the
            // key has too few parts, keyResult equals aExistingKey. Returns true unless
            // aWriteExternal is set, in which case the result of SetConfigurationFromUser, without
            // restart prompt, is returned.
            bool iResult = true;
            String aKey = generateAKey(aCategory, aNewValue);
            keyResult = aExistingKey;

            TStringList iKeys = new TStringList();
            iKeys.Delimiter = '-';
            iKeys.DelimitedText=aExistingKey;
            if (iKeys.Count>aCategory) {
                iKeys.Strings[aCategory] = aKey;                      // Set Value
                keyResult = iKeys.DelimitedText;
            }
            iKeys = null;
            
            // Update application configuration
            //  that's the main reason for this function here, in TCCHUnlockCodeMgr.
            if (aWriteExternal) {
                TCCHActivationResult iUserActivation;
                iUserActivation.Choice = -1; // useless
                iUserActivation.Key = keyResult;
                iUserActivation.Accept = true;
              iResult = SetConfigurationFromUser(iUserActivation,false); // no prompt
            }
            return iResult;
        }

        public virtual bool modifyKeyPart(String aExistingKey, int aCategory, int aNewValue, out String keyResult) {
            return modifyKeyPart(aExistingKey, aCategory, aNewValue, out keyResult, false);
        }
     
        //  replaces SetConfiguration in MELRILIXProductListDialog
        public void SetConfig(ICCHOrganizedSecurity aConfig) { FConfiguration = aConfig; }

        // ex TCCHUnlockCodeMgr.getFullResManName
        public ICCHResMan getResMan() {
            // Returns the TCCHResManWrapper built in Initialize, not the manager passed to the
            // constructor.
            ICCHResMan iResult = ResMan;
            return iResult;       
        }

         //Windows only - see galnorix.cpp for multi platform implementation 
        public static String GetApplicationPath(ICCHResMan ResMan) {

            // When the running program's file name matches PRODUCT_EXE_NAME, ignoring case,
            // returns its directory. Otherwise it uses the directory of the resource manager's
            // file when that manager exposes ICCHResManInfo, and returns an empty string if
            // neither applies.
            String iResult = "";

            // Received A resnames
            string aExeFullPathName = Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
            aExeFullPathName = Path.GetFileName(aExeFullPathName);

            // for the standard executables (for each OS)
            if (aExeFullPathName.ToLower().CompareTo(ResMan.GetString("VersionConstant\\PRODUCT_EXE_NAME").ToLower()) == 0) {
                // Receive hte full path of executable
                string aExeFullPath =  Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
                iResult = Path.GetDirectoryName(aExeFullPath);
            }
            else {
                // case of DLL
                ICCHResManInfo ri = ResMan as ICCHResManInfo;
                if (ri != null) {
                    string iPathResourceExe = ri.GetFileName();
                    // Path.GetDirectoryName of a bare file name is empty, and GetFullPath rejects
                    // an empty string; the ".\\" prefix makes the directory "." so it resolves
                    // against the current directory.
                    if (iPathResourceExe.IndexOf('\\') == -1) { 
                        iPathResourceExe = ".\\" + iPathResourceExe; 
                    }
                    string aResDir = Path.GetDirectoryName(iPathResourceExe);
                    iResult = Path.GetFullPath(aResDir);
                }
            }
            TraceLog.Trace("TCCHUnlockCodeMgr.GetApplicationPath", " Path: " + iResult);
            return iResult;
        }

        // Check if user is in the right product family when transfering key
        // ex TCCHActivationDialog.ValidateKey
        protected bool ValidateTransferKey(String aNewKey) {
            // Returns true unless both the old and new keys decode at the NetworkCategory position
            // and their pair is missing from NetworkTransfertAcceptance. The resource paths here
            // carry no FRootKey prefix.
            bool iResult = true;

            int anIndex = ResMan.GetInt("Unlock\\Product\\NetworkCategory");
              String iOldKey;
            int NewKeyPart, OldKeyPart;
             
            TStringList iEntries = new TStringList();
            // The old key is the validated external key, or else a demo key. retrieveExternalKey
            // may itself write a demo key externally along the way.
            if (!retrieveExternalKey(out iOldKey)) { iOldKey = getDemoKey(ResMan.GetInt("Unlock\\ProductType\\DemoValue")); }

            if (iOldKey != "") {
                if(getKeyPartValue(iOldKey, anIndex, out OldKeyPart)) {
                    if(getKeyPartValue(aNewKey, anIndex, out NewKeyPart)) {
                        TCCHVIOs iStream = ResMan.GetStream("Unlock\\NetworkTransfertAcceptance");
                        if (iStream != null) {
                            iEntries.LoadFromStream((ShineOn.Rtl.TStream)iStream);
                            // Example: old value 0 and new value 2 require a line "0;2" in the
                            // acceptance stream.
                            String StrKey = OldKeyPart.ToString() + ";" + NewKeyPart.ToString();
                            if (iEntries.IndexOf(StrKey) > -1){ // i.e. the key is present
                                iResult = true;
                            }
                            else {
                                iResult = false;
                            }
                        }
                        iStream =  null;
                    }
                }
            }
            iEntries = null;
            return iResult;
        }

        /// <summary>
        /// On an OS with UAC, returns false unless SDKUtils reports full admin rights. Otherwise it
        /// stores the key as Application/UnlockKey in the installer data and returns the Save
        /// result.
        /// </summary>
        public virtual bool WriteKeyExternally(string aKey) {
            bool iResult;
            if (SDKUtils.IsOsWithUAC()) {
                if (!SDKUtils.CheckIfFullAdmin()) { return false; }
            }

            // Yes - Installer dat Must Be updated
            GetUnlockedData().SetData("Application", "UnlockKey", aKey);
            iResult = GetUnlockedData().Save();
            
            return iResult;
        }

        // Read Back the Key Built by the Installer 
        // Warning : Will Reread the Disk
        // Does Not Change the Current Used Configuration

        public bool retrieveExternalKey(out String aNewKey) {
            // Returns true only when the installer data holds a non-empty key that validates.
            // Otherwise aNewKey becomes a fresh demo key, written back unless the temp-key flag is
            // set, while the result stays false so callers can tell the key is a fallback.
            aNewKey = "";
            bool iResult;

            bool aReadFromExternalFile = (GetUnlockedData().GetData("Application", "UnlockKey", ref aNewKey))
                && (aNewKey != ""); //OK
            // The transfer check is off here because ValidateTransferKey calls this method;
            // passing true would lead back into ValidateTransferKey from within itself.
            iResult = (ValidateAllKeys(aNewKey,false)==TCCHValidateResult.vrOk); //OK  validate both installer and conf keys                     //!! Note external key takes priority nevertheless
            aReadFromExternalFile &= iResult;
                
            if(!aReadFromExternalFile) { // setup demo key if it couldn't have been read properly
                aNewKey = getDemoKey(ResMan.GetInt("Unlock\\ProductType\\DemoValue"));
                if (!FUseTempKey) { // Don't Change external Key when user test Product  // Do it ONLY IF MODE != UTIL
                    WriteKeyExternally(aNewKey); // Will Write the Key info in System.Installer.dat
                }
            }

            return iResult;
        }

        // ex activateProduct
        public virtual bool ActivateProduct() {
            return ActivateProduct(false, ""); //ok	    
        }

        /// <summary>
        /// Returns true on every path; its effects are side effects on the configuration, the
        /// installer data and the dialogs. It must be called with a configuration and returns at
        /// once if the accessor reports unlock as unavailable.
        /// </summary>
        public virtual bool ActivateProduct(bool aUseTempKey, String aTempKey) {
            bool iResult = true;
            String iKey;

            System.Diagnostics.Debug.Assert(Configuration != null, "configuration is nil");
            if(Configuration == null) { return iResult; }

             //| Checking if the access to unlock dialog is allowed
            if((Accessor != null) && (!Accessor.UnlockAvailable())) { return iResult; }

            FUseTempKey = aUseTempKey;

            // get key at startup time  // Result Is Treated after   
            TCCHActivationResult RetourBoiteDialogue;
            bool ReadFromExternalFile;
            if (FUseTempKey) {
                // A temp key is treated as if it had been read from the external file, so no
                // invalid-key dialog follows.
                ReadFromExternalFile = true;
                iKey = aTempKey;
            }
            else {
                ReadFromExternalFile = retrieveExternalKey(out iKey);
            }

            String aOldActivationKey = "";
            Configuration.GetData("Application", "UnlockKey", ref aOldActivationKey); //ok
// Save the old Activation Key to detect the need to restart the product after the user restart the app
            String iOldActivationKey = "";
            Configuration.GetData("Application", "UnlockKeyOld", ref iOldActivationKey); // 0K
            // UnlockKeyOld now records the key that was active before this start; SetConfiguration
            // below saves it together with the new key unless the temp-key flag is set.
            Configuration.SetData("Application", "UnlockKeyOld", aOldActivationKey);

            // A differing key is applied. When it came from the demo fallback and an accessor
            // exists, the user is told and asked for a key, and the method returns before the
            // first-registration prompt.
            if (iKey!= aOldActivationKey) {
                SetConfiguration(iKey);   // ok
                aOldActivationKey = iKey;

                // if key was invalid and it wasn't at setup time
                if( (!ReadFromExternalFile) && (Accessor != null)) {
                    // Then ask for a new one
                    Accessor.showInvalidKeyMessage(this);
                    RetourBoiteDialogue = Accessor.ShowActivationDialog(this, TCCHActivationFrom.afStartUp);
                    if(RetourBoiteDialogue.Accept) {
                        SetConfigurationFromUser(RetourBoiteDialogue,true,iKey); //ok
                    }
                    return iResult;
                }
            } else {
                // When the key is unchanged, the configuration is saved only if UnlockKeyOld
                // changed, which persists the value set above.
                if(iOldActivationKey != aOldActivationKey) { Configuration.Save(); }
            }

            // yes we are registering for the 1st time
            if((aOldActivationKey == "") || IsDemoVersion(aOldActivationKey)) { //ok
                if (Accessor != null) {
                    if (Accessor.showActivationMessage(this)) { //showRegistrationMessageOnce
                        RetourBoiteDialogue = Accessor.ShowActivationDialog(this, TCCHActivationFrom.afStartUp);
                        if (RetourBoiteDialogue.Accept) {
                            SetConfigurationFromUser(RetourBoiteDialogue,true,iKey); //ok
                        }
                    }
                }
            }
            return iResult;
        }

        // Call from TCCHProductInstaller.showActivationDialog
        public bool Proceed() {
            // Returns true whenever the user accepted the dialog, whatever
            // SetConfigurationFromUser then reports. The external key is re-read first to serve as
            // the old key for the restart comparison.
            bool iResult = false;
            if (Accessor != null) {
                TCCHActivationResult RetourBoiteDialogue = Accessor.ShowActivationDialog(this, TCCHActivationFrom.afHelpAbout);
                if(RetourBoiteDialogue.Accept) {
                    iResult=true;
                    String iActKey;
                    retrieveExternalKey(out iActKey); // Ignore Result
                    SetConfigurationFromUser(RetourBoiteDialogue, true, iActKey); //ok
                }
            }
            return iResult;
        }

        public void ShowErrorMessage(TCCHValidateResult akeyResult) { //TCCHValidateResult
            // Values not listed, like vrOk, show nothing; an invalid key and an invalid
            // combination share one message, and nothing is shown without an accessor.
            switch(akeyResult) {
                case TCCHValidateResult.vrOk: break;

                case TCCHValidateResult.vrInvalidKey:
                case TCCHValidateResult.vrInvalidCombinaison:
                    if (Accessor != null) {
                        Accessor.ShowInvalidKey(this);
                    }
                    break;
                case TCCHValidateResult.vrInvalidTransfert:
                    if(Accessor != null) {
                        Accessor.ShowInvalidTransfert(this);
                    }
                    break;
            }    
        }

        // Returns what is necessary to display this window: keys entries (EXTERN, OUTDOOR), values (0, 11, ...),
        public bool GetUnlockInfo(eLanguage alanguage,out TStringList akeys, out IList<int> aValues, out IList<string> aDescriptions,String aProvidedKey) {
            // The three outputs are always new lists, even on the early return. An empty key gives
            // true with empty lists; the first part that fails to decode stops the loop with
            // false, leaving entries for the earlier parts.
            akeys = new TStringList();
            aValues = new List<int>();
            aDescriptions = new List<string>();

            bool iResult = true;

            String iKey; 
            if (aProvidedKey != "") {
                iKey = aProvidedKey;
            }
            else {
                retrieveExternalKey(out iKey);
            }

            if(iKey=="") { return iResult; }
        
            TStringList iKeys = new TStringList();
            try {
                iKeys.Delimiter = '-';
                iKeys.DelimitedText = iKey; //IMPORTANT Note Le délimiter n'est pas interprété correctement par l'affectation DelimitedText

                String iStr;
                int iResInt;
                for(int iItem=0; iItem<iKeys.Count; iItem++) {
                    // getKeyPartValue re-splits the whole key on '-', so its positions match
                    // iItem.
                    if(getKeyPartValue(iKey, iItem, out iResInt)) {
                        aValues.Insert(iItem, iResInt);
                        iStr = FResMan.GetString("Unlock\\KeyPath\\" + iItem.ToString());
                        // The KeyPath string must start with "Unlock\\"; "Unlock\\Network" gives
                        // "Network". A shorter string makes Substring throw. The KeyPath lookup
                        // carries no FRootKey prefix.
                        akeys.Add(iStr.Substring("Unlock\\".Length, iStr.Length - "Unlock\\".Length));
                        // Descriptions are found under the language's resource name, then the
                        // KeyPath, then the decoded value.
                        aDescriptions.Insert(iItem, FResMan.GetString(MELRILIXTypes.LangResName[(int)alanguage] + "\\" + iStr + "\\" + iResInt.ToString())); //ok
                    } else {
                        iResult =false; break;
                    }
                }
            }
            finally {
                 iKeys = null;
            }     
            return iResult;
        }

        public bool GetUnlockInfo(eLanguage alanguage, out TStringList akeys, out IList<int> aValues, out IList<String> aDescriptions) {
            return GetUnlockInfo(alanguage, out akeys, out aValues, out aDescriptions, "");
        }

        public ICCHBasicSecurity getConfiguration() {
            ICCHBasicSecurity iResult = null;
            if (Configuration!=null)   { iResult = Configuration; }
            return iResult;
        }

        // Note the keys values has type int : Registrations uses (MANAGE, GENERIC, ...)

        // ex TUpgradeHlpFncts.getInfoForProductRegistration
        public static bool GetInfoForProductRegistration(ICCHResMan AResMan, TStringList AKeys, TStringList AValues, TStringList ADescriptions, String aRootKey = "") {
            // The temporary instance has no accessor and no configuration. Its reads can still
            // write a demo key into the installer data when the stored key is invalid. Values are
            // copied as decimal strings.
            bool iResult;
            ICCHUnlockCodeBasic iUnlockCode;
            IList<int> iValues = new List<int>();
            IList<String> iDescriptions = new List<String>();

            iResult = false;
            // A null list in any of the three arguments returns false before anything is cleared.
            if (!((AKeys != null) && (AValues != null)) || (ADescriptions == null)) { return iResult; }
            
            AKeys.Clear();
            AValues.Clear();
            ADescriptions.Clear();
            iUnlockCode = new TCCHUnlockCodeBasic( AResMan, null, null, aRootKey);
            iResult = iUnlockCode.GetUnlockInfo(eLanguage.lEnglish, out TStringList iKeys, out iValues, out iDescriptions, ""); //iResult remains ok
            for (int i = 0; i < iKeys.Count; i++) { AKeys.Add(iKeys[i]); }
            {
              int k = 0;
              while (k < AKeys.Count) {
                AValues.Add(iValues[k].ToString());
                // An empty description at positions 0 to 3 gets a fixed placeholder. Beyond
                // position 3 nothing is added, so ADescriptions can end shorter than AKeys.
                if(iDescriptions[k]=="") {
                  if (k==0) { ADescriptions.Add("No Product"); }
                  else {
                    if (k==1) { ADescriptions.Add("No Product Type"); }
                    else {
                      if (k==2) { ADescriptions.Add("No Network"); }
                      else{
                        if (k==3) { ADescriptions.Add("No EFile"); }
                      }
                    }
                  }
                }
                else { ADescriptions.Add(iDescriptions[k]); }
                k++;
              }
            }
            iValues.Clear();
            iDescriptions.Clear();
            return iResult;   
        }
            //This function must be called to get the object unlocked data, especially the unlockcode located into System.Installer.dat.
       
            //That is why it has been put into a separate function: last time it was directly put in SetConfiguration resulting in the upgrade process
            //Not to work

        protected ICCHOrganizedSecurity GetUnlockedData() {
                // The installer data file lies in the GetApplicationPath directory. It is loaded
                // only if the file exists, and later calls reuse this object without reloading it.
                if( FUnlockedData == null) {
                    FUnlockedData = new TCCHSystemSecurity();
                    FUnlockedData.ObjectName = "System.Installer.dat";
                            FUnlockedData.Initialize(FileUtils.IncludeTrailingPathDelimiter(GetApplicationPath(ResMan)) + "System.Installer.dat"); //ok
                            if(File.Exists(FileUtils.IncludeTrailingPathDelimiter(GetApplicationPath(ResMan)) + "System.Installer.dat")) { //ok
                                FUnlockedData.Load(); //ok
                            }
                }

                ICCHOrganizedSecurity iResult = FUnlockedData;
                return iResult;
        }

        private bool SetConfigurationFromUser_compareKeyValue(IList<int> aValuesOld, IList<int> aValuesNew) {
            // True only for lists of equal, non-zero length whose elements all match: [1,2] and
            // [1,2] give true, while two empty lists give false.
            bool iResult = false;
            if (aValuesOld.Count == aValuesNew.Count) {
                for (int i = 0; i < aValuesOld.Count; i++) {
                    if (aValuesOld[i] != aValuesNew[i]) {
                        iResult = false;
                        break;
                    } else {
                        iResult = true;
                    }
                }
            }
            return iResult;
        }

        // ex TCCHActivationDialog.restartProduct
        // see similar function setUnlockCodeFromCollection in cchunlockcodemgr in cchutilities
        // This function writes the new unlockcode in the corresponding file
        // The function acts on the unlockCode property
        // If this new key differs from the one already set (i.e was not set at application startup) then
        // the function prompts the user to restart the application
        public bool SetConfigurationFromUser(TCCHActivationResult aUserActivation, bool aShowRestart, String aOldActivationKey) {
            // A non-empty key that validates, or fails only the transfer check, is written to the
            // installer data; the configuration itself is not changed here. An empty or otherwise
            // invalid key returns true without any change, while a refused write or the temp-key
            // flag returns false.
            bool iResult=true;
            int iIndex;
            IList<int> aOldValues = new List<int>();
            IList<int> aNewValues = new List<int>();
            IList<String> aOldCategoryNames = new List<string>();
            IList<String> aNewCategoryNames = new List<string>();

            if(ResMan.PathExists(FRootKey + "Unlock\\ActivationDialog\\DialogItem" + aUserActivation.Choice.ToString())) {
                //if demo is not available from price table then set to lowest level
                iIndex= ResMan.GetInt(FRootKey + "Unlock\\ActivationDialog\\DialogItem" + aUserActivation.Choice.ToString());
                // A dialog item for the chosen entry replaces the user's key with a demo key built
                // for the product index stored there.
                aUserActivation.Key=getDemoKey(iIndex);
              }

            //check if KeyCombination is valid
            if (aUserActivation.Key != "") {
                if ((ValidateAllKeys(aUserActivation.Key, true) == TCCHValidateResult.vrOk)
                    || (ValidateAllKeys(aUserActivation.Key, true) == TCCHValidateResult.vrInvalidTransfert)) {
                    if (aShowRestart && (aOldActivationKey == "")) {
                        // The previous external key is read before WriteKeyExternally overwrites
                        // the same entry, so it serves as the comparison base.
                        retrieveExternalKey(out aOldActivationKey); // Ignore Result
                    }

                  // ok had some problems with writing to the file because writing it all the time is too much job
                  if (!FUseTempKey && WriteKeyExternally(aUserActivation.Key)) {
                        bool iOldActivationKeyIsValid = false;
                        bool iNewActivationKeyIsValid = false;
                        if (ValidateAllKeys(aOldActivationKey,true) == TCCHValidateResult.vrOk) {
                            if (getKeysIDentification(eLanguage.lEnglish, out aOldValues, out aOldCategoryNames, aOldActivationKey)) {
                                iOldActivationKeyIsValid = true;
                            }
                        }
                        if(getKeysIDentification(eLanguage.lEnglish, out aNewValues, out aNewCategoryNames, aUserActivation.Key)) {
                            iNewActivationKeyIsValid = true;
                        }

                        bool iNewAndOldkeysMatch = false;
                        if ((iOldActivationKeyIsValid) && (iNewActivationKeyIsValid)) {
                            iNewAndOldkeysMatch = SetConfigurationFromUser_compareKeyValue(aOldValues, aNewValues);
                        }

                       // The restart message appears when requested unless both keys decode to the
                       // same values; an invalid old key always counts as a change.
                       if(Accessor!=null & aShowRestart && (!iNewAndOldkeysMatch)) {
                            Accessor.ShowRestartMessage(this);
                      }
                    }
                    else {
                        iResult = false;
                        if(Accessor!=null) {
                            Accessor.ShowCannotWriteTheKey(this);
                        }
                }
            }
            }
            return iResult;
        }
     
        public bool SetConfigurationFromUser(TCCHActivationResult aUserActivation) {
            return SetConfigurationFromUser(aUserActivation, true);
        }

        public bool SetConfigurationFromUser(TCCHActivationResult aUserActivation, bool aShowRestart) {
	        return SetConfigurationFromUser(aUserActivation, aShowRestart, "");
        }

        //Looks redundant, but it is not: TCCHProductHandler.getlanguage uses this one because it is not inheritance from the unlockcodeMgr.
        public eLanguage getlanguage() {
            // Defaults to English. A stored DefaultLanguage is converted to an integer and cast
            // without a range check. A non-numeric value keeps the default unless
            // MELRILIXException.MELRILIXShouldReRaise asks for a rethrow.
            eLanguage iResult;
             // Checking the default language // ok

            string aDefaultLanguage = string.Empty;
            iResult = eLanguage.lEnglish;
            if(Configuration!=null) {
                if (Configuration.GetData("General", "DefaultLanguage", ref aDefaultLanguage)) {
                    try {
                        iResult = (eLanguage)Convert.ToInt32(aDefaultLanguage);
                    }
                    catch(Exception e) {
                        if(MELRILIXException.MELRILIXShouldReRaise(e)) { throw e; }
                    }
                }
            }
            return iResult;
        }

        // used
        public void SetUseTempKey(bool Value) { FUseTempKey = Value; }


        public String getInstallationKey() {
            // Builds a key like getDemoKey but from each category's Installation value with no
            // override. CategoryCount must be at least 1 for the final Substring.
            String iResult = "";
            String iEntry;
            int aCategoryCount = FResMan.GetInt(FRootKey + "Unlock\\CategoryCount");
            for (int k = 0; k < aCategoryCount; k++) {
                iEntry = FResMan.GetString(FRootKey + "Unlock\\Categories\\" + k.ToString());
                ushort divider= (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\divider");
                ushort nbRange= (ushort)FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\nbRange");
                int aInstallationValue = FResMan.GetInt(FRootKey + "Unlock\\" + iEntry + "\\Installation");
                iResult = iResult + generateKeyAsHexa(divider, nbRange, aInstallationValue) + "-";
            }
            iResult = iResult.Substring(0, iResult.Length - 1);
            return iResult;
        }

    }
}
