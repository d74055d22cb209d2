/*
 * Shared string constants: a section name, value names for the current key, the old key and the
 * product, and a data file name.
 */
using System.Security.Cryptography;
using System.Deployment.Application;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Management;
using ShineOn.Rtl;
using MelrilixXNative;

namespace GalnoRix
{
    public abstract class UnlockCodeBasic
    {
        public const string appKey = "Application";
        public const string unlkey = "UnlockKey";
        public const string unlockKeyOld = "UnlockKeyOld";
        public const string Product_Key = "ActiveProduct";
        /// <summary>
        /// Combined with the application path to locate the file that WriteKeyExternally loads into
        /// its temporary security objects.
        /// </summary>
        public const string INSTALLER_DATA = @"System.Installer.dat";



    }
   
}
