/*
 * Keeps the software's current URI type and tells registered listeners when it changes. The type
 * comes from General/SoftwareUriType in the shared configuration. Init reads it once; as a
 * properties listener, the helper re-reads it when the key is added and resets it to utUNC when
 * the key is deleted, calling AfterUriChange on every listener in both cases. Only the numeric
 * values 0 and 1 are kept, and anything outside that range becomes utUNC.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalnoRix
{
    public class TCCHUriHelper : ICCHUriHelper, ICCHPropertiesListener
    {
        private TCCHSecurConfiguration FConf = null;
        private enumUriType FUriType;
        TCCHListenerList<ICCHUriHelperListener> FListeners = null;

        void ICCHUriHelper.AddListener(ICCHUriHelperListener AListener)
        {
            FListeners.Add(AListener);
        }

        public TCCHUriHelper(TCCHSecurConfiguration aconf)
        {
            FConf = aconf;
            // Init runs before FListeners exists; this works because Init notifies no listener.
            Init();
            FListeners = new TCCHListenerList<ICCHUriHelperListener>("TCCHUriHelper");
        }

        ~TCCHUriHelper()
        {
            FListeners = null;
        }

        //! Initialize from the configuration in case created too soon.
        public void Init()
        {

            string value;
            // Stays 0 when the key is absent, so that case yields (enumUriType)0 without any
            // parsing.
            int itype = 0;

            if (FConf.KeyExists("General", "SoftwareUriType"))
            {
                value = FConf.AsString("General", "SoftwareUriType", enumUriType.utUNC.ToString());
                // Enum.Parse accepts a member name or a numeric string such as "1", and throws on
                // text that matches neither.
                itype = (int)Enum.Parse(typeof(enumUriType), value);
            }

            // The range check is on the underlying number. For example, a stored "5" parses to 5
            // and is replaced by utUNC.
            if (itype < 0 || itype > 1)
            {
                FUriType = enumUriType.utUNC;
            }
            else
            {
                FUriType = (enumUriType)itype;
            }
        }

        //! Get type. Can be called before the configuration is read
        public enumUriType GetUriType()
        {
            enumUriType result = FUriType;
            return result;
        }

        #region ICCHPropertiesListener Members

        void ICCHPropertiesListener.ItemWasAdded(string aSection, string aKey)
        {
            if ("General" == aSection && "SoftwareUriType" == aKey)
            {
                string value = FConf.AsString("General", "SoftwareUriType", enumUriType.utUNC.ToString());

                // Uses the same parse and range check as Init, but without the KeyExists guard
                // because the key has just been added.
                int itype = (int)Enum.Parse(typeof(enumUriType), value);
                if (itype < 0 || itype > 1)
                {
                    FUriType = enumUriType.utUNC;
                }
                else
                {
                    FUriType = (enumUriType)itype;
                }

                // Every listener is called even when the resulting value equals the previous one.
                foreach (ICCHUriHelperListener lListener in FListeners)
                {
                    lListener.AfterUriChange(FUriType);
                }

            }
        }

        void ICCHPropertiesListener.ItemWasDeleted(string aSection, string aKey)
        {
            if ("General" == aSection && "SoftwareUriType" == aKey)
            {
                FUriType = enumUriType.utUNC;
                foreach (ICCHUriHelperListener lListener in FListeners)
                {
                    lListener.AfterUriChange(FUriType);
                }
            }
        }
        #endregion

        void ICCHUriHelper.RemoveListener(ICCHUriHelperListener AListener)
        {
            FListeners.Remove(AListener);
        }

    }
}
