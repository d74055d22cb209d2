/*
 * Defines the file-name and section/key constants shared by the security configuration, along with
 * two exception types. It also provides an iterator over a string list that wraps each line in a
 * key item. Callers use the iterator in the usual order: First, then read CurrentItem and call
 * Next while IsDone is false.
 */
using System;
using System.Security.Principal;
using ShineOn.Rtl;

namespace GalnoRix
{
    public abstract class SecurConfiguration
    {
        protected SecurConfiguration()
        {
        }

        /// <summary>
        /// These name suffixes are appended to a prefix to form layer file names. WORKSPACE_DATA
        /// below holds the same text as WORKSPACE_DATA_SUFFIX.
        /// </summary>
        public const string LOCAL_DATA_SUFFIX = "Local.dat";
        public const string NETWORK_DATA_SUFFIX = "Network.dat";
        public const string WORKSPACE_DATA_SUFFIX = "Workspace.dat";
        public const string WORKSPACE_DIR_SUFFIX = "Wrk_dir";
        public const string PROFIL_DATA = "System.Profil.dat";
        public const string WORKSPACE_DATA = "Workspace.dat";
        public const string SOFTWARE_CRYPT_KEY = "System.Key.dat";
        public const string USER_CRYPT_KEY_SUFFIX = "User.Key.dat";
        /// <summary>
        /// The section and key pair under which the URI type is stored in the configuration.
        /// </summary>
        public const string SOFTWARE_URI_TYPE_SECTION = "General";
        public const string SOFTWARE_URI_TYPE_KEY = "SoftwareUriType";
        public const string WORKSPACE_EXTENSION = ".ini";
    }
    public class EInvalidWindowsUserNameException : Exception
    {
        public EInvalidWindowsUserNameException(string message)
        {
        }
    }
    public class ESecurityConfigurationFileNotFound : Exception
    {
        public ESecurityConfigurationFileNotFound(string message)
        {
        }
    }
    public class TCCHSecurConfigIterator : IIterator<Object>
    {
        private TStringList FList = null;
        private int FSectionKeysIter = 0;

        public TCCHSecurConfigIterator(TStringList aList)
        {
            // Copies the source through its Text, so the iterator keeps its own snapshot and later
            // changes to aList are not seen during iteration.
            FList = new TStringList();
            FList.Text = aList.Text;
        }

        public object CurrentItem()
        {
            // Builds a new TCCHKeyItem from the current line on each call. It must be called only
            // while IsDone is false, since the index is used unchecked.
            object result = new TCCHKeyItem(FList.Strings[FSectionKeysIter]);
            return result;
        }

        public void First()
        {
            FSectionKeysIter = 0;
        }

        public bool IsDone()
        {
            // An empty list is done straight after First, because 0 >= 0.
            bool result = FSectionKeysIter >= FList.Count;
            return result;
        }

        public void Next()
        {
            FSectionKeysIter++;
        }

    }
    public class TCCHKeyItem : ICCHKeyItem
    {
        public string Key
        {
            get
            {
                return FKey;
            }
        }
        private string FKey = string.Empty;

        public TCCHKeyItem(string aKey)
        {
            FKey = aKey;
        }
    }


}
