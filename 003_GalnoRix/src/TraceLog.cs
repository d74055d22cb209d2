/*
 * Provides a process-wide static tracer that writes timestamped lines to the System.Diagnostics
 * trace listeners and, when logging is enabled, to a rotating text file. The static constructor
 * captures the command line and runs Initialization, which sets defaults and then overrides them
 * from command-line switches or a TraceLog.ini fallback. Each public entry point that touches
 * shared settings takes the same Mutex and does nothing once Finalization has cleared it, while
 * InternalTrace expects its caller to hold it already. The log file is opened lazily on the first
 * message after older files are rotated, and it stays open until CloseTraceLogFile or a change of
 * folder or file name.
 */
using ShineOn.Rtl;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System;

namespace GalnoRix
{
    public class TraceLog
    {
        /// <summary>
        /// Filled from Environment.GetCommandLineArgs in the static constructor before
        /// Initialization reads it; element zero is the program path.
        /// </summary>
        public static string[] CommandLineArgs = null;
        //
        // Note: Diferentemente da definição existente da unit TraceLog em delphi, as variáveis abaixo são Constantes;
        // 
        public const string TRACE_NEWLOGFILE = "TraceLog.txt";
        public const string TRACE_OLDLOGFILE = "TraceBak.txt";
        public const string TRACE_OLDLOGFILEBAK = "TraceBakOld.txt";
        public const string TRACE_INI_FILE = "TraceLog.ini";

        /// <summary>
        /// Initialization creates it with '.' as its delimiter, the same separator
        /// getStringFromStringList joins with.
        /// </summary>
        public static TStringList FunctionStack = null;
        public static int FunctionIndent = 0;

        /// <summary>
        /// Base names of the current, previous and oldest log files. SetLogFileNames prefixes them
        /// with the module name, and GetLogFullPath resolves them against FLogFolder.
        /// </summary>
        public static string FBaseLogFileName = TRACE_NEWLOGFILE;
        public static string FBaseLogFileNameBak = TRACE_OLDLOGFILE;
        public static string FBaseLogFileNameBakOld = TRACE_OLDLOGFILEBAK;


        /// <summary>
        /// SetTraceLogFolder stores this with a trailing delimiter because GetLogFullPath joins it
        /// to a file name by plain concatenation.
        /// </summary>
        public static string FLogFolder = string.Empty;

        /// <summary>
        /// Joins the items with '.' and then drops the final dot, so items "A" and "B" give "A.B"
        /// and an empty list gives an empty string.
        /// </summary>
        public static string getStringFromStringList(TStringList alist)
        {
            string result = "";
            for (int i = 0; i < alist.Count; i++)
            {
                result = result + alist[i] + ".";
            }
            if (result.Length > 0)
            {
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }


        public static TRACE_LEVEL FTraceLevel;
        public static bool FTimingTracesEnabled = false;
        public static bool FDebugTracesEnabled = false;
        public static bool FLoggingEnabled = false;
        /// <summary>
        /// FLogOpened means FStreamWriter is open. FAlreadyTriedLog stops InternalTrace from
        /// rotating and reopening on every message after the first attempt, and CloseTraceLogFile
        /// resets both so the next message starts over.
        /// </summary>
        public static bool FLogOpened = false;
        public static bool FAlreadyTriedLog = false;

        public static FileInfo FLogFile = null;
        public static StreamWriter FStreamWriter = null;

        /// <summary>
        /// Environment.TickCount taken at Initialization; InternalTrace stamps each line with the
        /// time elapsed since then.
        /// </summary>
        public static int FFirstTickCount = 0;

        /// <summary>
        /// Guards the static state. A Mutex lets its owning thread enter again, and nested calls
        /// such as SetTraceLogFolder calling CloseTraceLogFile, or Initialization calling Trace,
        /// depend on that; each entry is matched by its own ReleaseMutex.
        /// </summary>
        private static Mutex ThreadLock = null;

        private static string FCallingModule = "";

        /// <summary>
        /// <para> Set static states </para>
        /// </summary>
        static TraceLog()
        {
            // Must come before Initialization, because the command-line readers it calls iterate
            // this array.
            CommandLineArgs = System.Environment.GetCommandLineArgs();
            TraceLog.Initialization();
        }

        /// <summary>
        /// Clearing FAlreadyTriedLog lets the next InternalTrace rotate the files and open a fresh
        /// log. With nothing open, the call changes nothing.
        /// </summary>
        public static void CloseTraceLogFile()
        {
            if (TraceLog.ThreadLock != null)
            {
                try
                {
                    ThreadLock.WaitOne();
                    if (FLogOpened)
                    {
                        FStreamWriter.Close();
                        FLogOpened = false;
                        FAlreadyTriedLog = false;
                    }
                }
                finally
                {
                    ThreadLock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Acts only on a non-empty folder that differs from the current one after a trailing
        /// delimiter is added, so a folder given with or without that delimiter counts as the same.
        /// The open file is closed so that the next message opens its file in the new folder.
        /// </summary>
        public static void SetTraceLogFolder(string AFolder)
        {
            if (TraceLog.ThreadLock != null)
            {
                try
                {
                    ThreadLock.WaitOne();
                    if (!string.IsNullOrEmpty(AFolder) && (FileUtils.IncludeTrailingPathDelimiter(AFolder) != FLogFolder))
                    {
                        CloseTraceLogFile();
                        FLogFolder = FileUtils.IncludeTrailingPathDelimiter(AFolder);
                    }
                }
                finally
                {
                    ThreadLock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Returns an empty string once Finalization has cleared the lock.
        /// </summary>
        public static string GetLogFullPath(string AFileName)
        {
            string result = "";
            if (TraceLog.ThreadLock != null)
            {
                try
                {
                    ThreadLock.WaitOne();
                    result = FLogFolder + AFileName;
                }
                finally
                {
                    ThreadLock.ReleaseMutex();
                }
            }
            return result;
        }

        public static void EnableDebugTraces(bool AValue)
        {
            if (TraceLog.ThreadLock != null)
            {
                try
                {
                    ThreadLock.WaitOne();
                    FDebugTracesEnabled = AValue;
                }
                finally
                {
                    ThreadLock.ReleaseMutex();
                }
            }
        }

        public static bool DebugTracesEnabled()
        {
            bool result = false;
            if (TraceLog.ThreadLock != null)
            {
                try
                {
                    ThreadLock.WaitOne();
                    result = FDebugTracesEnabled;
                }
                finally
                {
                    ThreadLock.ReleaseMutex();
                }
            }
            return result;
        }

        public static void EnableTimingTraces(bool AValue)
        {
            if (TraceLog.ThreadLock != null)
            {
                try
                {
                    ThreadLock.WaitOne();
                    FTimingTracesEnabled = AValue;
                }
                finally
                {
                    ThreadLock.ReleaseMutex();
                }
            }
        }

        public static bool TimingTracesEnabled()
        {
            bool result = false;
            if (TraceLog.ThreadLock != null)
            {
                try
                {
                    ThreadLock.WaitOne();
                    result = FTimingTracesEnabled;
                }
                finally
                {
                    ThreadLock.ReleaseMutex();
                }
            }
            return result;
        }

        public static void EnableTraces(TRACE_LEVEL AValue)
        {
            if (TraceLog.ThreadLock != null)
            {
                try
                {
                    ThreadLock.WaitOne();
                    FTraceLevel = AValue;
                }
                finally
                {
                    ThreadLock.ReleaseMutex();
                }
            }
        }


        public static void EnableTraceLogging(bool AValue)
        {
            EnableTraceLogging(AValue, string.Empty);
        }

        /// <summary>
        /// A non-empty custom name closes the current file and replaces the base name exactly as
        /// given, without the module prefix SetLogFileNames added; the backup names keep their
        /// prefixed values.
        /// </summary>
        public static void EnableTraceLogging(bool AValue, string CustomLogFileName)
        {
            if (TraceLog.ThreadLock != null)
            {
                try
                {
                    ThreadLock.WaitOne();
                    if (CustomLogFileName.Length > 0)
                    {
                        CloseTraceLogFile();
                        FBaseLogFileName = CustomLogFileName;
                    }
                    FLoggingEnabled = AValue;
                }
                finally
                {
                    ThreadLock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// A level passes when it compares at or below the configured level, so a configured level
        /// also admits every lower one.
        /// </summary>
        public static bool TracesEnabled(TRACE_LEVEL ALevel)
        {
            bool result = false;
            if (TraceLog.ThreadLock != null)
            {
                try
                {
                    ThreadLock.WaitOne();
                    result = ALevel <= FTraceLevel;
                }
                finally
                {
                    ThreadLock.ReleaseMutex();
                }
            }
            return result;
        }

        public static bool TraceLoggingEnabled()
        {
            bool result = false;
            if (TraceLog.ThreadLock != null)
            {
                try
                {
                    ThreadLock.WaitOne();
                    result = FLoggingEnabled;
                }
                finally
                {
                    ThreadLock.ReleaseMutex();
                }
            }
            return result;
        }

        /// <summary>
        /// Must be called with ThreadLock held, as every caller here does. The stamp is seconds and
        /// milliseconds since Initialization: 12345 elapsed ticks give "00012.345". It is followed
        /// by "[Proc] " and the message, or directly by the message when AProcName is empty.
        /// </summary>
        public static void InternalTrace(string AProcName, string AMsg)
        {
            string LMsg;
            int Iticks = Environment.TickCount - FFirstTickCount;
            LMsg = string.Format("{0:D5}.{1:D3}", Iticks / 1000, Iticks % 1000);

            if ("" == AProcName)
                LMsg += AMsg;
            else
                LMsg = LMsg + "[" + AProcName + "] " + AMsg;

            System.Diagnostics.Trace.WriteLine(LMsg);

            // The diagnostic trace above is written either way; the file is touched only while
            // logging is enabled.
            if (FLoggingEnabled)
            {
                if (!FLogOpened && !FAlreadyTriedLog)
                {
                    // Rotates before opening. The current log becomes the Bak file, the previous
                    // Bak becomes BakOld, and any earlier BakOld is deleted, so up to three
                    // generations are kept.
                    if (File.Exists(GetLogFullPath(FBaseLogFileName)))
                    {
                        if (File.Exists(GetLogFullPath(FBaseLogFileNameBakOld)))
                        {
                            File.Delete(GetLogFullPath(FBaseLogFileNameBakOld));
                            CloseTraceLogFile();
                            File.Move(GetLogFullPath(FBaseLogFileNameBak), GetLogFullPath(FBaseLogFileNameBakOld));
                            File.Move(GetLogFullPath(FBaseLogFileName), GetLogFullPath(FBaseLogFileNameBak));
                        }
                        else
                        {
                            if (File.Exists(GetLogFullPath(FBaseLogFileNameBak)))
                            {
                                CloseTraceLogFile();
                                File.Move(GetLogFullPath(FBaseLogFileNameBak), GetLogFullPath(FBaseLogFileNameBakOld));
                                File.Move(GetLogFullPath(FBaseLogFileName), GetLogFullPath(FBaseLogFileNameBak));
                            }
                            else
                            {
                                CloseTraceLogFile();
                                File.Move(GetLogFullPath(FBaseLogFileName), GetLogFullPath(FBaseLogFileNameBak));
                            }

                        }
                    }
                    try
                    {
                        FLogFile = new FileInfo(GetLogFullPath(FBaseLogFileName));
                    }
                    catch (Exception ex)
                    {
                        string msg = ex.Message;
                        // A path that cannot name a file leaves the log closed.
                        return;
                    }
                    // Abre o arquivo e escreve informações.
                    StreamWriter sw = FLogFile.CreateText();
                    // CreateText creates or truncates the file and is closed at once, so the file
                    // exists before it is opened for writing below.
                    if (sw != null)
                        sw.Close();

                    // A new FileInfo is taken because a FileInfo keeps the state it read when it
                    // was created, and the one above predates the file.
                    FLogFile = new FileInfo(GetLogFullPath(FBaseLogFileName));
                    if (FLogFile.Exists)
                    {
                        // Marked as tried before opening, so a failed open is not retried on every
                        // message. The log stays closed until CloseTraceLogFile resets the flag.
                        FAlreadyTriedLog = true;
                        try
                        {
                            FStreamWriter = FLogFile.CreateText();
                            FLogOpened = true;
                            // A separator line with the current date and time marks where this run
                            // starts in the file.
                            FStreamWriter.WriteLine("---------------------------" + DateTime.Now.ToString() + "---------------------------");
                        }
                        catch (Exception ex)
                        {
                            string msg = ex.Message;
                        }
                    }
                }
                // Each line is flushed at once, so the file stays current even if the process ends
                // before Finalization.
                if (FLogOpened)
                {
                    FStreamWriter.WriteLine(LMsg);
                    FStreamWriter.Flush();
                }
            }
        }

        /// <summary>
        /// The level is read before the lock is taken, so messages below TRACE_NORMAL cost no
        /// locking.
        /// </summary>
        public static void Trace(string AProcName, string AMsg)
        {
            if (FTraceLevel >= TRACE_LEVEL.TRACE_NORMAL)
            {
                if (TraceLog.ThreadLock != null)
                {
                    try
                    {
                        ThreadLock.WaitOne();
                        InternalTrace(AProcName, AMsg);
                    }
                    finally
                    {
                        ThreadLock.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// SysUtils.Format runs only after the level check passes, so disabled traces skip the
        /// formatting.
        /// </summary>
        public static void Trace(string AProcName, string AFormat, params object[] theArgs)
        {
            if (FTraceLevel >= TRACE_LEVEL.TRACE_NORMAL)
            {
                if (TraceLog.ThreadLock != null)
                {
                    try
                    {
                        ThreadLock.WaitOne();
                        InternalTrace(AProcName, SysUtils.Format(AFormat, theArgs));
                    }
                    finally
                    {
                        ThreadLock.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Written only when the configured level is TRACE_DEEP or higher.
        /// </summary>
        public static void DeepTrace(string AProcName, string AMsg)
        {
            if (FTraceLevel >= TRACE_LEVEL.TRACE_DEEP)
            {
                if (TraceLog.ThreadLock != null)
                {
                    try
                    {
                        ThreadLock.WaitOne();
                        InternalTrace(AProcName, AMsg);
                    }
                    finally
                    {
                        ThreadLock.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// insere uma mensagem no arquivo de log com algumas formatações e um objeto anexado 
        /// </summary>
        /// <param name="AProcName">Nome do procedimento</param>
        /// <param name="AFormat">Formato da mensagem</param>
        /// <param name="theArgs">Objeto que vai ser adicionado junto na mensagem</param>
        public static void DeepTrace(string AProcName, string AFormat, params Object[] theArgs)
        {
            if (FTraceLevel >= TRACE_LEVEL.TRACE_DEEP)
            {
                if (TraceLog.ThreadLock != null)
                {
                    try
                    {
                        ThreadLock.WaitOne();
                        InternalTrace(AProcName, SysUtils.Format(AFormat, theArgs));
                    }
                    finally
                    {
                        ThreadLock.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// The literal DEBUGTRACE_ALL_USERS matches anyone. Otherwise the current Windows user name
        /// must equal the entry, ignoring case.
        /// </summary>
        public static bool IsValidDebugTraceUser(string AWindowsUser)
        {
            bool result = ("DEBUGTRACE_ALL_USERS" == AWindowsUser) ||
            (System.Environment.UserName.ToLower().CompareTo(AWindowsUser.ToLower()) == 0);
            return result;
        }


        /// <summary>
        /// Writes the message once if any listed entry matches, stopping at the first match, and an
        /// empty array writes nothing. No procedure name is passed, so callers put their own
        /// bracketed prefix into the message.
        /// </summary>
        public static void InternalDebugTrace(string[] WindowsUsers, string AMsg)
        {
            for (int i = 0; i < WindowsUsers.Length; i++)
            {
                if (IsValidDebugTraceUser(WindowsUsers[i]))
                {
                    InternalTrace("", AMsg);
                    return;
                }
            }
        }

        /// <summary>
        /// Gated by FDebugTracesEnabled and the user list, not by the trace level.
        /// </summary>
        public static void DebugTrace(string[] WindowsUsers, string AMsg)
        {
            if (FDebugTracesEnabled)
            {
                if (TraceLog.ThreadLock != null)
                {
                    try
                    {
                        ThreadLock.WaitOne();
                        InternalDebugTrace(WindowsUsers, AMsg);
                    }
                    finally
                    {
                        ThreadLock.ReleaseMutex();
                    }
                }
            }
        }

        public static void DebugTrace(string[] WindowsUsers, string AFormat, params object[] theArgs)
        {
            if (FDebugTracesEnabled)
            {
                if (TraceLog.ThreadLock != null)
                {
                    try
                    {
                        ThreadLock.WaitOne();
                        InternalDebugTrace(WindowsUsers, SysUtils.Format(AFormat, theArgs));
                    }
                    finally
                    {
                        ThreadLock.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Gated by FTimingTracesEnabled instead of the debug flag, but filtered through the same
        /// user check.
        /// </summary>
        public static void TimingTrace(string[] WindowsUsers, string AMsg)
        {
            if (FTimingTracesEnabled)
            {
                if (TraceLog.ThreadLock != null)
                {
                    try
                    {
                        ThreadLock.WaitOne();
                        InternalDebugTrace(WindowsUsers, AMsg);
                    }
                    finally
                    {
                        ThreadLock.ReleaseMutex();
                    }
                }
            }
        }

        public static void TimingTrace(string[] WindowsUsers, string AFormat, Object[] theArgs)
        {
            if (FTimingTracesEnabled)
            {
                if (TraceLog.ThreadLock != null)
                {
                    try
                    {
                        ThreadLock.WaitOne();
                        InternalDebugTrace(WindowsUsers, SysUtils.Format(AFormat, theArgs));
                    }
                    finally
                    {
                        ThreadLock.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Converts milliseconds to seconds for the %.3f specifier, so 1500 becomes 1.5 before
        /// formatting; the message is tagged [TIMING].
        /// </summary>
        public static void TimingTrace(string[] WindowsUsers, string AMsg, int AMilliseconds)
        {
            Object[] theArgs = { AMilliseconds / 1000.0 };
            TimingTrace(WindowsUsers, "[TIMING] " + AMsg + " %.3f s", theArgs);
        }

        /// <summary>
        /// Scans switches that start with '/' or '-', drops that first character, caps the rest at
        /// 4096 characters and compares the part before '=' with AKey, ignoring case.
        /// "-Traces=Deep" gives key Traces and value Deep, and a bare "/Traces" matches with an
        /// empty value. The first matching switch wins; the ini file is read only when none
        /// matches.
        /// </summary>
        public static bool GetCmdLineValue(string AKey, ref string AValue)
        {
            bool result = false;

            AValue = "";

            for (int i = 0; i < CommandLineArgs.Length; i++)
            {
                if (CommandLineArgs[i].Length > 0 && ((CommandLineArgs[i][0] == '/') || (CommandLineArgs[i][0] == '-')))
                {
                    string arg = CommandLineArgs[i].Substring(1, Math.Min(CommandLineArgs[i].Length - 1, 4096));
                    TStringList sl = MELRILIXStrUtils.StrTokenize(arg, '=');
                    try
                    {
                        result = (sl.Count > 0) && (AKey.ToLower().CompareTo(sl[0].ToLower()) == 0);
                        if (result)
                        {
                            if (sl.Count > 1)
                            {
                                // Splits into at most two parts, so a value that itself contains
                                // '=' stays whole: "a=b=c" yields "b=c".
                                AValue = arg.Split(new[] { '=' }, 2)[1];
                            }
                            return result;
                        }
                    }
                    finally
                    {
                        sl = null;
                    }
                }
            }

            if (!result)
                result = GetCmdLineFromIni(AKey, ref AValue);

            return result;
        }


        /// <summary>
        /// Reads TraceLog.ini from the executable's directory, section TraceLog. A missing file or
        /// key returns false with AValue empty.
        /// </summary>
        public static bool GetCmdLineFromIni(string AKey, ref string AValue)
        {
            AValue = "";
            bool result;
            TIniFile iniFile;
            string traceFile = Path.Combine(Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]) ?? "", TRACE_INI_FILE);
            if (File.Exists(traceFile))
            {
                iniFile = new TIniFile(traceFile);
                try
                {
                    result = iniFile.ValueExists("TraceLog", AKey);
                    if (result)
                    {
                        AValue = iniFile.ReadString("TraceLog", AKey, "");
                    }
                }
                finally
                {
                    iniFile.Free();
                }
            }
            else
            {
                result = false;
            }

            // Appears only at TRACE_NORMAL or above. During Initialization, the default level set
            // before the command-line readers run already admits it.
            Trace("GetCmdLineFromIni", "Result: " + result + " AValue: " + AValue);

            return result;
        }

        public static bool IsCmdLineValue(string AValue1, string AValue2)
        {
            bool result = (AValue1.ToLower().CompareTo(AValue2.ToLower()) == 0);
            return result;
        }

        /// <summary>
        /// Leaves the level at TRACE_NORMAL, since the second call overrides the first.
        /// </summary>
        public static void EnableDefaultTraces()
        {
            EnableTraces(TRACE_LEVEL.TRACE_NONE);
            EnableTraces(TRACE_LEVEL.TRACE_NORMAL);
        }

        /// <summary>
        /// Debug traces default to on and timing traces to off; the command-line readers can change
        /// either one afterwards.
        /// </summary>
        public static void EnableDefaultDebugTraces()
        {
            EnableDebugTraces(true);
        }

        public static void EnableDefaultTimingTraces()
        {
            EnableTimingTraces(false);
        }

        /// <summary>
        /// Resets the open-state flags directly, turns file logging off and points the folder at
        /// the application's startup directory. Only the TraceLogFolder switch turns logging on
        /// later.
        /// </summary>
        public static void EnableDefaultTraceLogging()
        {
            FLogOpened = false;
            FAlreadyTriedLog = false;
            EnableTraceLogging(false);
            SetTraceLogFolder(Application.StartupPath);
        }

        /// <summary>
        /// No or None selects TRACE_NONE, an empty value or Normal selects TRACE_NORMAL, and Deep
        /// selects TRACE_DEEP, all ignoring case. Any other value, or no switch at all, keeps the
        /// current level.
        /// </summary>
        public static void EnableTracesFromCommandLine()
        {
            string ACmdLineValue = "";
            if (GetCmdLineValue("Traces", ref ACmdLineValue))
            {
                if (IsCmdLineValue(ACmdLineValue, "No") || IsCmdLineValue(ACmdLineValue, "None"))
                {
                    EnableTraces(TRACE_LEVEL.TRACE_NONE);
                }
                else if (IsCmdLineValue(ACmdLineValue, "") || IsCmdLineValue(ACmdLineValue, "Normal"))
                {
                    EnableTraces(TRACE_LEVEL.TRACE_NORMAL);
                }
                else if (IsCmdLineValue(ACmdLineValue, "Deep"))
                {
                    EnableTraces(TRACE_LEVEL.TRACE_DEEP);
                }
            }
        }

        /// <summary>
        /// Prefixes all three log names with the module name, so module App gives App-TraceLog.txt,
        /// App-TraceBak.txt and App-TraceBakOld.txt. A second run would add the prefix again, so
        /// the code relies on a single call before any file is opened. If the name cannot be read,
        /// the names stay unprefixed.
        /// </summary>
        public static void SetLogFileNames()
        {
            FCallingModule = "";
            try
            {
                FCallingModule = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                // When this assembly is named "galnorix", the host process name is used instead, so
                // each application gets its own log files.
                if (FCallingModule.ToLower() == "galnorix") 
                    FCallingModule = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            }
            catch
            {
                FCallingModule = "";
            }

            if (FCallingModule != "")
            {
                FBaseLogFileName = FCallingModule + "-" + FBaseLogFileName;
                FBaseLogFileNameBak = FCallingModule + "-" + FBaseLogFileNameBak;
                FBaseLogFileNameBakOld = FCallingModule + "-" + FBaseLogFileNameBakOld;
            }
        }

        /// <summary>
        /// Only Yes or No change the flag; any other value keeps the default set by
        /// EnableDefaultDebugTraces.
        /// </summary>
        public static void EnableDebugTracesFromCommandLine()
        {
            string ACmdLineValue = "";
            if (GetCmdLineValue("DebugTraces", ref ACmdLineValue))
            {
                if (IsCmdLineValue(ACmdLineValue, "No"))
                {
                    EnableDebugTraces(false);
                }
                else if (IsCmdLineValue(ACmdLineValue, "Yes"))
                {
                    EnableDebugTraces(true);
                }
            }

            if (GetCmdLineValue("DebugTraces", ref ACmdLineValue))
            {
                if (IsCmdLineValue(ACmdLineValue, "No"))
                {
                    EnableDebugTraces(false);
                }
                else if (IsCmdLineValue(ACmdLineValue, "Yes"))
                {
                    EnableDebugTraces(true);
                }
            }

        }

        /// <summary>
        /// Only Yes or No change the flag; otherwise timing traces stay off.
        /// </summary>
        public static void EnableTimingTracesFromCommandLine()
        {
            string ACmdLineValue = "";
            if (GetCmdLineValue("TimingTraces", ref ACmdLineValue))
            {
                if (IsCmdLineValue(ACmdLineValue, "No"))
                {
                    EnableTimingTraces(false);
                }
                else if (IsCmdLineValue(ACmdLineValue, "Yes"))
                {
                    EnableTimingTraces(true);
                }
            }
        }


        /// <summary>
        /// The TraceLogFolder switch alone turns file logging on. A non-empty value replaces the
        /// startup folder, and the resulting folder is created if needed so the first message can
        /// open its file there.
        /// </summary>
        public static void EnableTraceLoggingFromCommandLine()
        {
            string ACmdLineValue = "";
            if (GetCmdLineValue("TraceLogFolder", ref ACmdLineValue))
            {
                EnableTraceLogging(true);
                if ("" != ACmdLineValue)
                {
                    SetTraceLogFolder(ACmdLineValue);
                }

                if ("" != ACmdLineValue)
                {
                    SetTraceLogFolder(ACmdLineValue);
                }

                if ("" != FLogFolder)
                {
                    System.IO.Directory.CreateDirectory(FLogFolder);
                }
            }
        }

        /// <summary>
        /// The lock is created first because every setter called here takes it. Order matters:
        /// names are prefixed before anything is logged, defaults are set before the command-line
        /// readers override them, and the startup messages come last so they reflect the final
        /// settings and open the log file when logging is on.
        /// </summary>
        public static void Initialization()
        {
            TraceLog.ThreadLock = new Mutex();

            try
            {
                ThreadLock.WaitOne();

                FFirstTickCount = Environment.TickCount;

                SetLogFileNames();

                EnableDefaultTraces();

                EnableDefaultDebugTraces();

                EnableDefaultTimingTraces();

                EnableDefaultTraceLogging();

                EnableTracesFromCommandLine();

                EnableDebugTracesFromCommandLine();

                EnableTimingTracesFromCommandLine();

                EnableTraceLoggingFromCommandLine();

                TraceLog.Trace("TraceLog.Initialization", "Starting normal traces");
                TraceLog.DeepTrace("TraceLog.Initialization", "Starting deep traces");

                string[] lUsers = { "DEBUGTRACE_ALL_USERS" };
                TraceLog.DebugTrace(lUsers, "[TraceLog.Initialization] Starting debug traces");
                TraceLog.TimingTrace(lUsers, "[TraceLog.Initialization] Starting timing traces");


                // Records the full path of the current log file.
                if (TraceLoggingEnabled())
                {
                    TraceLog.Trace("TraceLog.Initialization", "Logging traces in " + TraceLog.GetLogFullPath(FBaseLogFileName));
                }

                FunctionIndent = 0;
                // FunctionIndent and FunctionStack are reset here, inside the lock, along with the
                // other state.
                FunctionStack = new TStringList();
                FunctionStack.DelimitedText = ".";
                FunctionStack.Delimiter = '.';
            }
            finally
            {
                ThreadLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Writes the closing messages while the lock is still valid, closes the file and then
        /// clears ThreadLock. After that, every method that checks the lock does nothing, and the
        /// getters return false or an empty path.
        /// </summary>
        public static void Finalization()
        {
            try
            {
                ThreadLock.WaitOne();
                string[] lUsers = { "DEBUGTRACE_ALL_USERS" };
                TraceLog.TimingTrace(lUsers, "[TraceLog.Finalization] Ending timing traces");
                TraceLog.DebugTrace(lUsers, "[TraceLog.Finalization] Ending debug traces");

                TraceLog.DeepTrace("TraceLog.Finalization", "Ending deep traces");

                TraceLog.Trace("TraceLog.Finalization", "Ending normal traces");
                TraceLog.CloseTraceLogFile();
            }
            finally
            {
                ThreadLock.ReleaseMutex();
            }
            ThreadLock = null;
        }
    }

}
