/*
 * Reads and stores the most recently used language code, which GetMRULanguage always returns as
 * "0" or "1". The lookup first tries a per-user registry value under a namespace read from the
 * resource manager. It then falls back to General/DefaultLanguage in System.Installer.dat in the
 * application folder, and finally to "0". As a properties listener, the helper copies
 * General/DefaultLanguage from the configuration into that registry value whenever the key is
 * added, so later reads find it there.
 */
using System.Text;
using Microsoft.Win32;
using System.IO;

namespace GalnoRix
{
    public class TCCHLanguageHelper : ICCHLanguageHelper, ICCHPropertiesListener
    {
        ICCHResMan FResMan = null;
        TCCHSecurConfiguration FConf;
        public TCCHLanguageHelper(TCCHSecurConfiguration aconf, ICCHResMan aResMan)
        {
            FResMan = aResMan;
            FConf = aconf;
        }
        ~TCCHLanguageHelper()
        {
            FResMan = null;
        }

        public string GetMRULanguage(string aDefaultLanguage)
        {
            string result;
            string lRegistryKey;
            string lLanguage;
            string lLanguageString = string.Empty;

            //read the General configurations

            //Look at the registry entry for the above
            lRegistryKey = FResMan.GetString("VersionConstant\\REGISTRY_NAME_SPACE");

            // Registry.GetValue returns null when the key or value is missing, which leaves
            // lLanguageString empty.
            string lRegistryValue = (string)Registry.GetValue("HKEY_CURRENT_USER\\" + lRegistryKey + "\\AllUserConfiguration", "Language", null);
            if (lRegistryValue != null)
            {
                lLanguageString = lRegistryValue;
            }

            // no register has a valid value yet so look at the
            // configuration stored on disk
            if (lLanguageString != "1" && lLanguageString != "0")
            {

                string path = Path.Combine(TCCHUnlockCodeBasic.GetApplicationPath(FResMan), "System.Installer.dat");
                ICCHBasicSecurity t = new TCCHSystemSecurity();
                t.ObjectName = "System.Installer.dat";
                t.Initialize(path);

                // The layer is initialized with the path even when the file is absent; Load runs
                // only if the file exists, and GetData is called in both cases.
                if (File.Exists(path))
                {
                    t.Load();
                }

                t.GetData("General", "DefaultLanguage", ref lLanguageString);

            }

            // Final fallback, so for example a file value of "en" becomes "0".
            if (lLanguageString != "1" && lLanguageString != "0")
            {
                lLanguageString = "0";
            }

            lLanguage = lLanguageString;

            result = lLanguage;
            return result;
        }

        public void SetMRULanguage(string Language)
        {
            string lRegistryKey;

            lRegistryKey = FResMan.GetString("VersionConstant\\REGISTRY_NAME_SPACE");
            Registry.SetValue("HKEY_CURRENT_USER\\" + lRegistryKey + "\\AllUserConfiguration", "Language", Language);
        }

        #region ICCHPropertiesListener Members

        void ICCHPropertiesListener.ItemWasAdded(string aSection, string aKey)
        {
            if (aSection == "General")
            {
                if (aKey == "DefaultLanguage")
                {
                    // Reads the value back from the configuration with "0" as default. The
                    // registry then receives whatever text is stored, and GetMRULanguage validates
                    // it on the next read.
                    this.SetMRULanguage(FConf.AsString("General", "DefaultLanguage", "0"));
                }
            }
        }

        void ICCHPropertiesListener.ItemWasDeleted(string aSection, string aKey)
        {
        }
        #endregion

    }
}
