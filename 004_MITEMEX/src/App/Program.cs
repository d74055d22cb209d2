using System;
using MITEMEX.Windows;
using System.IO;
using System.Diagnostics;

namespace MITEMEX.App {
    /// <summary>
    /// Single instance mutex name of the application
    /// </summary>
    public class AppMutexName : MutexName<AppMutexName> {
        public override string AppId() {
            // A fixed GUID keeps the single-instance mutex name the same across builds and
            // installs.
            return "{AAA61BD1-B03F-41EC-BB09-81E05CF4D14D}";
        }
        public override string AppName() {
            // Taken from the executable file name, e.g. TaxprepPlus.exe gives TaxprepPlus, so
            // renaming the file changes the mutex name.
            return Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }
    }

    /// <summary>
    /// Entry point of the program
    /// </summary>
    public class AppEntryPoint {
        /// <summary>
        /// Bootup script of the program
        /// </summary>
        /// <param name="args"></param>
        [STAThread]
        public static void Main(string[] args) {
            if (args == null) throw new ArgumentNullException(nameof(args));

            // Access Current NLog
            NLog.LogManager.GetCurrentClassLogger().Log(NLog.LogLevel.Trace, "Bootup");

            // The using block disposes the app, and with it the tray resources, if Run returns
            // normally.
            using (TPApp mApp = new TPApp()) {
                mApp.Run();
            }
        }
    }
}
