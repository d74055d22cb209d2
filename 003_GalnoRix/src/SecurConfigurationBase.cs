/*
 * Holds shared file-name constants for configuration data, and a helper that copies a file and
 * reports failure as false instead of throwing.
 */
using System;
using System.IO;

namespace GalnoRix
{
    public abstract class SecurConfigurationBase
    {
        public const String USERNAME_PREFIX = "User";
        public const String APPLICATION_SYSTEM_SUFFIX = "ApplicationSystem.dat";
        public const String NETWORK_PREFERENCE_SUFFIX = "Network.ini";
        public const String LOCAL_PREFERENCE_SUFFIX = "Local.ini";
        public const String SOFTWARE_DATA = "System.Software.dat";
        public const String INSTALLER_DATA = "System.Installer.dat";

        public static bool CopyFile(string existingFileName, string newFileName, bool bFailIfExists)
        {
            bool result = true;
            try
            {
                // File.Copy takes an overwrite flag, so the fail-if-exists flag is inverted. With
                // true, an existing target makes the copy throw, and like any other exception that
                // becomes a false result.
                File.Copy(existingFileName, newFileName, !bFailIfExists);
            }
            catch
            {
                result = false;
            }

            return result;
        }
    }
}
