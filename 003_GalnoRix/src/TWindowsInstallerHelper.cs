/*
 * Wraps msi.dll calls and reduces each Windows Installer return code to a bool or a string. The
 * product property getters share GetProductInfo, which asks once with a 512-character buffer and
 * retries once with the size the installer reports. GetGuidByProductName walks the installed
 * products by index and reads each product's name through the same helper. GetByPassValue reads a
 * switch from the command line instead of calling the installer. The three exception types carry
 * fixed messages and take no arguments.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GalnoRix
{
    /// <summary>
    /// Windows Installer queries and actions through msi.dll, used when the installer object is
    /// bypassed or gives no answer.
    /// </summary>
    public static class TWindowsInstallerHelper
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_MORE_DATA = 234;
        /// <summary>
        /// MsiQueryProductState returns this state only for a product installed for the current
        /// user.
        /// </summary>
        private const int INSTALLSTATE_DEFAULT = 5;

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref int pcchValueBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiQueryProductState(string szProduct);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiEnumProducts(int iProductIndex, StringBuilder lpProductBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiApplyPatch(string szPatchPackage, string szInstallPackage, int eInstallType, string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiInstallProduct(string szPackagePath, string szCommandLine);

        /// <summary>True when the command line holds /MsiByPass (not /MsiByPass=0).</summary>
        public static bool GetByPassValue()
        {
            string value = string.Empty;
            return TraceLog.GetCmdLineValue("MsiByPass", ref value) && value != "0";
        }

        private static string GetProductInfo(string aProductCode, string aProperty)
        {
            // length is counted in characters and passed by reference: on ERROR_MORE_DATA the
            // installer sets it to the needed length without the terminating null, so ++length
            // leaves room for that null. For example, a 600-character value gives length 600 and a
            // 601-character buffer.
            int length = 512;
            var buffer = new StringBuilder(length);
            int result = MsiGetProductInfo(aProductCode, aProperty, buffer, ref length);
            if (result == ERROR_MORE_DATA)
            {
                buffer = new StringBuilder(++length);
                result = MsiGetProductInfo(aProductCode, aProperty, buffer, ref length);
            }
            // Any other failure, such as an unknown product or property, returns the same empty
            // string as an empty value, so callers can't tell the two apart.
            return result == ERROR_SUCCESS ? buffer.ToString() : string.Empty;
        }

        public static string GetProductInstallLocation(string aProductCode)
        {
            return GetProductInfo(aProductCode, "InstallLocation");
        }

        public static string GetProductInstallSource(string aProductCode)
        {
            return GetProductInfo(aProductCode, "InstallSource");
        }

        public static string GetInstalledVersion(string aProductCode)
        {
            return GetProductInfo(aProductCode, "VersionString");
        }

        public static bool IsProductInstalled(string aProductCode)
        {
            return MsiQueryProductState(aProductCode) == INSTALLSTATE_DEFAULT;
        }

        /// <summary>
        /// The product code of the installed product with that name: the whole name with
        /// aFullName, else an installed name found inside aProductName; empty when none.
        /// </summary>
        public static string GetGuidByProductName(string aProductName, bool aFullName)
        {
            // 39 characters hold a 38-character braced product code plus its terminating null.
            var code = new StringBuilder(39);
            // Indexes must start at 0 and rise by one; the loop stops at the first non-success
            // code, the end of the list included.
            for (int i = 0; MsiEnumProducts(i, code) == ERROR_SUCCESS; i++)
            {
                string name = GetProductInfo(code.ToString(), "ProductName");
                // The first match in enumeration order wins. In the partial case, a request for
                // "Alpha Beta Tools" matches an installed "Alpha Beta". The Length check skips
                // empty names, which every string would contain.
                if (aFullName ? string.Equals(name, aProductName, StringComparison.OrdinalIgnoreCase)
                              : name.Length > 0 && aProductName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    return code.ToString();
            }
            return string.Empty;
        }

        public static bool ApplyPatch(string aPatchPackage, string aInstallPackage, long aInstallType, string aCommandLine)
        {
            // aInstallType is narrowed to int before the call.
            return MsiApplyPatch(aPatchPackage, aInstallPackage, (int)aInstallType, aCommandLine) == ERROR_SUCCESS;
        }

        /// <summary>
        /// aPropertyValues is passed as the MSI command line, written as property assignments such
        /// as "NAME=value".
        /// </summary>
        public static bool InstallProduct(string aPackagePath, string aPropertyValues)
        {
            return MsiInstallProduct(aPackagePath, aPropertyValues) == ERROR_SUCCESS;
        }
    }

    /// <summary>The client update needs the program to restart.</summary>
    public class EWindowsInstallerRestart : Exception
    {
        public EWindowsInstallerRestart() : base("The update needs the program to restart") { }
    }

    /// <summary>The client update stopped the program.</summary>
    public class EWindowsInstallerHalt : Exception
    {
        public EWindowsInstallerHalt() : base("The update stopped the program") { }
    }

    /// <summary>The installed version does not match the server's.</summary>
    public class EWindowsInstallerInvalidVersion : Exception
    {
        public EWindowsInstallerInvalidVersion() : base("The installed version does not match the server's") { }
    }
}
