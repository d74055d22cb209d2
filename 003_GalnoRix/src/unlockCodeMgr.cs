/*
 * Extends the basic unlock-code manager so that writing a new key also updates the server record,
 * when one is given, and may flag the unlocked data for a network bootstrap. WriteKeyExternally
 * stores the new key, calls the base write, then activates the new key and the old key into two
 * temporary security objects over the installer data file and compares their network registration
 * values. FDoBootStrap is the shared switch: the constructors and ActivateProduct set it,
 * modifyKeyPart clears it, and the bootstrap flags are written only while it is true.
 */
using System.Security.Cryptography;
using System.Deployment.Application;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Management;
using ShineOn.Rtl;
using MelrilixXNative;
using MelrilixFramework;
using System.IO;
using WindowsInstaller;

namespace GalnoRix
{
    public class TCCHUnlockCodeMgr : TCCHUnlockCodeBasic, ICCHUnlockCodeMgr, ICCHUnlockCodeBasic
    {
        /// <summary>
        /// Only the constructor taking a server sets this; when it is null, WriteKeyExternally
        /// skips the server update.
        /// </summary>
        private IServer FServer = null;
        /// <summary>
        /// Decides whether WriteKeyExternally may set the BootStrap and IsClientKey flags.
        /// </summary>
        private bool FDoBootStrap = false;
        public TCCHUnlockCodeMgr(ICCHResMan aResMan, ICCHUnlockCodeAccessor aAccessor, ICCHOrganizedSecurity aConfig, IServer server, string aRootKey = "")
            : base (aResMan, aAccessor, aConfig, aRootKey)
        {
            FServer = server;
            FDoBootStrap = true;
        }

        public TCCHUnlockCodeMgr(ICCHResMan aResMan, ICCHUnlockCodeAccessor aAccessor, ICCHOrganizedSecurity aConfig, string aRootKey = "")
            : base(aResMan, aAccessor, aConfig, aRootKey)
        {
            FDoBootStrap = true;
        }

        /// <summary>
        /// Write the new key to external file and pending MELRILIX data
        /// </summary>
        public override bool WriteKeyExternally(string aKey)
        {
            bool Result;
            ICCHOrganizedSecurity NetworkData, StandaloneData;
            TCCHUnlockCodeMgr tempCodeMgr;
            string existingNetStatus = null;
            string netNetReg = null;
            string netStandaloneReg = null;
            string newStandaloneNetAdv = null;
            string newNetNetAdv = null;
            string oldKey = null;

            // Write the new key to server
            if (FServer != null)
            {
                // SetActivationKey and Post run only when EditableAndEdit returns true.
                if (FServer.EditableAndEdit())
                {
                    FServer.SetActivationKey(aKey);
                    FServer.Post();
                }
            }

            ////The old key is lost when pending MELRILIX data was saved by "TnetUnlockCodeMgr", 
            ////so we have to save it in pending data temporarily
            GetUnlockedData().GetData(UnlockCodeBasic.appKey, UnlockCodeBasic.unlkey, ref oldKey); //Save the old key
            // The new key replaces the stored one before the base write runs, while oldKey keeps
            // the previous value for the second temporary manager.
            GetUnlockedData().SetData(UnlockCodeBasic.appKey, UnlockCodeBasic.unlkey, aKey);

            // All later steps, including the bootstrap flags, run only if the base write succeeds;
            // otherwise its false result is returned.
            Result = base.WriteKeyExternally(aKey);
            if (Result)
            {
                // Each temporary manager gets its own security object over the same installer data
                // file and no accessor, and ActivateProduct is called with aUseTempKey true.
                StandaloneData = new TCCHSystemSecurity();
                StandaloneData.ObjectName = "TempData";
                StandaloneData.Initialize(Path.Combine(TCCHUnlockCodeBasic.GetApplicationPath(ResMan), UnlockCodeBasic.INSTALLER_DATA));
                tempCodeMgr = new TCCHUnlockCodeMgr(ResMan, null, StandaloneData);
                tempCodeMgr.ActivateProduct(true, aKey);
                tempCodeMgr = null;

                NetworkData = new TCCHSystemSecurity();
                NetworkData.ObjectName = "TempData2";
                NetworkData.Initialize(Path.Combine(TCCHUnlockCodeBasic.GetApplicationPath(ResMan), UnlockCodeBasic.INSTALLER_DATA));
                tempCodeMgr = new TCCHUnlockCodeMgr(ResMan, null, NetworkData);
                // This object is activated with the old key, so the checks below compare it
                // against the object activated with the new key.
                tempCodeMgr.ActivateProduct(true, oldKey);
                tempCodeMgr = null;

                // Bootstrap is considered only when the object activated with the new key has
                // IsNetwork equal to "1".
                if (StandaloneData.GetData(UnlockCodeBasic.appKey, "IsNetwork", ref existingNetStatus) && (existingNetStatus == "1"))
                {
                    if (FDoBootStrap)
                    {
                        bool result;
                        bool advResult;
                        // Check network registrations first, to see if the network bootstrap needs to be redone.
                        result = NetworkData.GetData(UnlockCodeBasic.appKey, "IsNetworkRegular", ref netNetReg);
                        result = result && StandaloneData.GetData(UnlockCodeBasic.appKey, "IsNetworkRegular", ref netStandaloneReg);
                        advResult = NetworkData.GetData(UnlockCodeBasic.appKey, "IsNetworkAdvanced", ref newStandaloneNetAdv);
                        advResult = advResult && StandaloneData.GetData(UnlockCodeBasic.appKey, "IsNetworkAdvanced", ref newNetNetAdv);
                        // The flags are set only when both checks differ, where a check differs if
                        // either read fails or the two values are unequal. For example,
                        // IsNetworkRegular "0" against "1" plus IsNetworkAdvanced missing in one
                        // object sets them, while equal IsNetworkRegular values skip them whatever
                        // the advanced values are.
                        if ((!result || (netStandaloneReg != netNetReg)) && (!advResult || (newNetNetAdv != newStandaloneNetAdv)))
                        {
                            GetUnlockedData().SetData(UnlockCodeBasic.appKey, "BootStrap", "1");
                            GetUnlockedData().SetData(UnlockCodeBasic.appKey, "IsClientKey", "1");
                            // The Save result replaces the earlier true, so a failed save makes
                            // the method return false.
                            Result = GetUnlockedData().Save();
                        }
                    }
                }
            }
            return Result;

        }
        public override bool ActivateProduct(bool aUseTempKey, string aTempKey)
        {
            // Re-enables bootstrap handling on this manager before the base activation runs.
            FDoBootStrap = true;
            bool Result = base.ActivateProduct(aUseTempKey, aTempKey);
            return Result;
        }

        public override bool modifyKeyPart(string aExistingKey, int aCategory, int aNewValue, 
            out string keyResult, bool aWriteExternal)
        {
            // Clears the flag before the base call, so any later WriteKeyExternally on this
            // manager skips the bootstrap flags until ActivateProduct sets it again.
            FDoBootStrap = false;
            bool Result = base.modifyKeyPart(aExistingKey, aCategory, aNewValue, out keyResult, aWriteExternal);
            return Result;
        }
        public override bool modifyKeyPart(string aExistingKey, int aCategory, int aNewValue, out string keyResult)
        {
            // This overload never writes externally; it passes false and still clears
            // FDoBootStrap.
            return modifyKeyPart(aExistingKey, aCategory, aNewValue, out keyResult, false);
        }

    }

    public abstract class unlockCodeMgr
    {
        /// <summary>
        /// Name constant read through the class name; the abstract class has no other members.
        /// </summary>
        public const string External_Key_Name = "UnlockCodeFile";
    }

}
