using System;
using System.Linq;
using System.Diagnostics;
using System.Security;
using System.Windows.Forms;
using MELRILIXNative;

namespace GalnoRix
{
    /**
     * Provides a static set of classes to launch and control executables 
     */
    public class ProcessUtils
    {
        /**
         * Execute an executable using security context of the current user.
         * 
         * The path of the executable must be fully qualified
         * 
         * @param Command    Executable with full path
         * @param WaitForIt  When true, wait until the end of the executable; when false, does not wait for the end.
         * @return True if ok, false otherwise (no such privilege)
         */
        public static bool MELRILIXRun(string Command, bool WaitForIt)
        {
            int ExitCode = 0;

            return(GalnoRix.ProcessUtils.MELRILIXRunWithExitCode(Command, WaitForIt, ref ExitCode));
        }
        
        /**
         * Execute an executable using security context of the current user.
         * 
         * The path of the executable must be fully qualified
         * 
         * @param Command    Executable with full path
         * @param WaitForIt  When true, wait until the end of the executable; when false, does not wait for the end.
         * @param ExitCode   When the executable terminates, receive its exit code 
         * @return True if ok, false otherwise (no such privilege)
         */
        public static bool MELRILIXRunWithExitCode(string Command, bool WaitForIt, ref int ExitCode)
        {
            ExitCode = 0;
            ProcessStartInfo info = NewStartInfo(Command);
            info.WindowStyle = ProcessWindowStyle.Normal;

            return(StartProcess(info, WaitForIt, ref ExitCode));
        }
            
        /**
         * Execute an executable under a given user.
         * 
         * The path of the executable must be fully qualified
         * 
         * @param Domain     The domain of the user. If an empty string, use the local computer name
         * @param Username   The user
         * @param Password   The password of the user
         * @param Command    Executable with full path
         * @param WaitForIt  When true, wait until the end of the executable; when false, does not wait for the end.
         * @param ExitCode   When the executable terminates, receive its exit code 
         * @return True if ok, false otherwise (no such privilege)
         */
        // IMPLEMENTATION NOTES:
        // 1) As this is a refactoring of the Delphi version, the function returns its exit code by a var parameter,
        // and the return value is used to indicate an error of execution.
        //
        // For that reason, when summoned from an outside context, this code have to be encapsulated
        // by a try-catch block that reports abnormal termination
        // The classic exception is Win32Exception when exectution fails.
        static string RunAs_GetLocalComputerName() { return(System.Environment.MachineName); }
        public static bool  MELRILIXRunAs (string Domain, string Username, System.Security.SecureString Password, string Command,
            bool WaitForIt, ref int ExitCode)
        {
            ProcessStartInfo info = NewStartInfo(Command);
            info.WindowStyle = ProcessWindowStyle.Normal;
            info.Password = Password;
            if (string.IsNullOrEmpty(Domain))
            {
                info.Domain = RunAs_GetLocalComputerName();
            }
            else 
            {
                info.Domain = Domain;
            }

            info.UserName = Username;
            // ProcessStartInfo requires UseShellExecute to be false when a user name and password
            // are given; Process.Start throws otherwise.
            info.UseShellExecute = false;

            return (StartProcess(info, WaitForIt, ref ExitCode));
        }

        /**
        * Execute an executable as admin.
        * 
        * The path of the executable must be fully qualified
        * 
        * @param aCommand   Executable with full path
        * @param aParams    Additional paremetters(such as /Burn)
        * @param aWaitForIt  When true, wait until the end of the executable; when false, does not wait for the end.
        * @return True if ok, false otherwise 
        */
        public static bool MELRILIXRunAsAdmin(string aCommand, string aParams, bool aWaitForIt)
        {
            int ExitCode = 0;
            ProcessStartInfo info = new ProcessStartInfo();
            bool result = false;
            string exceptmsg = "";

            info.FileName = aCommand;
            info.Arguments = aParams;
            // The runas verb works only through the shell, so UseShellExecute must be true here.
            info.UseShellExecute = true;
            info.Verb = "runas";
            info.WindowStyle = ProcessWindowStyle.Normal;
            // Any exception, including the one raised when the user declines the elevation prompt,
            // is caught and logged as a false result.
            try
            {
                TraceLog.Trace("ProcessUtils.RunAsAdmin", "aCommand: %s", aCommand);
                result = StartProcess(info, aWaitForIt, ref  ExitCode);
            }
            catch (System.Exception e)
            {
                exceptmsg = e.Message;
            }
            if (result)
                TraceLog.Trace("ProcessUtils..RunAsAdmin", "Success");
            else
                TraceLog.Trace("ProcessUtils..RunAsAdmin", "error: %s", exceptmsg);

            return result;
        }

        /**
         * Splits a command line into the executable and its arguments: a quoted executable, else
         * the text up to ".exe", else up to the first space; a command ending in ".exe" is all
         * executable.
         */
        internal static ProcessStartInfo NewStartInfo(string Command)
        {
            string command = Command.Trim();
            int end;
            if (command.StartsWith("\""))
                end = command.IndexOf('"', 1) + 1;
            else
            {
                end = command.IndexOf(".exe ", StringComparison.OrdinalIgnoreCase);
                if (end < 0 && command.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    end = command.Length - 4;
                end = end >= 0 ? end + 4 : command.IndexOf(' ');
            }
            if (end <= 0 || end >= command.Length)
                return new ProcessStartInfo(command.Trim('"'));
            return new ProcessStartInfo(command.Substring(0, end).Trim('"'), command.Substring(end).Trim());
        }
        /**
         * Actually launch a process and eventually wait it terminates
         * 
         * @param info       Complete set of information to run a process
         * @param WaitForIt  When true, wait until the end of the executable; when false, does not wait for the end.
         * @param ExitCode   When the executable terminates, receive its exit code 
         * @return True if ok, false otherwise (no such privilege)
         */
        static bool StartProcess(ProcessStartInfo info, bool WaitForIt, ref int ExitCode)
        {

            bool Result;


            ExitCode = 0;
            Process process = new Process();
            process.StartInfo = info;
            Result = process.Start();

            // Waits only when the process actually started. When the process is not waited for,
            // ExitCode stays 0.
            if (Result & WaitForIt)
            {
                process.WaitForExit();
                if (process.HasExited) ExitCode = process.ExitCode;
            }

            return (Result);
        }
    }
}
