/*
 * TPApp is a tray-resident WPF application built on BaseInstantUpdateApp, using AppMutexName as
 * its single-instance name. The constructor sets up localization and HTTP security settings, then
 * loads or creates a persistent user ID from a per-user registry key. It points a Sentry NLog
 * target at an environment derived from VersionType, starts analytics, records version changes and
 * merges MahApps styles into the application resources. OnStartup builds the AboutWindow and its
 * view model through InitWnd, wires the tray icon and applies command-line switches, and its
 * finally block sets InitDoneEvent even when startup throws. A culture flip rebuilds the window
 * from scratch, and Read and Write share one HKCU subkey.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using NLog.Layouts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using MITEMEX.Configuration;
using MITEMEX.Localization;
using MITEMEX.Net;
using MITEMEX.Properties;
using MITEMEX.Views;
using MITEMEX.Windows;
using MenuItem = System.Windows.Forms.MenuItem;

namespace MITEMEX.App {
    public class TPApp : BaseInstantUpdateApp<AppMutexName> {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The index stays -1 until InitWnd adds the Settings item to the tray menu. InitWnd checks
        /// it so that a culture flip, which calls InitWnd again, does not add a second item.
        /// UpdateTrayCaption uses it to find the item to relabel.
        /// </summary>
        private MenuItem menuItemSetting;
        private int menuItemSettingIndex = -1;
        private readonly Analytic _analytic;
        public Analytic Analytic { get { return _analytic; } }

        /// <summary>
        /// Stays null until VersionType is first read, then caches the registry-derived value for
        /// the life of the process.
        /// </summary>
        string versionType;
        bool disposedValue;

        /// <summary>
        /// Starts unset and is set only in OnStartup's finally block, so any thread waiting on it
        /// is released whether startup succeeds or throws.
        /// </summary>
        public ManualResetEventSlim InitDoneEvent { get; set; } = new ManualResetEventSlim(false);
        public bool ShowMinimized { get; set; } = true;

        /// <summary>
        /// ctor
        ///
        /// STEPS:
        /// 
        /// * FIRST STEP - initialize UserID
        /// 
        /// * SECOND STEP - configure Sentry logging and analytics
        /// 
        /// * apply the application skin
        /// </summary>
        public TPApp() : base() {
            // Runs first because later steps in this constructor lowercase strings with
            // LocalizationHelper.GetCurrentCulture().
            LocalizationHelper.Initialize();

            ServicePointManager.Expect100Continue = true;
            // SystemDefault lets the operating system choose the TLS version for requests made
            // through ServicePointManager-based networking.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

            #region initialize UserID
            // Read returns the empty default when the key or value is missing, so on first run a
            // new GUID is generated, stored under "UserID" and reused on every later launch.
            UserID = TPApp.Read("UserID", "");
            if (string.IsNullOrEmpty(UserID)) {
                string userGUID = Guid.NewGuid().ToString();
                TPApp.Write("UserID", userGUID);
                UserID = userGUID;
            }
            #endregion

            #region Logging and analytics

            // Set here so code elsewhere can reach the running app through the static property;
            // constructing another TPApp would replace it.
            TPApp.Instance = this;

            {
                var nlogConfig = NLog.LogManager.Configuration;
                // Skipped when NLog has no configuration or no target named "Sentry", so no Sentry
                // settings are applied in that case.
                var configSetting = nlogConfig?.FindTargetByName<Sentry.NLog.SentryTarget>("Sentry");
                if (configSetting != null) {

                    configSetting.Dsn = Settings.Default.Sentry;

                    string environment;
                    // VersionType is lowercased and mapped to a Sentry environment name. For
                    // example, a registry value of "dev" gives VersionType "Dev", which lowercases
                    // back to "dev" and yields "Dev". "Prod", and any value not listed, falls to
                    // "Prd".
                    switch (VersionType.ToLower(LocalizationHelper.GetCurrentCulture())) {
                        case "dev": environment = "Dev"; break;
                        case "stg": environment = "Stg"; break;
                        case "qc": environment = "Qc"; break;
                        default: environment = "Prd"; break;
                    }
                    configSetting.Environment = environment;
                    configSetting.InitializeSdk = true;

                    // Assigning the configuration back makes NLog apply the changed Dsn and
                    // Environment to the Sentry target.
                    NLog.LogManager.Configuration = nlogConfig;
                }
            }

            // The Analytic instance must be started before CheckVersion runs, because CheckVersion
            // reports through _analytic.
            _analytic = new Analytic(this);
            _analytic.Start();
            _analytic.Track("Start");
            CheckVersion();

            // Access Current NLog
            m_logger.Log(LogLevel.Trace, "Building App");

            /// load application(AboutWindow) skin at app-level
            DoSkinApplication();

            #endregion

        }

        public string UserID { get; protected set; }

        public string FirmID { get; set; }

        public string FirmName { get; set; }

        public static TPApp Instance { get; private set; }

        /// <summary>
        /// Load a specific skin to application
        /// </summary>
        private static void DoSkinApplication() {
            #region 
            // Access Current NLog
            m_logger.Log(LogLevel.Trace, "Doing application's skin");

            /// uri to libs
            var source = new List<string>() {
                "pack://application:,,,/MahApps.Metro;component/Styles/Controls.xaml",
                "pack://application:,,,/MahApps.Metro;component/Styles/Fonts.xaml",
                "pack://application:,,,/MahApps.Metro;component/Styles/Themes/Light.Blue.xaml"
            };

            /// load at app-level
            foreach (var dllSource in source) {
                try {
                    // Each dictionary is merged in its own try, so one style that fails to load is
                    // logged at Debug level and skipped while the rest still merge.
                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(dllSource, UriKind.RelativeOrAbsolute) });
                } catch (Exception ex) {
                    // Access Current NLog
                    m_logger.Log(LogLevel.Debug, ex, "DoSkinApplication: {0}", dllSource);
                }
            }
            #endregion
        }

        /// <summary>
        /// Show the AboutWindow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSettingMenuItemClick(object sender, EventArgs e) {
            m_logger.Log(LogLevel.Trace, "Showing MainWindow");
            ShowWindow();
        }
        
        /// <summary>
        /// Bring the main window to the front
        /// </summary>
        private void ShowWindow() {
            // Does nothing when no main window exists yet. Otherwise it shows the window, restores
            // it if minimized and activates it.
            var window = MainWindow;
            if (window != null) {
                if (!window.IsVisible) window.Show();
                if (window.WindowState == WindowState.Minimized) window.WindowState = WindowState.Normal;
                window.Activate();
                // Setting Topmost to true and then back to false pulls the window above other
                // windows without leaving it pinned on top.
                window.Topmost = true;
                window.Topmost = false;
            }
        }

        /// <summary>
        /// Show the AboutWindow at DoubleClick of NotifyIcon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNotifyIconDoubleClick(object sender, EventArgs e) {
            _analytic.Track("Showing MainWindow");
            m_logger.Log(LogLevel.Trace, "Showing MainWindow");
            ShowWindow();
        }

        /// <summary>
        /// OnStart
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e) {
            m_logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.Startup, Settings.Default.ProductName);
            try {
                #region Init Wnds
                // Runs before the argument loop, because "/show" and "/sesam" act on the
                // MainWindow and Model that InitWnd creates.
                InitWnd();
                #endregion

                #region check command line parameter
                // Arguments are matched after lowercasing, so "/SHOW" also works. Unknown
                // arguments are ignored, and a null e skips the loop.
                if (e != null) foreach (var a in e.Args) {
                    switch (a.ToLower(LocalizationHelper.GetCurrentCulture())) {
                        case "/show": ShowWindow(); break;
                        case "/sesam": Model.ShowSesam = true; break;
                    }
                }
                #endregion
                // Called inside the try block, so an exception from the base startup still reaches
                // the finally block and sets InitDoneEvent.
                base.OnStartup(e);
            } finally {
                InitDoneEvent.Set();
            }
        }

        /// <summary>
        /// OnExit
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e) {
            _analytic.Track("Exit");
            base.OnExit(e);
            // After the base exit handling, this ends the process with code 0 regardless of any
            // threads still running.
            Environment.Exit(0);
        }

        /// <summary>
        /// Model of the MainWindow
        /// ModelView
        /// </summary>
        public ViewModels.AboutViewModel Model { get; set; }

        /// <summary>
        /// Application's Version Type
        /// </summary>
        public string VersionType {
            get {
                // Lazy: the registry is read only on the first access.
                if (versionType == null) {
                    versionType = GetVersionType();
                }
                return versionType;
            }
        }

        #region Other Functions

        /// <summary>
        /// Initialize Wnd with new Skin
        /// </summary>
        private void InitWnd() {
            // Each call creates a fresh AboutWindow. The view model comes from the window's
            // DataContext, so the cast throws if that DataContext is of another type.
            MainWindow = new MITEMEX.Views.AboutWindow();
            Model = (ViewModels.AboutViewModel)MainWindow.DataContext;
            Model.Owner = MainWindow;
            // Subscribes on the newly created model, so every rebuilt window can trigger another
            // culture flip.
            Model.FlipCultureEvent += LModel_FlipCultureEvent;
            if (NotifyIcon != null) {
                NotifyIcon.Text = ((ViewModels.AboutViewModel)MainWindow.DataContext).Caption;
            }

            // Under a debugger with two or more screens, the window is placed 20 units inside the
            // bottom-right corner of the second screen's working area. For example, with X=1920,
            // Width=1920, Bottom=1040 and a 400×300 window, Left is 3420 and Top is 720. Sesam is
            // also forced on and the window shown.
            if (Debugger.IsAttached) {
                if (Screen.AllScreens.Length > 1) {
                    MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    var secondMonitor = Screen.AllScreens[1];
                    var secondMonitorBounds = secondMonitor.WorkingArea;
                    MainWindow.Top = secondMonitorBounds.Bottom - MainWindow.Height - 20;
                    MainWindow.Left = secondMonitorBounds.X + secondMonitorBounds.Width - MainWindow.Width - 20;
                }
                Model.ShowSesam = true;
                ShowWindow();
            } else {
                // Outside a debugger Sesam is shown only for Dev, Stg or Qc. The "/sesam" argument
                // in OnStartup can still turn it on afterwards.
                Model.ShowSesam = (VersionType == "Dev" || VersionType == "Stg" || VersionType == "Qc");
            }

            if (NotifyIcon != null) {
                NotifyIcon.Icon = MITEMEX.Properties.Resources.application;
                NotifyIcon.DoubleClick += OnNotifyIconDoubleClick;

                // Add Setting MenuItem
                if (menuItemSettingIndex < 0) menuItemSettingIndex = NotifyIcon.ContextMenu.MenuItems.Add(
                    menuItemSetting = new MenuItem(TrayMenuResource.menuItemSetting, OnSettingMenuItemClick)
                );
            }
        }
        
        /// <summary>
        /// Update notify icon
        /// </summary>
        protected override void UpdateTrayCaption() {
            // The base method refreshes the tray caption. The Settings item is then relabeled from
            // the resource so it follows the current culture after a flip.
            base.UpdateTrayCaption();
            if(menuItemSettingIndex >= 0) {
                NotifyIcon.ContextMenu.MenuItems[menuItemSettingIndex].Text = TrayMenuResource.menuItemSetting;
            }
        }

        /// <summary>
        /// flip the application culture
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LModel_FlipCultureEvent(object sender, EventArgs e) {
            // The old window is kept so it can be closed only after InitWnd has made the new
            // window the MainWindow. The new window is built after LocalizationHelper.Flip so it
            // picks up the new culture.
            var lastWindow = MainWindow;
            MainWindow.Hide();
            LocalizationHelper.Flip();
            InitWnd();
            lastWindow.Close();
            ShowWindow();
            UpdateTrayCaption();
        }

        /// <summary>
        /// Check if the version has been changed
        /// </summary>
        public void CheckVersion() {
            var lastVersion = new Version(Read("Version", "0.0.0.0"));
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (lastVersion != currentVersion) {
                Write("Version", currentVersion.ToString());
                _analytic.Track("Update Application", new Dictionary<string, string> { { "From", lastVersion.ToString() }, { "To", currentVersion.ToString() } });
            }
        }

        #region RegistryPath
        /// <summary>
        /// // HKCU\Software\Solritia Dalnovik\Taxprep Plus\
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string Read(string key, string defaultValue) {
            string regPath = GetRegistryPath;
            m_logger.Log(LogLevel.Trace, "Reading '{0}' value from '{1}' registry.", regPath, key);
            // The key is opened read-only, and a missing subkey returns defaultValue. A stored
            // value is converted with ToString, so a DWORD of 5 comes back as "5".
            var registry = Registry.CurrentUser.OpenSubKey(regPath, RegistryKeyPermissionCheck.ReadSubTree);
            if (registry == null)
                return defaultValue;

            // find key in registry
            var value = registry.GetValue(key);
            registry.Close();
            registry.Dispose();
            return value == null ? defaultValue : value.ToString();
        }

        /// <summary>
        /// Write a value to HKCU\Software\Solritia Dalnovik\Taxprep Plus\
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void Write(string key, string value) {
            string regPath = GetRegistryPath;

            // Access Current NLog
            m_logger.Log(LogLevel.Trace, "Reading '{0}' value from '{1}' registry.", regPath, key);
            // The key is opened for writing, and the subkey is created when absent, so the first
            // Write on a new machine still succeeds. SetValue with a string stores it as REG_SZ.
            var registry = Registry.CurrentUser.OpenSubKey(regPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (registry == null) {
                // key not found, create it
                registry = Registry.CurrentUser.CreateSubKey(regPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            // set key in registry
            registry.SetValue(key, value);
            registry.Close();
            registry.Dispose();
        }

        private static string GetRegistryPath {
            get {
                string regPath = @"Software\";
                // Builds Software\Solritia Dalnovik\Taxprep Plus under HKCU.
                regPath = Path.Combine(regPath, "Solritia Dalnovik");
                regPath = Path.Combine(regPath, "Taxprep Plus");
                return regPath;
            }
        }
        
        #region GetVersionType
        /// <summary>
        /// Get Version Type
        /// </summary>
        /// <returns>
        /// HKCU\Software\Solritia Dalnovik\Addins\&lt;Namespace&gt; [Environment REG_SZ Dev/Stg/Qc/Prod]
        /// </returns>
        private static string GetVersionType() {
            // The subkey depends on Settings.Default.Namespace. When it does not exist, the result
            // is "Prod".
            var regPath = @"Software\Solritia Dalnovik\Addins\" + Settings.Default.Namespace;
            var registry = Registry.CurrentUser.OpenSubKey(regPath);

            // Can't find registry
            if (registry == null)
                return "Prod";

            // A missing "Environment" value gives null and an empty one gives "". Both skip the
            // switch and return "Prod".
            var regValue = registry.GetValue("Environment")?.ToString();

            // Can't find environment in registry
            if (!string.IsNullOrEmpty(regValue)) {
                switch (regValue.ToLower(LocalizationHelper.GetCurrentCulture())) {
                    case "dev":
                    case "stg":
                    case "qc":
                    // A recognized value is returned with only its first letter upper-cased and
                    // the rest kept as stored. For example, "qc" gives "Qc" and "prod" gives
                    // "Prod".
                    case "prod": return $"{regValue.Substring(0, 1).ToUpper(LocalizationHelper.GetCurrentCulture())}{regValue.Substring(1)}";
                }
            }
            return "Prod";
        }

        #endregion GetVersionType
        #endregion
        #endregion

        #region Dispose

        /// <summary>
        /// Release the tray menu item
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            // The guard makes repeated Dispose calls release the tray menu item at most once. The
            // item is disposed only on the disposing path, and the base class is always called.
            if (!disposedValue) {
                if (disposing) {
                    menuItemSetting?.Dispose();
                }
                disposedValue = true;
            }
            base.Dispose(disposing);
        }

        #endregion Dispose
    }
}
