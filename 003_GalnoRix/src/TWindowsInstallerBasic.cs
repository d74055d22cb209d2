/*
 * Reads values from MSI package files, queries installed products, registers the Windows Installer
 * service and runs installs and patches through the Windows Installer COM automation object. Each
 * public static method builds a throwaway instance, calls one protected worker and logs the
 * result; the constructor turns on debug tracing and reads the Windows version and the bypass
 * flag. Product queries create the COM object, scan its Products list case-insensitively, and fall
 * back to TWindowsInstallerHelper when bypassed, when nothing is found or when an exception
 * occurs. Package queries need CreateInstallerObject and then OpenDatabase, in that order, before
 * a view can be opened.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GalnoRix {
    public class TWindowsInstallerBasic {
        /// <summary>
        /// The same value sets the builder capacity and the size passed to GetSystemDirectory, so
        /// the two stay in step.
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// Fills the buffer with the system folder path; only _RegisterWindowsInstaller_DoRegister
        /// uses it.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetSystemDirectory([Out] StringBuilder lpBuffer, uint uSize);

        /// <summary>
        /// Read once in the constructor; _ApplyPatch and _InstallProduct compare it with
        /// wsServer2003R2_64Bit to route the work to TWindowsInstallerHelper.
        /// </summary>
        protected TWindowsVersion FWindowsVersion;
        /// <summary>
        /// Null until CreateInstallerObject succeeds; every worker calls CreateInstallerObject
        /// again, which replaces any earlier object.
        /// </summary>
        private WindowsInstaller.Installer FInstaller = null;
        /// <summary>
        /// Debug tracing state as found at construction, so the finalizer can put it back after the
        /// constructor forced it on.
        /// </summary>
        private bool FDebugTracesEnabled = false;
        /// <summary>
        /// Set only by a successful OpenDatabase and read by _GetRecordFromMsi to open views.
        /// </summary>
        protected WindowsInstaller.Database Fdb = null;
        /// <summary>
        /// When true, the product workers skip the COM object and ask TWindowsInstallerHelper
        /// directly, _RegisterWindowsInstaller returns true without doing anything, and _ApplyPatch
        /// and _InstallProduct delegate to the helper.
        /// </summary>
        protected bool FByPass = false;

        public TWindowsInstallerBasic() {
            // Captured before the next line forces debug traces on; the finalizer restores this
            // value.
            FDebugTracesEnabled = TraceLog.DebugTracesEnabled();
            TraceLog.EnableDebugTraces(true);
            TraceLog.EnableTraces(TRACE_LEVEL.TRACE_NORMAL);
            TraceLog.Trace("TWindowsInstallerBasic.Create", "Begin");
            FWindowsVersion = SDKUtils.GetWindowsVersion();
            // The bypass value is fixed for the lifetime of the instance, so a change made
            // elsewhere is seen only by instances created afterwards.
            FByPass = TWindowsInstallerHelper.GetByPassValue();
            TraceLog.Trace("TWindowsInstallerBasic.Create", "FByPass=%s", new object[] { Convert.ToString(FByPass) });
        }

        /// <summary>
        /// Runs when the garbage collector collects the instance, not when a static wrapper sets
        /// its reference to null, so debug traces stay on until then.
        /// </summary>
        ~TWindowsInstallerBasic() {
            TraceLog.Trace("TWindowsInstallerBasic.Destroy", "Begin");
            Fdb = null;
            FInstaller = null;
            TraceLog.EnableDebugTraces(FDebugTracesEnabled);
        }

        /// <summary>
        /// Returns the Version column of the package's File table row whose key equals aFilename,
        /// or "" when there is no such row or any step fails.
        /// </summary>
        public static string GetExeVersionFromMsi(string aMsiFileName, string aFilename) {
            string Result;

            // Single quotes are stripped so the name cannot close the SQL literal, e.g.
            // "my'app.exe" becomes "myapp.exe"; a null name becomes "".
            string SqlValue = "SELECT Version FROM File where File='" + (aFilename ?? "").Replace("'", "") + "'";
            TWindowsInstallerBasic WindowsInstallerBasic = new TWindowsInstallerBasic();
            TraceLog.Trace("TWindowsInstallerBasic.GetExeVersionFromMsi", "aMsiFileName=%s", new string[] { aMsiFileName });
            // GetStringValueFromMsi itself calls the static GetRecordFromMsi, which builds a
            // second instance, so each call constructs two instances.
            Result = WindowsInstallerBasic.GetStringValueFromMsi(SqlValue, aMsiFileName);
            WindowsInstallerBasic = null;
            TraceLog.Trace("TWindowsInstallerBasic.GetExeVersionFromMsi", "result=%s", new string[] { Result });
            return Result;
        }

        /// <summary>
        /// Returns the first row produced by aSqlValue, or null when the package cannot be opened,
        /// the query yields no row or an exception is thrown.
        /// </summary>
        public static WindowsInstaller.Record GetRecordFromMsi(string aMsiFileName, string aSqlValue) {
            WindowsInstaller.Record Result;

            TWindowsInstallerBasic WindowsInstallerBasic = new TWindowsInstallerBasic();
            TraceLog.Trace("TWindowsInstallerBasic.GetRecordFromMsi", "aMsiFileName=%s", new string[] { aMsiFileName });
            Result = WindowsInstallerBasic._GetRecordFromMsi(aMsiFileName, aSqlValue);
            WindowsInstallerBasic = null;
            return Result;
        }

        /// <summary>
        /// Returns the package's ProductVersion property, or "" when it cannot be read.
        /// </summary>
        public static string GetWindowsInstallerPackageVersion(string aMsiFileName) {
            string Result;

            TWindowsInstallerBasic WindowsInstallerBasic = new TWindowsInstallerBasic();
            TraceLog.Trace("TWindowsInstallerBasic.GetWindowsInstallerPackageVersion", "aMsiFileName=%s", new string[] { aMsiFileName });
            Result = WindowsInstallerBasic.GetPackageVersion(aMsiFileName);
            WindowsInstallerBasic = null;
            TraceLog.Trace("TWindowsInstallerBasic.GetWindowsInstallerPackageVersion", "result=%s", new string[] { Result });
            return Result;
        }

        /// <summary>
        /// The result comes from the COM object when possible and otherwise from
        /// TWindowsInstallerHelper, as GetInstallLocation describes.
        /// </summary>
        public static string GetProductInstallLocation(string aWindowsInstallerGUID) {
            string Result;

            TWindowsInstallerBasic WindowsInstallerBasic = new TWindowsInstallerBasic();
            TraceLog.Trace("TWindowsInstallerBasic.GetProductInstallLocation", "aWindowsInstallerGUID=%s", new string[] { aWindowsInstallerGUID });
            Result = WindowsInstallerBasic.GetInstallLocation(aWindowsInstallerGUID);
            WindowsInstallerBasic = null;
            TraceLog.Trace("TWindowsInstallerBasic.GetProductInstallLocation", "result=%s", new string[] { Result });
            return Result;
        }

        public static string GetProductInstallSource(string aWindowsInstallerGUID) {
            string Result;

            TWindowsInstallerBasic WindowsInstallerBasic = new TWindowsInstallerBasic();
            TraceLog.Trace("TWindowsInstallerBasic.GetProductInstallSource", "aWindowsInstallerGUID=%s", new string[] { aWindowsInstallerGUID });
            Result = WindowsInstallerBasic.GetInstallSource(aWindowsInstallerGUID);
            WindowsInstallerBasic = null;
            TraceLog.Trace("TWindowsInstallerBasic.GetProductInstallSource", "result=%s", new string[] { Result });
            return Result;
        }

        public static string GetWindowsInstallerInstalledVersion(string aWindowsInstallerGUID) {
            string Result;

            TWindowsInstallerBasic WindowsInstallerBasic = new TWindowsInstallerBasic();
            TraceLog.Trace("TWindowsInstallerBasic.GetWindowsInstallerInstalledVersion", "aWindowsInstallerGUID=%s", new string[] { aWindowsInstallerGUID });
            Result = WindowsInstallerBasic.GetInstalledVersion(aWindowsInstallerGUID);
            WindowsInstallerBasic = null;
            TraceLog.Trace("TWindowsInstallerBasic.GetWindowsInstallerInstalledVersion", "result=%s", new string[] { Result });
            return Result;
        }

        /// <summary>
        /// True when either the COM product list or TWindowsInstallerHelper reports the product
        /// code.
        /// </summary>
        public static bool IsProductInstalled(string aWindowsInstallerGUID) {
            bool Result;

            TWindowsInstallerBasic WindowsInstallerBasic = new TWindowsInstallerBasic();
            TraceLog.Trace("TWindowsInstallerBasic.IsProductInstalled", "aWindowsInstallerGUID=%s", new string[] { aWindowsInstallerGUID });
            Result = WindowsInstallerBasic._IsProductInstalled(aWindowsInstallerGUID);
            WindowsInstallerBasic = null;
            TraceLog.Trace("TWindowsInstallerBasic.IsProductInstalled", "result=%s", new object[] { Convert.ToString(Result) });
            return Result;
        }

        /// <summary>
        /// With aFullName true the installed name must equal aProductName; with false a partial
        /// match is enough, as _GetProductNameGUID shows.
        /// </summary>
        public static string GetProductNameGUID(string aProductName, bool aFullName) {
            string Result;

            TWindowsInstallerBasic WindowsInstallerBasic = new TWindowsInstallerBasic();
            TraceLog.Trace("TWindowsInstallerBasic.GetProductNameGUID", "aProductName=%s aFullName=%s", new object[] { aProductName, Convert.ToString(aFullName) });
            Result = WindowsInstallerBasic._GetProductNameGUID(aProductName, aFullName);
            WindowsInstallerBasic = null;
            TraceLog.Trace("TWindowsInstallerBasic.GetProductNameGUID", "result=%s", new string[] { Result });
            return Result;
        }

        public static string GetProductNameGUID(string aProductName) {
            return GetProductNameGUID(aProductName, false);
        }

        /// <summary>
        /// True when the installer is usable or was registered through MsiExec.exe; see
        /// _RegisterWindowsInstaller.
        /// </summary>
        public static bool RegisterWindowsInstaller() {
            bool Result;

            TWindowsInstallerBasic WindowsInstallerBasic = new TWindowsInstallerBasic();
            TraceLog.Trace("TWindowsInstallerBasic.RegisterWindowsInstaller", "Begin");
            Result = WindowsInstallerBasic._RegisterWindowsInstaller();
            WindowsInstallerBasic = null;
            TraceLog.Trace("TWindowsInstallerBasic.RegisterWindowsInstaller", "result=%s", new object[] { Convert.ToString(Result) });
            return Result;
        }

        /// <summary>
        /// InstallType is passed through as an Int64 and cast to the installer's install-type enum
        /// only on the COM path.
        /// </summary>
        public static bool ApplyPatch(string PatchPackage, string InstallPackage, Int64 InstallType, string CommandLine) {
            bool Result;

            TWindowsInstallerBasic WindowsInstallerBasic = new TWindowsInstallerBasic();
            TraceLog.Trace("TWindowsInstallerBasic.ApplyPatch", "PatchPackage=%s", new string[] { PatchPackage });
            Result = WindowsInstallerBasic._ApplyPatch(PatchPackage, InstallPackage, InstallType, CommandLine);
            WindowsInstallerBasic = null;
            TraceLog.Trace("TWindowsInstallerBasic.ApplyPatch", "result=%s", new object[] { Convert.ToString(Result) });
            return Result;
        }

        /// <summary>
        /// Exceptions from the worker are rethrown to the caller after being traced, so failure may
        /// surface as an exception rather than false.
        /// </summary>
        public static bool InstallProduct(string PackagePath, string PropertyValues) {
            bool Result;

            TWindowsInstallerBasic WindowsInstallerBasic = new TWindowsInstallerBasic();
            TraceLog.Trace("TWindowsInstallerBasic.InstallProduct", "PackagePath=%s PropertyValues=%s", new string[] { PackagePath, PropertyValues });
            Result = WindowsInstallerBasic._InstallProduct(PackagePath, PropertyValues);
            WindowsInstallerBasic = null;
            TraceLog.Trace("TWindowsInstallerBasic.InstallProduct", "result=%s", new object[] { Convert.ToString(Result) });
            return Result;
        }

        /// <summary>
        /// Writes the Windows Installer log into the user's temp folder under aLogFilename, passing
        /// the mode string as it stands; the Debug.Assert check runs only in builds with DEBUG
        /// defined.
        /// </summary>
        public static void EnableMsiLog(WindowsInstaller.Installer aWindowsInstaller, string aLogFilename) {
            System.Diagnostics.Debug.Assert(aWindowsInstaller != null);
            string TempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), aLogFilename);
            aWindowsInstaller.EnableLog("voicewarmup", TempPath);
        }

        /// <summary>
        /// Uses the default log name, so successive installs and patches write to the same temp
        /// file.
        /// </summary>
        public static void EnableMsiLog(WindowsInstaller.Installer aWindowsInstaller) {
            EnableMsiLog(aWindowsInstaller, "cchinstall.log");
        }

        /// <summary>
        /// Creates the COM object from the GUID of the interop Installer type; on failure the
        /// exception is traced, FInstaller keeps its previous value and false is returned.
        /// </summary>
        protected bool CreateInstallerObject() {
            bool Result;
            bool IsOk = true;
            try {
                Type TypeObject = Type.GetTypeFromCLSID(typeof(WindowsInstaller.Installer).GUID);
                FInstaller = (WindowsInstaller.Installer)Activator.CreateInstance(TypeObject);
            } catch (Exception e) {
                IsOk = false;
                TraceLog.Trace("TWindowsInstallerBasic.CreateInstallerObject", "Exception: %s", new string[] { e.Message });
            }
            Result = IsOk;
            TraceLog.Trace("TWindowsInstallerBasic.CreateInstallerObject", "Result=%s", new object[] { Convert.ToString(Result) });
            return Result;
        }

        /// <summary>
        /// FInstaller must already be set: the Version read below is outside the try block, so a
        /// null FInstaller throws to the caller instead of returning false.
        /// </summary>
        protected bool OpenDatabase(string aMsiFileName, uint aOpenMode) {
            TraceLog.Trace("TWindowsInstallerBasic.OpenDatabase", "aMsiFileName=%s", new string[] { aMsiFileName });
            bool Result;
            bool IsOk = true;
            string Version = FInstaller.Version;
            try {
                // Fdb is replaced only when the open succeeds; on failure it keeps its previous
                // value.
                Fdb = FInstaller.OpenDatabase(aMsiFileName, (int)aOpenMode);
            } catch (Exception e) {
                IsOk = false;
                TraceLog.Trace("TWindowsInstallerBasic.OpenDatabase", "Exception: %s", new string[] { e.Message });
            }
            Result = IsOk;
            TraceLog.Trace("TWindowsInstallerBasic.OpenDatabase", "Result=%s", new object[] { Convert.ToString(Result) });
            return Result;
        }

        protected bool OpenDatabase(string aMsiFileName) {
            // Mode 0 is the Windows Installer read-only open mode, so queries through this
            // overload never change the package.
            return OpenDatabase(aMsiFileName, 0);
        }

        /// <summary>
        /// Gets the record through the static GetRecordFromMsi, which works on a fresh instance and
        /// leaves this instance's FInstaller and Fdb unchanged.
        /// </summary>
        protected string GetStringValueFromMsi(string aSqlValue, string aMsiFileName) {
            TraceLog.Trace("TWindowsInstallerBasic.GetStringValueFromMsi", "aMsiFileName=%s", new string[] { aMsiFileName });
            string Result = "";
            try {
                WindowsInstaller.Record MsiRecord = GetRecordFromMsi(aMsiFileName, aSqlValue);
                if (MsiRecord != null) {
                    // Record fields are numbered from 1, so field 1 is the first selected column,
                    // here the single value the query asks for.
                    Result = MsiRecord.StringData[1];
                }
            } catch (Exception e) {
                TraceLog.Trace("TWindowsInstallerBasic.GetStringValueFromMsi", "Exception: %s", new string[] { e.Message });
            }
            TraceLog.Trace("TWindowsInstallerBasic.GetStringValueFromMsi", "result = %s", new string[] { Result });
            return Result;
        }

        protected string GetPackageVersion(string aMsiFileName) {
            TraceLog.Trace("TWindowsInstallerBasic.GetPackageVersion", "aMsiFileName=%s", new string[] { aMsiFileName });
            string Result;
            // The Property table holds name/value pairs; this selects the value stored under
            // ProductVersion.
            string SqlValue = "SELECT Value FROM Property where Property = 'ProductVersion'";
            Result = GetStringValueFromMsi(SqlValue, aMsiFileName);
            TraceLog.Trace("TWindowsInstallerBasic.GetPackageVersion", "result=%s", new string[] { Result });
            return Result;
        }

        /// <summary>
        /// Same query and quote stripping as GetExeVersionFromMsi, but it runs on this instance
        /// instead of building a new one first.
        /// </summary>
        protected string GetFileVersionFromMsi(string aMsiFileName, string aFilename) {
            TraceLog.Trace("TWindowsInstallerBasic.GetFileVersionFromMsi", "aMsiFileName=%s", new string[] { aMsiFileName });
            string Result;
            string SqlValue = "SELECT Version FROM File where File='" + (aFilename ?? "").Replace("'", "") + "'";
            Result = GetStringValueFromMsi(SqlValue, aMsiFileName);
            TraceLog.Trace("TWindowsInstallerBasic.GetFileVersionFromMsi", "result=%s", new string[] { Result });
            return Result;
        }

        /// <summary>
        /// Returns the InstallLocation product property, or the helper's answer when the COM path
        /// yields "".
        /// </summary>
        protected string GetInstallLocation(string aWindowsInstallerGUID) {
            string Result = "";
            try {
                if (!FByPass) {
                    if (CreateInstallerObject()) {
                        for (int it = 0; it <= FInstaller.Products.Count - 1; it++) {
                            // Both sides are uppercased so product codes that differ only in
                            // letter case match, e.g. "{ab12...}" equals "{AB12...}"; a null GUID
                            // throws here and is handled by the catch.
                            if (aWindowsInstallerGUID.ToUpper() == FInstaller.Products[it].ToUpper()) {
                                string ProductName = FInstaller.Products[it];
                                // ProductInfo is indexed with the spelling from the Products list
                                // rather than the caller's spelling.
                                Result = FInstaller.ProductInfo[ProductName, "InstallLocation"];
                                break;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                // Reset so that any exception, even one raised after a value was read, leads to
                // the helper fallback below.
                Result = "";
                TraceLog.Trace("TWindowsInstallerBasic.GetInstallLocation", "Exception: %s", new string[] { e.Message });
            }
            // Reached with "" when bypassed, when the COM object cannot be created, when no
            // product matches, after an exception, or when the product exists but the property is
            // empty.
            if (Result == "") {
                Result = TWindowsInstallerHelper.GetProductInstallLocation(aWindowsInstallerGUID);
            }
            TraceLog.Trace("TWindowsInstallerBasic.GetInstallLocation", "result=%s", new string[] { Result });
            return Result;
        }

        /// <summary>
        /// Same pattern as GetInstallLocation, but it reads the InstallSource property and falls
        /// back to the helper's GetProductInstallSource.
        /// </summary>
        protected string GetInstallSource(string aWindowsInstallerGUID) {
            string Result = "";
            try {
                if (!FByPass) {
                    if (CreateInstallerObject()) {
                        for (int it = 0; it <= FInstaller.Products.Count - 1; it++) {
                            if (aWindowsInstallerGUID.ToUpper() == FInstaller.Products[it].ToUpper()) {
                                Result = FInstaller.ProductInfo[FInstaller.Products[it], "InstallSource"];
                                break;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Result = "";
                TraceLog.Trace("TWindowsInstallerBasic.GetInstallSource", "Exception: %s", new string[] { e.Message });
            }
            if (Result == "") {
                Result = TWindowsInstallerHelper.GetProductInstallSource(aWindowsInstallerGUID);
            }
            TraceLog.Trace("TWindowsInstallerBasic.GetInstallSource", "result=%s", new string[] { Result });
            return Result;
        }

        /// <summary>
        /// Same pattern, reading the VersionString property; a product found with an empty version
        /// still goes to the helper.
        /// </summary>
        protected string GetInstalledVersion(string aWindowsInstallerGUID) {
            string Result = "";
            try {
                if (!FByPass) {
                    if (CreateInstallerObject()) {
                        for (int it = 0; it <= FInstaller.Products.Count - 1; it++) {
                            if (aWindowsInstallerGUID.ToUpper() == FInstaller.Products[it].ToUpper()) {
                                Result = FInstaller.ProductInfo[FInstaller.Products[it], "VersionString"];
                                break;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Result = "";
                TraceLog.Trace("TWindowsInstallerBasic.GetInstalledVersion", "Exception: %s", new string[] { e.Message });
            }
            if (Result == "") {
                Result = TWindowsInstallerHelper.GetInstalledVersion(aWindowsInstallerGUID);
            }
            TraceLog.Trace("TWindowsInstallerBasic.GetInstalledVersion", "result=%s", new string[] { Result });
            return Result;
        }

        protected bool _IsProductInstalled(string aWindowsInstallerGUID) {
            bool Result = false;
            try {
                if (!FByPass) {
                    if (CreateInstallerObject()) {
                        for (int it = 0; it <= FInstaller.Products.Count - 1; it++) {                            
                            // Every product code checked is traced, so the log lists installed
                            // products up to the match.
                            TraceLog.Trace("TWindowsInstallerBasic._IsProductInstalled", "FInstaller.Products[it]=%s", new object[] { FInstaller.Products[it] });
                            if (aWindowsInstallerGUID.ToUpper() == FInstaller.Products[it].ToUpper()) {
                                Result = true;
                                break;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Result = false;
                TraceLog.Trace("TWindowsInstallerBasic.IsProductInstalled", "Exception: %s", new string[] { e.Message });
            }
            // A true answer from the COM list is final; only false, including false after an
            // exception, asks the helper.
            if (!Result) {
                Result = TWindowsInstallerHelper.IsProductInstalled(aWindowsInstallerGUID);
            }
            TraceLog.Trace("TWindowsInstallerBasic._IsProductInstalled", "result=%s", new object[] { Convert.ToString(Result) });
            return Result;
        }

        /// <summary>
        /// Finds the product code whose ProductName property matches aProductName, returning the
        /// first match in Products order.
        /// </summary>
        protected string _GetProductNameGUID(string aProductName, bool aFullName) {
            string Result = "";
            int it;
            bool Found = false;
            try {
                if (!FByPass) {
                    if (CreateInstallerObject()) {
                        for (it = 0; it <= FInstaller.Products.Count - 1; it++) {
                            string ProductName = FInstaller.Products[it];
                            // Product names are compared in upper case, so the match ignores
                            // letter case.
                            String InstalledName = FInstaller.ProductInfo[ProductName, "ProductName"].ToUpper();
                            // The parameter itself is uppercased, so when the loop ran at least
                            // once the helper fallback below receives the uppercased name.
                            aProductName = aProductName.ToUpper();
                            if (aFullName) {
                                Found = InstalledName == aProductName;
                            } else {
                                // Partial mode tests whether the installed name occurs inside the
                                // given name, not the reverse: given "FOO TOOL 2", an installed
                                // "FOO TOOL" matches; an installed name of "" matches any input.
                                Found = aProductName.IndexOf(InstalledName) >= 0;
                            }

                            if (Found) {
                                Result = ProductName;
                                break;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                // Forces the helper fallback, because Result is assigned only together with a
                // match.
                Found = false;
                TraceLog.Trace("TWindowsInstallerBasic._GetProductNameGUID", "Exception: %s", new string[] { e.Message });
            }
            if (!Found) {
                Result = TWindowsInstallerHelper.GetGuidByProductName(aProductName, aFullName);
            }
            TraceLog.Trace("TWindowsInstallerBasic._GetProductNameGUID", "result=%s", new string[] { Result });
            return Result;
        }

        protected string _GetProductNameGUID(string aProductName) {
            return _GetProductNameGUID(aProductName, false);
        }

        /// <summary>
        /// Registers the installer by running MsiExec.exe /regserver from the system folder;
        /// returns false without running anything when the executable is absent.
        /// </summary>
        public bool _RegisterWindowsInstaller_DoRegister() {
            bool Result = false;
            StringBuilder path = new StringBuilder(MAX_PATH);
            GetSystemDirectory(path, MAX_PATH);
            string WindowsFolder = path.ToString();
            TraceLog.Trace("TWindowsInstallerBasic._RegisterWindowsInstaller", "Sytem Folder: " + WindowsFolder);
            if (System.IO.File.Exists(System.IO.Path.Combine(WindowsFolder, "MsiExec.exe"))) {
                // The switch is joined as part of the last path segment, giving a command such as
                // C:\Windows\system32\MsiExec.exe /regserver.
                String CommandLine = System.IO.Path.Combine(WindowsFolder, "MsiExec.exe /regserver");
                ProcessUtils.MELRILIXRun(CommandLine, true);
                // The result shows only that MsiExec.exe was found and the command was handed to
                // MELRILIXRun.
                Result = true;
            }
            return Result;
        }


        /// <summary>
        /// Starts at true, so the result stays true when bypassed or when the COM object can be
        /// created; registration is attempted only when creation fails.
        /// </summary>
        protected bool _RegisterWindowsInstaller() {
            bool Result = true;
            try {
                if (!FByPass) {
                    if (!CreateInstallerObject()) {
                        Result = _RegisterWindowsInstaller_DoRegister();                        
                    }
                }
            } catch (Exception e) {
                TraceLog.Trace("TWindowsInstallerBasic._RegisterWindowsInstaller", "Exception: %s", new string[] { e.Message });
                // After an exception, registration is tried once more. The exception is rethrown
                // only if that attempt also fails and MELRILIXShouldReRaise agrees.
                Result = _RegisterWindowsInstaller_DoRegister();
                if (!Result) {
                    if (MELRILIXException.MELRILIXShouldReRaise(e)) {
                        throw e;
                    }
                }
            }
            TraceLog.Trace("TWindowsInstallerBasic._RegisterWindowsInstaller", "result=%s", new object[] { Convert.ToString(Result) });
            return Result;
        }

        protected bool _ApplyPatch(string PatchPackage, string InstallPackage, Int64 InstallType, string CommandLine) {
            TraceLog.Trace("TWindowsInstallerBasic._ApplyPatch", "PatchPackage=%s InstallPackage=%s", new string[] { PatchPackage, InstallPackage });
            bool Result = false;
            try {
                // The COM path is used unless the bypass flag is set or the machine is
                // wsServer2003R2_64Bit; in either of those cases the helper applies the patch.
                if ((!FByPass) && (FWindowsVersion != TWindowsVersion.wsServer2003R2_64Bit)) {
                    if (CreateInstallerObject()) {
                        // Logging is switched on for this installer object before the patch runs,
                        // so the patch writes to the default temp log.
                        EnableMsiLog(FInstaller);
                        FInstaller.ApplyPatch(PatchPackage, InstallPackage, (WindowsInstaller.MsiInstallType)InstallType, CommandLine);
                        // Reaching this line means ApplyPatch returned without throwing; if the
                        // COM object cannot be created, the result stays false.
                        Result = true;
                    }
                } else {
                    Result = TWindowsInstallerHelper.ApplyPatch(PatchPackage, InstallPackage, InstallType, CommandLine);
                }
            } catch (Exception e) {
                TraceLog.Trace("TWindowsInstallerBasic._ApplyPatch", "Exception: %s", new string[] { e.Message });
                // Unlike the query workers, install and patch errors are traced and then rethrown,
                // so callers see the exception.
                throw e;
            }
            TraceLog.Trace("TWindowsInstallerBasic._ApplyPatch", "result=%s", new object[] { Convert.ToString(Result) });
            return Result;
        }

        protected bool _InstallProduct(string PackagePath, string PropertyValues) {
            TraceLog.Trace("TWindowsInstallerBasic._InstallProduct", "PatchPackage=%s PropertyValues=%s", new string[] { PackagePath, PropertyValues });
            bool Result = false;
            try {
                // Uses the same routing rule as _ApplyPatch: bypass or wsServer2003R2_64Bit sends
                // the install to the helper.
                if ((!FByPass) && (FWindowsVersion != TWindowsVersion.wsServer2003R2_64Bit)) {
                    if (CreateInstallerObject()) {
                        EnableMsiLog(FInstaller);
                        // PropertyValues is passed through unchanged as the install command line.
                        FInstaller.InstallProduct(PackagePath, PropertyValues);
                        Result = true;
                    }
                } else {
                    Result = TWindowsInstallerHelper.InstallProduct(PackagePath, PropertyValues);
                }
            } catch (Exception e) {
                TraceLog.Trace("TWindowsInstallerBasic._InstallProduct", "Exception: %s", new string[] { e.Message });
                throw e;
            }
            TraceLog.Trace("TWindowsInstallerBasic._InstallProduct", "result=%s", new object[] { Convert.ToString(Result) });
            return Result;
        }

        /// <summary>
        /// Runs aSqlValue against the package opened read-only and returns its first row; every
        /// failure is traced and yields null.
        /// </summary>
        protected WindowsInstaller.Record _GetRecordFromMsi(string aMsiFileName, string aSqlValue) {
            WindowsInstaller.Record Result;
            WindowsInstaller.View mView = null;

            TraceLog.Trace("TWindowsInstallerBasic._GetRecordFromMsi", "aMsiFileName=%s", new string[] { aMsiFileName });
            Result = null;
            try {
                // The short-circuit order matters: OpenDatabase reads FInstaller, so it runs only
                // after CreateInstallerObject has succeeded.
                if (CreateInstallerObject() && OpenDatabase(aMsiFileName)) {
                    TraceLog.Trace("TWindowsInstallerBasic._GetRecordFromMsi", "Before OpenView aSqlValue=%s", new string[] { aSqlValue });
                    mView = (WindowsInstaller.View)Fdb.OpenView(aSqlValue);
                    // Null means the query has no parameter record.
                    mView.Execute(null);
                    // Only the first row is fetched; a query with no rows gives a null record,
                    // which GetStringValueFromMsi turns into "".
                    WindowsInstaller.Record mRecord = mView.Fetch();
                    Result = mRecord;
                } else {
                    TraceLog.Trace("TWindowsInstallerBasic._GetRecordFromMsi", "Error CreateInstallerObject or OpenDatabase");
                }
            } catch (Exception e) {
                TraceLog.Trace("TWindowsInstallerBasic._GetRecordFromMsi", "Exception: %s", new string[] { e.Message });
            } finally {
                // The view is closed on every path, including after an exception, once it has been
                // opened.
                if (mView != null) {
                    mView.Close();
                }
            }
            return Result;
        }
    }
}
