using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace GalnoRix
{
    /// <summary>
    /// Checks Windows accounts for the client update. The results grade the account:
    /// 0 no account given, 1 logon refused, 2 logged on but the server folder cannot be reached,
    /// 3 logged on and the folder can be reached, 4 the same with an administrator account.
    /// </summary>
    public static class ImpersonateUtils
    {
        public const int NoAccount = 0;
        public const int LogonRefused = 1;
        public const int PathUnreachable = 2;
        public const int Valid = 3;
        public const int ValidAdministrator = 4;

        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        private static int Grade(WindowsIdentity aIdentity)
        {
            return new WindowsPrincipal(aIdentity).IsInRole(WindowsBuiltInRole.Administrator) ? ValidAdministrator : Valid;
        }

        /// <summary>The grade of the account running the program.</summary>
        public static int ValidateCurrentWindowsAccount()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return Grade(identity);
        }

        /// <summary>Logs the account on and checks it can reach aServerPath.</summary>
        public static int ValidateWindowsAccount(string aUserName, string aDomain, string aPassword, string aNameSpace, string aServerPath)
        {
            if (string.IsNullOrEmpty(aUserName)) return NoAccount;
            if (!LogonUser(aUserName, aDomain, aPassword, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out IntPtr token))
                return LogonRefused;
            try
            {
                using (var identity = new WindowsIdentity(token))
                using (identity.Impersonate())
                {
                    if (!string.IsNullOrEmpty(aServerPath) && !Directory.Exists(aServerPath))
                        return PathUnreachable;
                    return Grade(identity);
                }
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }
}
