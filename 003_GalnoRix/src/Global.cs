/*
 * Provides a mutex-backed lock wrapper and static debug-trace helpers. The trace helpers do
 * nothing until Initialize stores a configuration. After that, each message gets the fixed prefix
 * and goes to TraceLog.DebugTrace along with a user list read from a semicolon-separated
 * configuration value. The bool, Win32-error and font helpers only build message text and pass it
 * through DebugTrace(string), so they share its configuration gate and user list.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using MelrilixNative;

namespace GalnoRix
{
    /// <summary>
    /// Lock built on an unnamed Mutex, so it is local to this process and cannot be found by name
    /// from elsewhere.
    /// </summary>
    public class TCriticalSection
    {
        private Mutex _mutex;

        public TCriticalSection()
        {
            _mutex = new Mutex();
        }

        /// <summary>
        /// Blocks with no timeout until the mutex is acquired, then returns true.
        /// </summary>
        public bool Enter()
        {
            return _mutex.WaitOne();
        }

        /// <summary>
        /// Must run on the thread that called Enter, once per Enter, or Mutex.ReleaseMutex throws
        /// ApplicationException.
        /// </summary>
        public void Leave()
        {
            _mutex.ReleaseMutex();
        }
    }

    public class TCCHDebugUtils
    {
        // Debug Stuff
        public static ICCHConfiguration fConfiguration = null;
        public const string fPrefix = "DEBUGGING FOR ALEX: ";

        // MUST be called before use otherwise no effect as fConfguration will be nil
        public static void Initialize(ICCHConfiguration configuration)
        {
            fConfiguration = configuration;
        }

        public static void DebugTrace(string AMsg)
        {
            // With no configuration set, the message is dropped silently.
            if (fConfiguration != null)
            {
                ShineOn.Rtl.TStringList l_Strings = new ShineOn.Rtl.TStringList();
                String l_Users = fConfiguration.AsString("DebuggingPrinting", "Users", "");
                l_Strings = MELRILIXStrUtils.StrTokenize(l_Users, ';');
                // Copies the tokens into a plain string array, the form passed to
                // TraceLog.DebugTrace.
                String[] l_UserArray = new String[l_Strings.Count];
                for (int i = 0; i < l_Strings.Count; i++)
                {
                    l_UserArray[i] = l_Strings.Strings[i];
                }
                TraceLog.DebugTrace(l_UserArray, fPrefix + AMsg);
            }
        }

        /// <summary>
        /// Works like DebugTrace(string), but the caller picks the section and key that hold the
        /// user list.
        /// </summary>
        public static void DebugTraceForGroup(string aSectionName, string aKeyName, string AMsg)
        {
            if (fConfiguration != null)
            {
                ShineOn.Rtl.TStringList l_Strings = new ShineOn.Rtl.TStringList();
                String l_Users = fConfiguration.AsString(aSectionName, aKeyName, "");
                l_Strings = MELRILIXStrUtils.StrTokenize(l_Users, ';');
                String[] l_UserArray = new String[l_Strings.Count];
                for (int i = 0; i < l_Strings.Count; i++)
                {
                    l_UserArray[i] = l_Strings.Strings[i];
                }
                TraceLog.DebugTrace(l_UserArray, fPrefix + AMsg);
            }
        }

        public static void DebugTrace(string AMsg, bool aBoolean)
        {
            string l_FullMsg;
            // Appends with no separator, so "Ready: " and true give "Ready: True".
            if (aBoolean == true)
            {
                l_FullMsg = AMsg + "True";
            }
            else
            {
                l_FullMsg = AMsg + "False";
            }
            DebugTrace(l_FullMsg);
        }
        public static void DebugTraceSDK(string AMsg)
        {
            // Read first so no later interop call made while tracing can replace the last error
            // value.
            int l_ErrorCode = Marshal.GetLastWin32Error();
            DebugTrace(AMsg + "Value returned by Windows call: " + l_ErrorCode.ToString());
        }
        /// <summary>
        /// Sends five separate traces, each gated and prefixed on its own.
        /// </summary>
        public static void DebugTraceFont(Font aFont, string aHeaderComment)
        {
            DebugTrace(aHeaderComment);
            DebugTrace("TFont.Name: " + aFont.Name);
            DebugTrace("TFont.Size: " + aFont.Size.ToString());
            DebugTrace("TFont.Height: " + aFont.Height.ToString());
            DebugTrace("*** End of Font ***");
        }
    }
}
