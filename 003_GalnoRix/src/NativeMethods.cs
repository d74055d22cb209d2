using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Interop;
using Melrilix.Windows;

namespace GalnoRix
{
    /// <summary>The Win32 calls GalnoRix makes directly.</summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", EntryPoint = "SearchPathW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int SearchPathW(string lpPath, string lpFileName, string lpExtension, int nBufferLength,
            StringBuilder lpBuffer, IntPtr lpFilePart);

        /// <summary>
        /// Looks a file up along the search path; the length of the found path, or 0. The file
        /// part is not asked for (lpFilePart stays as it is).
        /// </summary>
        public static int SearchPath(string lpPath, string lpFileName, string lpExtension, int nBufferLength,
            StringBuilder lpBuffer, ref int lpFilePart)
        {
            return SearchPathW(lpPath, lpFileName, lpExtension, nBufferLength, lpBuffer, IntPtr.Zero);
        }

        /// <summary>Looks at (and with PM_REMOVE takes) a message of the thread's queue.</summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PeekMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, WindowsMessageEx wRemoveMsg);
    }
}
