/*
 * Manages one add-in, identified by a lowercased namespace with any environment suffix removed,
 * and keeps its version, product GUID, environment and network flag as string values in a per-user
 * registry key under one of two roots. It also drives a download, uninstall and install cycle
 * against a blob container named "bin". The constructor picks the registry root and environment.
 * Load then checks that against the product installation record and sets InstallationState.
 * CheckAndDoUpdate compares the result with the published version.txt and, on a difference,
 * downloads and MD5-checks the installer, uninstalls, installs silently and re-reads the registry.
 * Read and Save are the only registry accessors behind the properties, and RegKeyRoot decides
 * where they look. Every step blocks, using short sleeps and process waits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using Azure.Storage.Blobs;
using Microsoft.Win32;
using Newtonsoft.Json;
using Vanara.PInvoke;
using MITEMEX.App;
using MITEMEX.Azure;
using MITEMEX.Data;
using MITEMEX.Localization.Service;
using MITEMEX.Net;
using MITEMEX.Taxprep;
using MITEMEX.Utilities.Logging;
using LogLevel = NLog.LogLevel;
using LogManager = NLog.LogManager;

namespace MITEMEX.ViewModels
{
    /// <summary>
    /// One instance per add-in namespace. Equality and hashing use NameSpace only, so two instances
    /// for the same add-in compare equal whatever their installation state.
    /// </summary>
    public class AppViewModel : ObservableObject
    {
        /// <summary>
        /// Checked only after the update branch of CheckAndDoUpdate was not taken. It then
        /// uninstalls without waiting for the uninstaller process to exit.
        /// </summary>
        public bool ForceUninstall { get; set; } = false;

        /// <summary>
        /// Static, so it is shared by every instance. It caches the answer to the debug prompt in
        /// Load, so the message box appears at most once per process, and only while a debugger is
        /// attached.
        /// </summary>
        private static bool? DebugInstanceUpdatable;
        /// <summary>
        /// Milliseconds slept after most state changes and after each progress event, which spaces
        /// out the notifications raised by the property setters.
        /// </summary>
        private const Int32 csWaitTime = 100;

        private const String csInstalledAddinRoot = @"Software\Solritia Dalnovik\";
        private const String csAltInstalledAddinRoot = @"Software\MELRILIX\";
        private const String csInstalledAddinsKeys = @"Addins\";
        /// <summary>
        /// Format template appended to a root: {0} is a product subkey or supported version and {1}
        /// is the namespace, so version "V" and namespace "foo" give root + "V\Addins\foo".
        /// </summary>
        private const String csInstalledProductAddinsKeys = @"{0}\Addins\{1}";

        /// <summary>
        /// Set for the instance created with isMasterApp true. It changes the registry migration in
        /// the constructor, the environment defaults, the running-from-install-folder test in Load,
        /// and skips the not-in-store rule in GetServerInstallerVersion.
        /// </summary>
        private readonly bool m_IsMasterApp;

        /// <summary>
        /// When null, UpdateSupportedVersions does nothing. Each entry's RegKeyRoot + Version names
        /// a machine-wide key that must exist before a per-user add-in key is registered for it.
        /// </summary>
        public Collection<SupportedVersion> SupportedVersions { get; set; } = null;

        #region Constructors
        /// <summary>
        /// Throws ArgumentException for a null or blank namespace. Otherwise it chooses RegKeyRoot
        /// from whichever root holds a real ProductVersion, with the alternate root winning when
        /// both do, and then resolves Environment. Version.Parse exceptions from a malformed
        /// registry value propagate out of the constructor.
        /// </summary>
        public AppViewModel(String nameSpace, Boolean isMasterApp = false)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Building AppViewModel for nameSpace : {nameSpace}, isMasterApp : {isMasterApp}");
            // Lowercased before validation. A null argument stays null here and is rejected by the
            // whitespace check just below.
            nameSpace = nameSpace?.ToLower(LocalizationHelper.GetCurrentCulture());
            m_IsMasterApp = isMasterApp;
            if (String.IsNullOrWhiteSpace(nameSpace))
                throw new ArgumentException(Localization.BaseInstantUpdateAppResource.NameSpaceNullError);

            NameSpace = nameSpace;
            // Strips a trailing environment suffix, so "foo.dev" is stored as "foo". The local
            // nameSpace keeps the suffix and is what GetEnv receives at the end of the
            // constructor.
            NameSpace = RemoveEnvFromNameSpace();

            String lEnv = "";
            RegistryKey lkey;

            // Master app only: the primary root is assumed first. An existing alternate-root entry
            // then has its Environment value removed and gets placeholder values.
            if (isMasterApp)
            {
                RegKeyRoot = csInstalledAddinRoot;
                if (Registry.CurrentUser.OpenSubKey($@"{csAltInstalledAddinRoot}Addins\{NameSpace}") != null)
                {
                    Thread.Sleep(5000);
                    Registry.CurrentUser.DeleteSubKey($@"{csAltInstalledAddinRoot}Addins\{NameSpace}\Environment", false);

                    RegistryKey r = Registry.CurrentUser.CreateSubKey($@"{csAltInstalledAddinRoot}Addins\{nameSpace}");
                    r.SetValue("ProductKey", Guid.Empty, RegistryValueKind.String);
                    r.SetValue("ProductVersion", new Version(0, 0, 0, 0), RegistryValueKind.String);
                    r.Dispose();
                }
            }

            // The primary root is chosen only when its key has a ProductVersion. Its Environment
            // value is kept in lEnv, which GetEnv uses as a fallback only when no root is set.
            lkey = Registry.CurrentUser.OpenSubKey($@"{csInstalledAddinRoot}Addins\{NameSpace}");
            if (lkey != null)
            {
                var lVersion = lkey.GetValue("ProductVersion");
                if (lVersion != null)
                {
                    RegKeyRoot = csInstalledAddinRoot;
                    var lEnv1 = lkey.GetValue("Environment");
                    if (lEnv1 != null)
                        lEnv = lEnv1.ToString();
                }
                lkey.Close();
                lkey.Dispose();
            }

            // Checked after the primary root, so a real version here overrides the choice made
            // above.
            lkey = Registry.CurrentUser.OpenSubKey($@"{csAltInstalledAddinRoot}Addins\{NameSpace}", RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (lkey != null)
            {
                var lVersion = lkey.GetValue("ProductVersion");
                if (lVersion != null)
                {
                    Version lV = Version.Parse((String)lVersion);
                    if (lV.ToString() != new Version(0, 0, 0, 0).ToString())
                        RegKeyRoot = csAltInstalledAddinRoot;
                }
                lkey.Close();
                lkey.Dispose();
            }

            // Passes the unstripped namespace, so a ".qc" style suffix can still decide the
            // environment.
            Environment = GetEnv(nameSpace, lEnv);

            // The state stays unknown until Load runs.
            m_InstallationState = AppInstallState.eUnknow;
            m_InstallLocation = String.Empty;
        }

        /// <summary>
        /// Precedence: a stored Environment value, then the master app or one fixed namespace (host
        /// version type, else "prod"), then the namespace suffix, then a registry value limited to
        /// dev, stg, prod or qc. Anything else becomes "prod". For example, a stored "Stg" is
        /// returned as "Stg" by the first step. A registry fallback of "Test" yields "prod".
        /// </summary>
        private String GetEnv(String nameSpace, String regEnv = null)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Getting environment for nameSpace : {nameSpace} in AppViewModel.cs");
            // Read returns String.Empty when RegKeyRoot is empty or the key is missing, and null
            // when the value is missing, so both cases fall through.
            String env = Read("Environment");
            if (!String.IsNullOrEmpty(env))
            {
                return env;
            }
            else if (m_IsMasterApp || nameSpace.Equals("taxprepplus", StringComparison.OrdinalIgnoreCase))
            {
                if (TPApp.Instance != null)
                    return TPApp.Instance.VersionType;
                else
                    return "prod";
            }
            else if (nameSpace.EndsWith(".dev", StringComparison.CurrentCulture))
            {
                return "dev";
            }
            else if (nameSpace.EndsWith(".qc", StringComparison.CurrentCulture))
            {
                return "qc";
            }
            else if (nameSpace.EndsWith(".stg", StringComparison.CurrentCulture))
            {
                return "stg";
            }
            else if (nameSpace.EndsWith(".local", StringComparison.CurrentCulture))
            {
                return "local";
            }
            else
            {

                // Reached only when Read gave nothing. The key is re-read using the given
                // nameSpace, which may still carry its suffix.
                if (!String.IsNullOrEmpty(RegKeyRoot))
                {
                    var lKey = Registry.CurrentUser.OpenSubKey($@"{RegKeyRoot}{csInstalledAddinsKeys}{nameSpace}");
                    if (lKey != null)
                    {
                        String lEnv = (String)lKey.GetValue("Environment");
                        lKey.Close();
                        lKey.Dispose();
                        if (!String.IsNullOrEmpty(lEnv))
                        {
                            // Accepted only if the lowercased name is one of the four; "Dev" comes
                            // back as "dev". A value of "local" is not accepted here and falls to
                            // "prod".
                            switch (lEnv.ToLower(LocalizationHelper.GetCurrentCulture()))
                            {
                                case "dev":
                                case "stg":
                                case "prod":
                                case "qc":
                                    return lEnv.ToLower(LocalizationHelper.GetCurrentCulture());
                            }
                        }
                    }
                }
                else if (!String.IsNullOrEmpty(regEnv))
                {
                    switch (regEnv.ToLower(LocalizationHelper.GetCurrentCulture()))
                    {
                        case "dev":
                        case "stg":
                        case "prod":
                        case "qc":
                            return regEnv.ToLower(LocalizationHelper.GetCurrentCulture());
                    }
                }
                return "prod";
            }
        }
        #endregion
        #region Public Properties
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public Exception LastError { get; protected set; }

        private AppInstallState m_InstallationState;
        /// <summary>
        /// The setter goes through UpdateIfDifferent. GetServerInstallerVersion writes the backing
        /// field directly instead.
        /// </summary>
        public AppInstallState InstallationState { get { return m_InstallationState; } set { UpdateIfDifferent(ref m_InstallationState, value); } }

        public String NameSpace { get; protected set; }
        public String NameSpaceToLower()
        {
            // Lowercases with the current culture. Blob paths in this class use this form.
            return NameSpace.ToLower(LocalizationHelper.GetCurrentCulture());
        }
        /// <summary>
        /// Appended directly to InstallLocation to form the Filename value of each
        /// supported-version registration.
        /// </summary>
        public String Loader { get; set; }
        /// <summary>
        /// Empty means no persistence: Read returns String.Empty and Save writes nothing.
        /// UnInstallApp clears it on success, and InstallApp sets it again.
        /// </summary>
        public String RegKeyRoot { get; set; }

        private String m_InstallLocation;
        public String InstallLocation { get { return m_InstallLocation; } protected set { UpdateIfDifferent(ref m_InstallLocation, value); } }

        private Guid m_ProductID = Guid.Empty;
        /// <summary>
        /// The value is persisted as ProductKey, in the default hyphenated GUID format, only when
        /// it actually changes.
        /// </summary>
        public Guid ProductID
        {
            get { return m_ProductID; }
            set
            {
                if (UpdateIfDifferent(ref m_ProductID, value))
                {
                    Save("ProductKey", m_ProductID.ToString());
                }
            }
        }
        /// <summary>
        /// The "B" format wraps the GUID in braces. The upper-cased form is what Load passes to
        /// ProductInstallation.
        /// </summary>
        private String ProductIDToString(Boolean toUpper)
        {
            var lID = ProductID.ToString("B", LocalizationHelper.GetCurrentCulture());
            if (toUpper)
                lID = lID.ToUpper(LocalizationHelper.GetCurrentCulture());
            return lID;
        }

        private Version m_Version;
        /// <summary>
        /// Compared by string, so a null or equal version causes no write. A change is saved as
        /// ProductVersion and raises a notification. Internal code that must not persist writes
        /// m_Version directly.
        /// </summary>
        public Version Version
        {
            get { return m_Version; }
            set
            {
                if (m_Version?.ToString() != value?.ToString())
                {
                    m_Version = value;
                    Save("ProductVersion", m_Version?.ToString());
                    OnPropertyChanged();
                }
            }
        }

        private String m_Environment;
        public String Environment
        {
            get
            {
                // Read once from the registry when first needed, then cached.
                return m_Environment ?? (m_Environment = Read("Environment"));
            }
            set
            {
                if (UpdateIfDifferent(ref m_Environment, value))
                {
                    // Stored with its first letter capitalized: "dev" is saved as "Dev". An empty
                    // or one-character value is saved unchanged.
                    if (m_Environment.Length > 1)
                        Save("Environment", m_Environment.Substring(0, 1).ToUpper(LocalizationHelper.GetCurrentCulture()) + m_Environment.Substring(1));
                    else
                        Save("Environment", m_Environment);
                }
            }
        }
        private bool? m_NetworkVersion;

        /// <summary>
        /// Cached after the first read. Only a stored "1" means true, so a missing or empty value
        /// reads as false. The setter persists "1" or "0".
        /// </summary>
        public Boolean NetworkVersion
        {
            get
            {
                if (!m_NetworkVersion.HasValue)
                    m_NetworkVersion = Read("NetworkVersion") == "1";
                return m_NetworkVersion.Value;
            }
            set
            {
                if (UpdateIfDifferent(ref m_NetworkVersion, value))
                {
                    Save("NetworkVersion", m_NetworkVersion.Value ? "1" : "0");
                }
            }
        }
        private Int32 m_DownloadProgress;
        private Int64 m_DownloadBytes;
        private Int64 m_DonwloadTotalBytes;
        /// <summary>
        /// Set by the progress handler and reset to 0 after each successful download.
        /// </summary>
        public Int32 DownloadProgress { get { return m_DownloadProgress; } set { UpdateIfDifferent(ref m_DownloadProgress, value); } }
        public Int64 DownloadBytes { get { return m_DownloadBytes; } set { UpdateIfDifferent(ref m_DownloadBytes, value); } }
        public Int64 DonwloadTotalBytes { get { return m_DonwloadTotalBytes; } set { UpdateIfDifferent(ref m_DonwloadTotalBytes, value); } }

        #endregion
        #region Public static methods

        /// <summary>
        /// Take any path and return the physical computer drive path of the supplied path.
        /// </summary>
        /// <param name="path">The path to convert to a fully resolved path.</param>
        /// <returns></returns>
        public static String GetRealPath(String path)
        {
            // An input path that does not exist is returned unchanged. Otherwise a handle with
            // zero access rights is opened, and FILE_FLAG_BACKUP_SEMANTICS lets a directory be
            // opened as well. The normalized final path is then read into a 512-character buffer.
            if (!Directory.Exists(path) && !System.IO.File.Exists(path))
            {
                return path;
            }
            using (Kernel32.SafeHFILE directoryHandle = Kernel32.CreateFile(path, 0, FileShare.Write, null, FileMode.Open, FileFlagsAndAttributes.FILE_FLAG_BACKUP_SEMANTICS, null))
            {
                // If the handle cannot be opened, the caller gets the input path back rather than
                // an exception.
                if (directoryHandle.IsInvalid)
                {
                    return path;
                }
                StringBuilder result = new StringBuilder(512);
                var chars = (Int32)Kernel32.GetFinalPathNameByHandle(directoryHandle, result, (UInt32)result.Capacity, Kernel32.FinalPathNameOptions.FILE_NAME_NORMALIZED);
                if (chars < 0)
                {
                    return path;
                }

                // The string returned by GetFinalPathNameByHandle uses the Windows XP+ format that starts with
                // "\\?\". See http://msdn.microsoft.com/en-us/library/windows/desktop/aa364962.aspx .
                if (result.Length >= 4 && result[0] == '\\' && result[1] == '\\' && result[2] == '?' && result[3] == '\\')
                {
                    // Drops the four-character prefix, so "\\?\C:\Apps\X" becomes "C:\Apps\X".
                    return result.ToString().Substring(4);
                }
                else
                {
                    return result.ToString();
                }
            }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Resets version and product to their zero values, reloads them from the registry, and
        /// asks ProductInstallation whether that product is installed. InstallationState is set to
        /// eLocal, eNotInstalled or eInstalled from the answer and from where the master app runs.
        /// With install set, placeholder values are written afterwards.
        /// </summary>
        public void Load(Boolean install = false)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Loading nameSpace {NameSpace}");
            // Goes through the Environment setter, so a newly derived environment is persisted.
            Environment = GetEnv(NameSpace);
            // Backing fields are used on purpose, so this reset writes nothing to the registry.
            m_Version = new Version(0, 0, 0, 0);
            m_ProductID = Guid.Empty;

            if (!String.IsNullOrEmpty(RegKeyRoot))
            {
                var lKey = Registry.CurrentUser.OpenSubKey($@"{RegKeyRoot}{csInstalledAddinsKeys}{NameSpace}");
                Object lVersion = lKey.GetValue("ProductVersion");
                Object lProductID = lKey.GetValue("ProductKey");
                lKey.Dispose();

                if (lVersion != null)
                {
                    m_Version = Version.Parse((String)lVersion);
                    // A missing ProductKey is read as the empty GUID. Both values are parsed only
                    // when a version exists.
                    m_ProductID = Guid.Parse((String)(lProductID ?? Guid.Empty.ToString()));
                }
            }
            var lIDStr = ProductIDToString(true);
            var lProduct = new ProductInstallation(lIDStr);
            // Not installed. A master app counts as local when no install location is recorded, or
            // when it runs from the recorded location.
            if (lProduct.IsInstalled == false)
            {
                if (m_IsMasterApp)
                {
                    // Builds the running assembly's folder and resolves a junction or symbolic
                    // link through GetRealPath. The trailing backslash is added because the
                    // comparison is an exact, case-insensitive string match with InstallLocation.
                    var lpath = Assembly.GetExecutingAssembly().Location;
                    lpath = Path.GetDirectoryName(Path.GetFullPath(lpath));
                    FileAttributes lattr = File.GetAttributes(lpath);
                    if (lattr.HasFlag(FileAttributes.ReparsePoint))
                    {
                        lpath = GetRealPath(lpath);
                    }

                    lpath += @"\";

                    LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"equals = {lpath.Equals(lProduct.InstallLocation, StringComparison.OrdinalIgnoreCase)}, lpath = {lpath}, product = {lProduct.InstallLocation}");

                    if (String.IsNullOrWhiteSpace(lProduct.InstallLocation) || lpath.Equals(lProduct.InstallLocation, StringComparison.OrdinalIgnoreCase))
                    {
                        InstallationState = AppInstallState.eLocal;
                        return;
                    }
                }
                InstallationState = AppInstallState.eNotInstalled;
            }
            else
            {
                if (m_IsMasterApp)
                {
                    var lpath = Assembly.GetExecutingAssembly().Location;
                    lpath = Path.GetDirectoryName(Path.GetFullPath(lpath));
                    FileAttributes lattr = File.GetAttributes(lpath);
                    if (lattr.HasFlag(FileAttributes.ReparsePoint))
                    {
                        lpath = GetRealPath(lpath);
                    }

                    lpath += @"\";
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"equals = {lpath.Equals(lProduct.InstallLocation, StringComparison.OrdinalIgnoreCase)}, lpath = {lpath}, product = {lProduct.InstallLocation}");
                    // Installed, but the master app runs from another folder. It is local unless a
                    // debugger is attached and the user answered Yes; only then is it treated as
                    // installed. Version and InstallLocation are left unset in that case.
                    if (lpath.Equals(lProduct.InstallLocation, StringComparison.OrdinalIgnoreCase) == false)
                    {
                        if ((Debugger.IsAttached && (DebugInstanceUpdatable ?? (DebugInstanceUpdatable = MessageBox.Show(Localization.BaseInstantUpdateAppResource.DebugMessage, Localization.BaseInstantUpdateAppResource.Update, MessageBoxButton.YesNo) == MessageBoxResult.Yes).Value)) == false)
                        {
                            InstallationState = AppInstallState.eLocal;
                        }
                        else
                        {
                            InstallationState = AppInstallState.eInstalled;
                        }
                    }
                    else
                    {
                        InstallationState = AppInstallState.eInstalled;
                        // Set through the properties, so the installed version is persisted and
                        // observers are notified.
                        Version = lProduct.ProductVersion;
                        InstallLocation = lProduct.InstallLocation;
                    }
                }
                else
                {
                    InstallationState = AppInstallState.eInstalled;
                    Version = lProduct.ProductVersion;
                    InstallLocation = lProduct.InstallLocation;
                    // Only a non-master add-in registers its supported product versions here.
                    UpdateSupportedVersions();
                }
            }

			if (install)
			{
				RegKeyRoot = csInstalledAddinRoot;
				m_Version = new Version(0, 0, 0, 1);
				m_ProductID = new();
				Version = new Version(0, 0, 0, 0);
				ProductID = Guid.Empty;
			}

			LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Loading completed for nameSpace {NameSpace}. InstallationState : {InstallationState}, Version : {Version} and InstallLocation : {InstallLocation}");
        }

        /// <summary>
        /// Runs only with a SupportedVersions list and a known install location. When the container
        /// is reachable, stale registrations are pruned first. Then each supported version whose
        /// machine-wide key exists gets a per-user add-in key with a Filename value. An existing
        /// per-user key is left unchanged.
        /// </summary>
        private void UpdateSupportedVersions()
        {
            if (SupportedVersions != null && String.IsNullOrEmpty(InstallLocation) == false)
            {
                global::Azure.Storage.Blobs.BlobContainerClient lContainer = null;
                // A failure to build the client is swallowed, so a missing or invalid connection
                // setting just skips the pruning step.
                try { lContainer = new global::Azure.Storage.Blobs.BlobContainerClient(Properties.Settings.Default.TaxprepPlusSAS, "bin"); } catch { }
                if (lContainer != null && lContainer.AzureAvailable())
                {
                    var lModel = TPApp.Instance.Model;
                    // The app store is locked while its collection is scanned, and the finally
                    // block always unlocks it.
                    lModel.AppStore.Lock();
                    try
                    {
                        // When the store holds an entry named "error" after suffix removal,
                        // pruning is skipped and only the registration loop runs.
                        if (lModel.AppStore.AppStoreCollection.FirstOrDefault(it => RemoveEnvFromNameSpace(it.NameSpace).Equals("error", StringComparison.OrdinalIgnoreCase)) == null)
                            RemoveSupportedVersion(false);
                    }
                    finally
                    {
                        lModel.AppStore.Unlock();
                    }
                }

                foreach (var item in SupportedVersions)
                {
                    if (String.IsNullOrEmpty(item.Version) == false)
                    {
                        var lDesktopkey = Registry.LocalMachine.OpenSubKey(item.RegKeyRoot + item.Version);
                        if (lDesktopkey != null)
                        {
                            // Creates the per-user key only when it is absent, so an existing
                            // Filename value is never overwritten.
                            var lproudctkey = Registry.CurrentUser.OpenSubKey(String.Format(LocalizationHelper.GetCurrentCulture(), item.RegKeyRoot + csInstalledProductAddinsKeys, item.Version, NameSpace));
                            if (lproudctkey == null)
                            {
                                lproudctkey = Registry.CurrentUser.CreateSubKey(String.Format(LocalizationHelper.GetCurrentCulture(), item.RegKeyRoot + csInstalledProductAddinsKeys, item.Version, NameSpace), RegistryKeyPermissionCheck.ReadWriteSubTree);

                                lproudctkey.SetValue("Filename", (InstallLocation + Loader), RegistryValueKind.String);
                                lproudctkey.Flush();
                            }
                            lproudctkey.Close();
                            lproudctkey.Dispose();
                            lproudctkey = null;

                            lDesktopkey.Close();
                            lDesktopkey.Dispose();
                            lDesktopkey = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each subkey under each root, deletes that subkey's Addins\{NameSpace} key. When not
        /// forced, it keeps keys whose subkey name and root match a supported version, and keeps
        /// all keys if any supported entry has an empty Version. For example, with one supported
        /// version "2" under the primary root and subkeys "1" and "2", only the key under "1" is
        /// deleted.
        /// </summary>
        private void RemoveSupportedVersion(Boolean forceRemove = true)
        {
            if (!String.IsNullOrEmpty(InstallLocation))
            {
                var lParent = Registry.CurrentUser.OpenSubKey(csInstalledAddinRoot);
                if (lParent != null)
                {
                    var insatalledProducts = lParent.GetSubKeyNames();
                    foreach (var installedProduct in insatalledProducts)
                    {
                        var lProductikey = Registry.CurrentUser.OpenSubKey(String.Format(LocalizationHelper.GetCurrentCulture(), csInstalledAddinRoot + csInstalledProductAddinsKeys, installedProduct, NameSpace));
                        if (lProductikey != null)
                        {
                            // When forced, the || short-circuits and SupportedVersions is never
                            // touched, so a null list is only a problem on the non-forced call,
                            // which UpdateSupportedVersions guards.
                            if (forceRemove || SupportedVersions.Any(it => String.IsNullOrEmpty(it.Version) || (it.Version == installedProduct && it.RegKeyRoot == csInstalledAddinRoot)) == false)
                            {
                                Registry.CurrentUser.DeleteSubKey(String.Format(LocalizationHelper.GetCurrentCulture(), csInstalledAddinRoot + csInstalledProductAddinsKeys, installedProduct, NameSpace), false);
                                lProductikey.Close();
                                lProductikey.Dispose();
                                lProductikey = null;
                            }
                        }
                    }
                    lParent.Close();
                    lParent.Dispose();
                    lParent = null;
                }
                // The same pass is repeated for the alternate root, matching supported entries
                // against that root instead.
                lParent = Registry.CurrentUser.OpenSubKey(csAltInstalledAddinRoot);
                if (lParent != null)
                {
                    var insatalledProducts = lParent.GetSubKeyNames();
                    foreach (var installedProduct in insatalledProducts)
                    {
                        var lProductikey = Registry.CurrentUser.OpenSubKey(String.Format(LocalizationHelper.GetCurrentCulture(), csAltInstalledAddinRoot + csInstalledProductAddinsKeys, installedProduct, NameSpace));
                        if (lProductikey != null)
                        {
                            if (forceRemove || SupportedVersions.Any(it => String.IsNullOrEmpty(it.Version) || (it.Version == installedProduct && it.RegKeyRoot == csAltInstalledAddinRoot)) == false)
                            {
                                Registry.CurrentUser.DeleteSubKey(String.Format(LocalizationHelper.GetCurrentCulture(), csAltInstalledAddinRoot + csInstalledProductAddinsKeys, installedProduct, NameSpace), false);
                                lProductikey.Close();
                                lProductikey.Dispose();
                                lProductikey = null;
                            }
                        }
                    }
                    lParent.Close();
                    lParent.Dispose();
                    lParent = null;
                }

            }
        }

        /// <summary>
        /// Returns true only after a full uninstall, install and version refresh succeeds, or when
        /// a forced uninstall succeeds. Any exception is logged at Debug level, and the method
        /// returns false.
        /// </summary>
        public Boolean CheckAndDoUpdate()
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Attempt at updating nameSpace {NameSpace} with version : {Version} and Environment {Environment}");
            LastError = null;
            try
            {
                var lLatestVersionAvailable = GetServerInstallerVersion(out Version xmlAppVersion, out Guid xmlAppProductId, out String md5Checksum, out String networkMd5Checksum, out Boolean networkAppVersion);

                if (m_InstallationState != AppInstallState.eLocal && lLatestVersionAvailable &&
                    ((m_InstallationState == AppInstallState.eInstalled && (xmlAppVersion != Version || xmlAppProductId != ProductID))
                     || m_InstallationState == AppInstallState.eNotInstalled
                     || networkAppVersion != NetworkVersion))
                {
                    // Verifies against the network checksum when the network build is downloaded,
                    // and against the standard checksum otherwise.
                    if (DownloadAppInstaller(xmlAppVersion.ToString(), out String lPathToInstaller, networkAppVersion, networkAppVersion ? networkMd5Checksum : md5Checksum))
                    {
                        try
                        {
                            // Short-circuits: the install is attempted only if the uninstall
                            // succeeded. UnInstallApp(true) waits for the uninstaller to exit.
                            var lResult = UnInstallApp(true) && InstallApp(lPathToInstaller) && UpdateVersion();
                            // The network flag is persisted only after a successful cycle, so a
                            // failed update retries on the next check.
                            if (lResult) NetworkVersion = networkAppVersion;
                            return lResult;
                        }
                        finally
                        {
                            // The downloaded installer is deleted whether the install succeeded or
                            // threw.
                            CleanUpDownload(lPathToInstaller);
                        }
                    }
                    return false;
                }
                if (ForceUninstall)
                {
                    return UnInstallApp(false);
                }
                // Already current, so there is nothing to do.
                if (m_InstallationState == AppInstallState.eInstalled &&
                    xmlAppVersion == Version && xmlAppProductId == ProductID)
                {
                    return false;
                }
                // No server info for an add-in. If the container is reachable and the store has no
                // "error" entry, the add-in is uninstalled.
                if (!lLatestVersionAvailable && !m_IsMasterApp)
                {
                    var container = new global::Azure.Storage.Blobs.BlobContainerClient(Properties.Settings.Default.TaxprepPlusSAS, "bin");
                    if (container.AzureAvailable())
                    {
                        var model = TPApp.Instance.Model;
                        if (model is not null)
                        {
                            model.AppStore.Lock();
                            try
                            {
                                if (model.AppStore.AppStoreCollection.FirstOrDefault(it => RemoveEnvFromNameSpace(it.NameSpace).Equals("error", StringComparison.OrdinalIgnoreCase)) == null)
                                    UnInstallApp();
                            }
                            finally
                            {
                                model.AppStore.Unlock();
                            }
                        }
                    }
                }
                // Every path that reaches this line, including after the uninstall above, leaves
                // the state as eLocal.
                InstallationState = AppInstallState.eLocal;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Log(LogLevel.Debug, ex);
            }
            return false;
        }

        /// <summary>
        /// Refreshes Version from the ProductVersion value the installer wrote. A missing key or
        /// value leaves Version unchanged. The method always returns true, so it never ends the
        /// chain in CheckAndDoUpdate.
        /// </summary>
        private Boolean UpdateVersion()
        {
            if (String.IsNullOrEmpty(RegKeyRoot) == false)
            {
                var lKey = Registry.CurrentUser.OpenSubKey(RegKeyRoot + csInstalledAddinsKeys + NameSpace);
                if (lKey != null)
                {
                    var lVersion = lKey.GetValue("ProductVersion");
                    lKey.Close();
                    lKey.Dispose();
                    if (lVersion != null)
                    {
                        LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Updating version {NameSpace} to {(String)lVersion}");
                        LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"InstallationState: {InstallationState}");
                        Version = Version.Parse((String)lVersion);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Clears attributes such as read-only before deleting. An access denial is logged rather
        /// than thrown, and the method returns true in every completed case. A path that no longer
        /// exists is treated as already cleaned.
        /// </summary>
        private static Boolean CleanUpDownload(String pathToInstaller)
        {
            if (File.Exists(pathToInstaller) == false) return true;

            File.SetAttributes(pathToInstaller, FileAttributes.Normal);
            try
            {
                File.Delete(pathToInstaller);
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.GetCurrentClassLogger().Log(LogLevel.Error, ex);
            }

            return true;
        }


        private Boolean InstallApp(String pathToInstaller)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Installing new version of nameSpace {NameSpace} with pathToInstaller : {pathToInstaller}");
            var bSucess = false;
            // Signal manager we are installing.

            InstallationState = AppInstallState.eInstalling;
            Thread.Sleep(csWaitTime);

            // The installer's log goes to a Logs folder under the temp path. It is read back only
            // when the installation turns out to have produced no version.
            var logFile = Path.Combine(Path.GetTempPath(), @$"Logs\Installer.{NameSpace}.txt");
            Int32 exitCode;
            using (Process lProcess = new Process())
            {
                lProcess.StartInfo.FileName = pathToInstaller;
                // Passes the same log path in two switch syntaxes.
                lProcess.StartInfo.Arguments = $"/silent /verysilent /Log \"{logFile}\" /Log=\"{logFile}\"";
                lProcess.Start();
                //Block until we finish installing
                lProcess.WaitForExit();

                exitCode = lProcess.ExitCode;
            }

            if (exitCode != 0)
            {
                //if for some reason the install fails
                InstallationState = AppInstallState.eInstallationFail;
                LastError = new InvalidOperationException(String.Format(LocalizationHelper.GetCurrentCulture(), @"Addin installed for add-in {0} failed with exit code {1}", NameSpace, exitCode));
            }
            else
            {
                try
                {
                    InstallationState = AppInstallState.eInstalled;

                    m_Version = new Version(0, 0, 0, 0);
                    var lVersion = m_Version;
                    m_ProductID = Guid.Empty;
                    var lProductID = m_ProductID;
                    var lGuidString = String.Empty;
                    var lRegKeyRoot = csInstalledAddinRoot;

                    var lKey = Registry.CurrentUser.OpenSubKey(csInstalledAddinRoot + @"Addins\" + NameSpace, true);
                    if (lKey == null || (lKey.GetValue("ProductVersion") ?? new Version(0, 0, 0, 0)).ToString() == new Version(0, 0, 0, 0).ToString())
                    {
                        lKey?.Dispose();
                        lKey = null;
                        lRegKeyRoot = csAltInstalledAddinRoot;
                        lKey = Registry.CurrentUser.OpenSubKey(csAltInstalledAddinRoot + @"Addins\" + NameSpace, true);;
                    }

                    if (lKey != null)
                    {
                        var lProductKey = lKey.GetValue("ProductKey");

                        // A malformed ProductKey makes Guid.Parse throw. The catch below logs it,
                        // and the install is then reported as failed.
                        if (lProductKey != null && Guid.Parse((String)lProductKey) != Guid.Empty)
                        {
                            lProductID = Guid.Parse((String)lProductKey);

                            lGuidString = lProductID.ToString("B", LocalizationHelper.GetCurrentCulture()).ToUpper(LocalizationHelper.GetCurrentCulture());
                            var lProduct = new ProductInstallation(lGuidString);
                            InstallLocation = lProduct.InstallLocation;
                        }

                        var lVersion2 = lKey.GetValue("ProductVersion");

                        if (lVersion2 != null)
                        {
                            var lV = Version.Parse((String)lVersion2);

                            if (m_Version.ToString() != lV.ToString())
                                lVersion = lV;
                        }

                        var lEnv = (String)lKey.GetValue("Environment");
                        if (String.IsNullOrEmpty(lEnv))
                        {
                            // A missing Environment is filled with the current one, capitalized
                            // the same way the Environment setter stores it.
                            lKey.SetValue("Environment", Environment.Substring(0, 1).ToUpper(LocalizationHelper.GetCurrentCulture()) + Environment.Substring(1));
                        }
                        lKey.Flush();
                        lKey.Dispose();
                        lKey = null;
                    }

                    if (lVersion == null || lVersion.ToString() == new Version(0, 0, 0, 0).ToString())
                    {
                        var log = System.IO.File.ReadAllText(logFile);
                        TPApp.Instance.Analytic.Track("Fail Install AddIn", new Dictionary<string, string> { { "Name", NameSpace }, { "LogBundle", log } });
                        LogManager.GetCurrentClassLogger().Log(LogLevel.Debug, new InstallationFailException(log));
                    }
                    else
                    {
                        // RegKeyRoot is assigned before Version and ProductID because their
                        // setters call Save, which writes under RegKeyRoot.
                        RegKeyRoot = lRegKeyRoot;
                        Version = lVersion;
                        ProductID = lProductID;
                        // m_Version already holds the new version here, because the Version setter
                        // just updated it.
                        TPApp.Instance.Analytic.Track("Install AddIn", new Dictionary<string, string> { { "Name", NameSpace }, { "ProductCode", lGuidString }, { "Add-InVersion", m_Version.ToString() } });
                        UpdateSupportedVersions();
                        bSucess = true;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Error, ex);
                }
            }
            Thread.Sleep(csWaitTime);
            return bSucess;
        }


        /// <summary>
        /// Runs the matching uninstaller in two passes. The first searches the current user's
        /// Uninstall entries whose DisplayVersion equals Version and whose BundleTag equals
        /// NameSpace. The second looks up the entry named after ProductID with an "_is1" suffix,
        /// first in the machine hive and then the user hive. Success marks the add-in uninstalled
        /// and deletes its registry keys. Per-product registrations are removed whatever the
        /// outcome.
        /// </summary>
        private Boolean UnInstallApp(Boolean waitForExit = true)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Uninstalling NameSpace {NameSpace} with Version : {Version} and Environment : {Environment}");
            var bResult = true;
            InstallationState = AppInstallState.eUnInstalling;
            Thread.Sleep(csWaitTime);
            // The SID selects the current user's hive under HKEY_USERS, giving the same data as
            // the per-user view.
            String sid = WindowsIdentity.GetCurrent().User.Value;

            // The Environment value is blanked while an uninstaller runs, and the finally block
            // restores this saved value.
            var lcurrentEnv = Environment;
            RegistryKey uninstallKey = Registry.Users.OpenSubKey(sid + @"\Software\Microsoft\Windows\CurrentVersion\Uninstall");
            try
            {
                if (uninstallKey != null)
                {
                    string[] productKeys = uninstallKey.GetSubKeyNames();
                    foreach (string skey in productKeys)
                    {
                        RegistryKey lS = uninstallKey.OpenSubKey(skey);
                        String? version = (String)lS.GetValue("DisplayVersion", String.Empty);
                        String? bundleTag = (String)lS.GetValue("BundleTag", String.Empty);
                        if (Version.ToString() == version && bundleTag.Equals(NameSpace, StringComparison.OrdinalIgnoreCase))
                        {
                            String quietUninstallString = (String)lS.GetValue("QuietUninstallString");
                            var rex = new Regex("\"([^\"]+)\" (.*)");
                            var m = rex.Match(quietUninstallString);

                            Environment = "";
                            if (File.Exists(m.Groups[1].Value))
                            {
                                // When waiting, /NOFORCECLOSEAPPLICATIONS is appended and the
                                // process is awaited. Otherwise the uninstaller is started and
                                // left running.
                                Process p = Process.Start(m.Groups[1].Value, m.Groups[2].Value + (waitForExit ? " /NOFORCECLOSEAPPLICATIONS" : ""));
                                if (waitForExit)
                                {
                                    p.WaitForExit();
                                }
                            }
                            else
                            {
                                lS.Close();
                                lS.Dispose();
                                lS = null;
                                // An entry whose uninstaller file is missing is deleted, so later
                                // passes do not match it again.
                                uninstallKey.DeleteSubKey(skey, false);
                                LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Uninstaller {m.Groups[1].Value} not found");
                            }
                        }

                        if (lS != null)
                        {
                            lS.Close();
                            lS.Dispose();
                            lS = null;
                        }
                    }

                    uninstallKey.Close();
                    uninstallKey.Dispose();
                    uninstallKey = null;
                }
                // ProductID.ToString() uses the default format without braces, which is what this
                // key name is built from.
                uninstallKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductID.ToString() + "_is1");
                if (uninstallKey == null)
                    uninstallKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductID.ToString() + "_is1");
                if (uninstallKey != null)
                {
                    String version = (String)uninstallKey.GetValue("DisplayVersion", String.Empty);
                    if (Version.ToString() == version)
                    {
                        String quietUninstallString = (String)uninstallKey.GetValue("QuietUninstallString") + " /VerySilent";
                        var rex = new Regex("^(?<quot>\")?(?<path>(?(quot)[^\"\"]|\\S)*)\"*\\s*(?<params>.*)\\z");
                        var m = rex.Match(quietUninstallString);
                        Environment = "";
                        if (File.Exists(m.Groups[2].Value))
                        {
                            Process p = Process.Start(m.Groups[2].Value, m.Groups[3].Value + (waitForExit ? " /NOFORCECLOSEAPPLICATIONS" : ""));
                            if (waitForExit)
                            {
                                p.WaitForExit();
                            }
                        }
                        else
                        {
                            uninstallKey.Close();
                            uninstallKey.Dispose();
                            uninstallKey = null;
                            // The stale entry is removed from both hives. A failure in either,
                            // such as no write access to the machine hive, is ignored.
                            try
                            {
                                Registry.LocalMachine.DeleteSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductID.ToString() + "_is1", false);
                            }
                            catch
                            {
                                //Do nothing missing or cannot accessat current level
                            }
                            try
                            {
                                Registry.CurrentUser.DeleteSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductID.ToString() + "_is1", false);
                            }
                            catch
                            {
                                //Do nothing missing or cannot accessat current level
                            }
                            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Uninstaller {m.Groups[2].Value} not found");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in either pass marks the uninstall failed, records LastError, and
                // prevents the registry deletion below.
                InstallationState = AppInstallState.eUnInstallationFail;
                LastError = ex;
                bResult = false;
            }
            finally
            {
                // The environment is restored first. The forced RemoveSupportedVersion then
                // deletes this namespace's per-product keys under both roots even when the
                // uninstall failed.
                Environment = lcurrentEnv;
                uninstallKey?.Close();
                uninstallKey?.Dispose();
                if (bResult) InstallationState = AppInstallState.eUnInstalled;
                RemoveSupportedVersion();
                
                Thread.Sleep(csWaitTime);
            }

            if (bResult)
            {
                // Only after success are the namespace keys deleted and RegKeyRoot cleared, so
                // Read and Save stop touching the registry until an install sets a root again.
                Delete();
                RegKeyRoot = "";
            }

            return bResult;
        }


        /// <summary>
        /// Fetches the installer blob for this namespace, environment and version into a randomly
        /// named file under the temp Downloads folder, then checks its MD5 when a checksum is
        /// given. fileLocation is set once the file is written. On a checksum mismatch, that file
        /// is deleted and false is returned. The previous InstallationState is restored in every
        /// case, so eDownloading and eDownloaded are transient.
        /// </summary>
        private Boolean DownloadAppInstaller(String versionToDownload, out String fileLocation, Boolean networkVersion, String md5Checksum)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Downloading installer for nameSpace {NameSpace}, versionToDownload : {versionToDownload}");
            fileLocation = String.Empty;
            var lPrevInstallationState = InstallationState;
            InstallationState = AppInstallState.eDownloading;
            Thread.Sleep(csWaitTime);

            var lSaveFolder = Path.Combine(Path.GetTempPath(), @"Taxprep.Plus");
            lSaveFolder = Path.Combine(lSaveFolder, "Downloads");
            if (!Directory.Exists(lSaveFolder)) Directory.CreateDirectory(lSaveFolder);
            // GetRandomFileName's stem makes the name unique, for example "Dashboardab12cd34.exe".
            var lInstallerFilename = Path.Combine(lSaveFolder, @$"Dashboard{Path.GetFileNameWithoutExtension(Path.GetRandomFileName())}.exe");

            var lClient = new EfficientWebClient(null, true);
            try
            {
                lClient.DownloadProgressChanged += OnDownloadAppInstallerProgressChanged;
                lClient.DownloadFileCompleted += OnDownloadAppInstallerCompleted;

                var container = new global::Azure.Storage.Blobs.BlobContainerClient(Properties.Settings.Default.TaxprepPlusSAS, "bin");

                String networkPostfix = networkVersion ? ".network" : string.Empty;

                MemoryStream blobStream = container.GetBlobStream($"{NameSpaceToLower()}.{Environment.ToLower(LocalizationHelper.GetCurrentCulture())}/{versionToDownload}/{NameSpaceToLower()}{networkPostfix}.exe");
                if (blobStream != null)
                {
                    var lFileStream = new FileStream(lInstallerFilename, FileMode.Create, FileAccess.Write);
                    blobStream.CopyTo(lFileStream);
                    blobStream.Close();
                    lFileStream.Flush();
                    lFileStream.Close();
                }
                else
                    return false;

                fileLocation = lInstallerFilename;
                InstallationState = AppInstallState.eDownloaded;

                var lResult = true;
                // An empty or null checksum skips verification, so the file is accepted as
                // downloaded.
                if (md5Checksum != null && md5Checksum.Length > 0)
                {
                    using (var lMD5Hasher = MD5.Create())
                    {
                        using (var lStream = File.OpenRead(lInstallerFilename))
                        {
                            var lHash = lMD5Hasher.ComputeHash(lStream);
                            // SoapHexBinary renders the hash as hex. Both sides are lowercased, so
                            // the comparison ignores case.
                            lResult = new SoapHexBinary(lHash).ToString().ToLower(LocalizationHelper.GetCurrentCulture()) == md5Checksum.ToLower(LocalizationHelper.GetCurrentCulture());
                        }

                        if (!lResult)
                            File.Delete(lInstallerFilename);
                    }
                }

                // Resets the progress properties so observers see an idle state before the method
                // returns.
                DonwloadTotalBytes = 0;
                DownloadBytes = 0;
                DownloadProgress = 0;

                Thread.Sleep(csWaitTime);

                return lResult;
            }
            catch (Exception ex)
            {
                // Failures are kept in LastError and logged at Trace level, together with any
                // inner exception. The method then returns false.
                LastError = ex;
                LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, ex.Message);
                LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, ex.InnerException.Message);
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, ex.InnerException.StackTrace);
                }
            }
            finally
            {
                lClient.Dispose();
                InstallationState = lPrevInstallationState;
                Thread.Sleep(csWaitTime);
            }
            return false;
        }

        /// <summary>
        /// Tests only a trailing suffix, but Replace removes every occurrence of it. "foo.dev"
        /// gives "foo", and "foo" is returned unchanged. Each test checks the original string, and
        /// only the suffix it ends with applies.
        /// </summary>
        public static String? RemoveEnvFromNameSpace(String? nameSpace)
        {
            if (nameSpace is null)
                return null;

            var lname = nameSpace;
            if (nameSpace.EndsWith(".dev", StringComparison.CurrentCulture))
                lname = nameSpace.Replace(".dev", "");
            if (nameSpace.EndsWith(".stg", StringComparison.CurrentCulture))
                lname = nameSpace.Replace(".stg", "");
            if (nameSpace.EndsWith(".local", StringComparison.CurrentCulture))
                lname = nameSpace.Replace(".local", "");
            if (nameSpace.EndsWith(".prod", StringComparison.CurrentCulture))
                lname = nameSpace.Replace(".prod", "");
            if (nameSpace.EndsWith(".qc", StringComparison.CurrentCulture))
                lname = nameSpace.Replace(".qc", "");

            return lname;
        }

        private String RemoveEnvFromNameSpace()
        {
            return RemoveEnvFromNameSpace(NameSpace);
        }

        /// <summary>
        /// Expects the download's UserState to be the object another thread waits on. Pulsing it
        /// under its lock releases one waiter; a null UserState would make the lock throw.
        /// </summary>
        private void OnDownloadAppInstallerCompleted(object sender, AsyncCompletedEventArgs e)
        {
            lock (e.UserState) //let other threads to do the work
            {
                Monitor.Pulse(e.UserState); //pulse to free the waiting thread
            }
        }

        /// <summary>
        /// Copies the percentage and byte counts into the notifying properties, then sleeps, which
        /// slows the event thread between updates.
        /// </summary>
        private void OnDownloadAppInstallerProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgress = e.ProgressPercentage;
            DonwloadTotalBytes = e.TotalBytesToReceive;
            DownloadBytes = e.BytesReceived;
            Thread.Sleep(csWaitTime);
        }

        /// <summary>
        /// Finds this namespace in the app store to get its cohort version and network flag. It
        /// then reads "{namespace}.{env}[/{cohortVersion}]/version.txt" from the container. Content
        /// "guid|version" fills the product and version, a third token adds the MD5, and a fourth
        /// adds the network MD5. Any other token count, or a missing blob, returns false. Parse
        /// errors propagate to the caller.
        /// </summary>
        private Boolean GetServerInstallerVersion(out Version serverVersion, out Guid serverProductId, out String md5Checksum, out String networkMd5Checksum, out Boolean appNetworkVersion)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Getting server latest version of nameSpace {NameSpace}, Environment : {Environment}");
            var hasInfo = false;
            serverVersion = new Version(0, 0, 0, 0);
            serverProductId = Guid.Empty;
            md5Checksum = "";
            networkMd5Checksum = "";
            appNetworkVersion = false;
            Version cohortVersion = null;
            // When the app exists but its model is not ready yet, this blocks until initialization
            // signals completion.
            if (TPApp.Instance != null && TPApp.Instance.Model == null)
                TPApp.Instance.InitDoneEvent.Wait();

            if (TPApp.Instance != null && TPApp.Instance.Model != null)
            {
                var lModel = TPApp.Instance.Model;
                lModel.AppStore.Lock();
                try
                {
                    // Store entries are compared after their own environment suffix is removed,
                    // because NameSpace is stored without one.
                    var lNameSpace = lModel.AppStore.AppStoreCollection.FirstOrDefault(it => RemoveEnvFromNameSpace(it.NameSpace).Equals(NameSpaceToLower(), StringComparison.OrdinalIgnoreCase));
                    if (lNameSpace != null)
                    {
                        if (!String.IsNullOrEmpty(lNameSpace.Cohort))
                            cohortVersion = lNameSpace.CohortVersion;
                        appNetworkVersion = lNameSpace.NetworkVersion;
                    }
                    else if (m_IsMasterApp == false && lModel.AppStore.AppStoreCollection.FirstOrDefault(it => RemoveEnvFromNameSpace(it.NameSpace).Equals("error", StringComparison.OrdinalIgnoreCase)) == null)
                    {
                        m_InstallationState = AppInstallState.eNotInstalled;
                        return false;
                    }
                }
                finally
                {
                    lModel.AppStore.Unlock();
                }
            }

            // Builds the container path from the lowercased environment, so a stored "Dev" becomes
            // "dev".
            var lurl = Environment.ToLower(LocalizationHelper.GetCurrentCulture());

            if (cohortVersion != null)
                lurl += $@"/{cohortVersion}";

            var container = new BlobContainerClient(Properties.Settings.Default.TaxprepPlusSAS, "bin");
            var content = container.GetBlobText($@"{NameSpaceToLower()}.{lurl}/version.txt");
            if (content != null)
            {
                var tokens = content.Split('|');
                if (tokens.Length == 2)
                {
                    serverProductId = Guid.Parse(tokens[0]);
                    serverVersion = Version.Parse(tokens[1]);
                    hasInfo = true;
                }
                if (tokens.Length == 3)
                {
                    serverProductId = Guid.Parse(tokens[0]);
                    serverVersion = Version.Parse(tokens[1]);
                    md5Checksum = tokens[2];
                    hasInfo = true;
                }
                if (tokens.Length == 4)
                {
                    serverProductId = Guid.Parse(tokens[0]);
                    serverVersion = Version.Parse(tokens[1]);
                    md5Checksum = tokens[2];
                    networkMd5Checksum = tokens[3];
                    hasInfo = true;
                }
            }
            return hasInfo;
        }

        /// <summary>
        /// Returns early when the stored value already equals the new one. Read yields String.Empty
        /// for a missing key, so saving "" creates nothing. Otherwise the per-namespace key is
        /// opened writable, or created if absent, and the value is written as a string and flushed.
        /// </summary>
        private void Save(String keyName, String keyValue)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Saving keyName : {keyName}, keyValue : {keyValue}");
            var lval = Read(keyName);
            if (lval == keyValue) return;


            if (!String.IsNullOrEmpty(RegKeyRoot))
            {
                var lKey = Registry.CurrentUser.OpenSubKey(RegKeyRoot + csInstalledAddinsKeys + NameSpace, true);
                if (lKey == null)
                    lKey = Registry.CurrentUser.CreateSubKey(RegKeyRoot + csInstalledAddinsKeys + NameSpace, RegistryKeyPermissionCheck.ReadWriteSubTree);
                //Possibly read-only since we are on a virtual drive ...could be a virtual drive 
                if (lKey != null)
                {
                    lKey.SetValue(keyName, keyValue, RegistryValueKind.String);
                    lKey.Flush();
                    lKey.Close();
                    lKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns null when the key exists but the value is missing or not a string, and
        /// String.Empty when RegKeyRoot is empty or the key is missing. Callers test with
        /// IsNullOrEmpty to cover both.
        /// </summary>
        public String Read(String keyName)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, $@"Reading keyName : {keyName}");

            if (String.IsNullOrEmpty(RegKeyRoot) == false)
            {
                var lKey = Registry.CurrentUser.OpenSubKey(RegKeyRoot + csInstalledAddinsKeys + NameSpace);

                if (lKey != null)
                {
                    var lValue = lKey.GetValue(keyName) as String;
                    lKey.Close();
                    lKey.Dispose();
                    return lValue;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Removes the namespace key under both roots, ignoring a missing key. DeleteSubKey throws
        /// if the key has subkeys of its own.
        /// </summary>
        public void Delete()
        {
            var lParent = Registry.CurrentUser.OpenSubKey(csInstalledAddinRoot + @"Addins\" + NameSpace, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (lParent != null)
            {
                Registry.CurrentUser.DeleteSubKey(csInstalledAddinRoot + @"Addins\" + NameSpace, false);
                lParent.Close();
                lParent.Dispose();
            }
            lParent = Registry.CurrentUser.OpenSubKey(csAltInstalledAddinRoot + @"Addins\" + NameSpace, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (lParent != null)
            {
                Registry.CurrentUser.DeleteSubKey(csAltInstalledAddinRoot + @"Addins\" + NameSpace, false);
                lParent.Close();
                lParent.Dispose();
            }
        }

        #endregion

        public override String ToString()
        {
            return NameSpace;
        }
        public override bool Equals(Object obj)
        {
            if (obj == null) return false;
            // Equality is an ordinal comparison of the stored lowercased namespace.
            return NameSpace == ((AppViewModel)obj).NameSpace;
        }
        public override Int32 GetHashCode()
        {
            // Matches Equals. NameSpace is never null after construction, so this does not throw.
            return NameSpace.GetHashCode();
        }

        private class Cohort
        {
            public List<String> Accounts { get; set; }
            public String Version { get; set; }
        }
    }
}
