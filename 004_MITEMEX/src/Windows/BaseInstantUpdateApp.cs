/*
 * Runs a single-instance WPF tray application that can update and restart itself. A named system
 * mutex, whose name comes from the GetInstance singleton of T, is acquired in the constructor; if
 * another process holds it, the app shuts down and builds no tray icon or updater. Otherwise an
 * InstantUpdate worker thread is started, and its callbacks are sent to the UI thread: CanUpdate
 * releases the mutex, UpdateFailed takes it again, and UpdateDone shuts down, restarting when
 * SimulateUpdate is set. Shutdown paths release the mutex, stop the updater, hide the tray icon
 * and, for a restart, launch the executable again.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

using NLog;

using MITEMEX.Data;
using MITEMEX.Localization;
using MITEMEX.Net;
using MITEMEX.ViewModels;

using Application = System.Windows.Application;

namespace MITEMEX.Windows
{
    public abstract class BaseInstantUpdateApp<T>
        : Application, IDisposable
        where T: MutexName<T>, new()
    {
        static readonly string _appId = MutexName().AppId();
        static readonly string _appName = MutexName().AppName();
        /// <summary>
        /// Static initializers run in textual order, so _appId must be declared above this line or
        /// the mutex would be created with a null name; the mutex is created unowned and is only
        /// taken in StartServices.
        /// </summary>
        static readonly Mutex _appMutex = new Mutex(false, _appId); // single instance app
        static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly NotifyIcon notifyIcon;
        /// <summary>
        /// Stays -1 when the constructor returns early because another instance holds the mutex,
        /// which UpdateTrayCaption uses to skip the menu.
        /// </summary>
        private readonly int _menuItemCloseIndex = -1;
        private readonly int _menuItemRestartIndex = -1;
        /// <summary>
        /// True only while this process owns the mutex; it keeps StopServices from releasing a
        /// mutex that was never acquired, which would throw.
        /// </summary>
        private bool _mutexInitialized;
        private readonly MenuItem _menuItemClose;
        private readonly MenuItem _menuItemRestart;

        protected BaseInstantUpdateApp()
        {
            DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(UnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            _mutexInitialized = false; // nothing to release!

            // do not start app if single instance error
            if (!StartServices())
                return;

            // Reached only once the mutex is held, so the losing instance leaves notifyIcon and
            // InstantUpdate null, which ShutDownApplication and OnStartup check for.
            notifyIcon = new NotifyIcon();
            InstantUpdate = new InstantUpdate();

            InstantUpdate.CanUpdate += new CanUpdateHandler(OnInstantUpdateCanUpdate);
            InstantUpdate.UpdateFailed += OnInstantUpdateUpdateFailed;
            InstantUpdate.UpdateDone += OnInstantUpdateUpdateDone;
            // The handlers must be attached before the thread starts, or an early callback could
            // be raised with no subscriber.
            InstantUpdate.StartThread();

            notifyIcon.Visible = true;
            notifyIcon.ContextMenu = new ContextMenu();
            _menuItemCloseIndex = notifyIcon.ContextMenu.MenuItems.Add(_menuItemClose = new MenuItem(TrayMenuResource.menuItemClose, new EventHandler(OnCloseMenuItemClick)));
            _menuItemRestartIndex = notifyIcon.ContextMenu.MenuItems.Add(_menuItemRestart = new MenuItem(TrayMenuResource.menuItemRestart, new EventHandler(OnRestartMenuItemClick)));
        }

        public Version CurrentVersion
        {
            get { return AppsViewModel.GetInstance().Master.Version; }
        }

        public InstantUpdate InstantUpdate
        {
            get;
        }

        protected NotifyIcon NotifyIcon
        {
            get { return notifyIcon; }
        }

        private static T MutexName()
        {
            Type type = typeof(T);
            // FlattenHierarchy lets a public static GetInstance declared on a base class of T be
            // found; if none exists, methodInfo is null and the static initialization of this
            // class fails.
            MethodInfo methodInfo = type.GetMethod("GetInstance", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            T instance = (T)methodInfo.Invoke(null, Array.Empty<object>());
            return instance;
        }

        private bool OnInstantUpdateCanUpdate()
        {
            // can't have update thread requests!
            Application.Current.Dispatcher.BeginInvoke(new Action(() => StopServices()));

            return true; // agree to update
        }

        private bool OnInstantUpdateUpdateFailed()
        {
            // if previous update failed, re-start services
            Application.Current.Dispatcher.BeginInvoke(new Action(() => StartServices()));

            return true; // agree to update
        }

        private bool OnInstantUpdateUpdateDone()
        {
            // Shutdown runs on the UI thread; the flag set from the Restart menu item decides
            // whether the executable is started again before the app closes.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => ShutDownApplication(InstantUpdate.SimulateUpdate))); // close the app

            return true;
        }

        private void OnRestartMenuItemClick(object sender, EventArgs e)
        {
            // Nothing restarts here; the flag is read later when UpdateDone passes it to
            // ShutDownApplication.
            InstantUpdate.SimulateUpdate = true; // tell app we want to simulate new updates
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Passing null selects the nullable overload and skips both Shutdown branches, because
            // the application is already exiting; only the mutex, updater flag and tray icon are
            // cleaned up.
            ShutDownApplication(null); // override all
            DoExitApplication();
            base.OnExit(e);
        }

        protected void ShutDownApplication(bool? aRestart = false)
        {
            _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.ClosingApp, _appId);
            // The mutex is released before Restart launches the new process, so that process can
            // acquire it within its 2 second wait.
            StopServices();
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            if (InstantUpdate != null)
                InstantUpdate.Terminate = true;

            _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.ShuttingDownApp, _appId);

            if (NotifyIcon != null)
                NotifyIcon.Visible = false;

            // true restarts and then shuts down, false only shuts down, and null does neither.
            if (aRestart == true)
            {
                Restart();
                Current.Shutdown();
            }
            else if (aRestart == false)
            {
                Current.Shutdown();
            }
        }

        private bool StartServices()
        {
            _logger.Log(LogLevel.Trace, @"Mutex.WaitOne App '{0}', Handle '{1}'", _appId, _appMutex.SafeWaitHandle.DangerousGetHandle());

            try
            {
                // Waits up to 2000 ms for the other instance to release the mutex, which covers a
                // restarting predecessor that has not yet exited.
                if (!_appMutex.WaitOne(2000, false))
                {
                    _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.SingleInstanceError, _appId);
                    ShutDownApplication((bool?)false); // another instance exists!
                    return false;
                }
            }
            catch (AbandonedMutexException)
            {
                // An AbandonedMutexException still gives this thread ownership of the mutex, so
                // execution falls through and marks it as acquired.
                _logger.Log(LogLevel.Debug, BaseInstantUpdateAppResource.AbandonedMutexError, _appId);
                // felt into a big black hole where another process abandoned
                // the Mutex without releasing, we don't need to release agian
            }

            _mutexInitialized = true;
            return true;
        }

        private void StopServices()
        {
            _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.MutexReleaseApp, _appId);
            // Calling this a second time, for example from CanUpdate and again at exit, does
            // nothing because the flag was cleared on the first release.
            if (!_mutexInitialized)
                return;

            _appMutex.ReleaseMutex();
            _mutexInitialized = false;
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (!Debugger.IsAttached)
            {
                NameValueCollection nameValueCollection = new NameValueCollection()
                {
                    { @"Version", Assembly.GetExecutingAssembly().GetName().Version.ToString() }
                };
                _logger.Log(LogLevel.Fatal, e.ExceptionObject as Exception, Newtonsoft.Json.JsonConvert.SerializeObject(nameValueCollection.AllKeys.ToDictionary(k => k, k => nameValueCollection[k])));
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Trace.WriteLine(_appName + " Startup");
            Trace.Flush();

            base.OnStartup(e);

            if (NotifyIcon == null)
            {
                return;
            }
        }

        void UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is left false, so after logging the dispatcher exception still ends the
            // application.
            ReportException(e.Exception);
        }

        public void ReportException(Exception e)
        {
            if (!Debugger.IsAttached)
            {
                NameValueCollection nameValueCollection = new NameValueCollection()
                {
                    { @"Version", Assembly.GetExecutingAssembly().GetName().Version.ToString() }
                };
                _logger.Log(LogLevel.Fatal, e, Newtonsoft.Json.JsonConvert.SerializeObject(nameValueCollection.AllKeys.ToDictionary(k => k, k => nameValueCollection[k])));
            }
        }

        private void OnCloseMenuItemClick(object sender, EventArgs e)
        {
            ShutDownApplication((bool?)false);
        }

        static void DoExitApplication()
        {
            _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.BeginDoExitApp, _appName);
            // Removing a handler that was already removed by ShutDownApplication has no effect, so
            // both paths can run.
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.EndDoExitApp, _appName);
        }

        /// <summary>
        /// Unlike the nullable overload, this one neither releases the mutex nor hides the tray
        /// icon before calling Shutdown.
        /// </summary>
        private void ShutDownApplication(bool aRestart)
        {
            _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.BeginShutdown);

            DoExitApplication();

            if (aRestart)
                Restart();

            Current.Shutdown(); // close application
            _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.EndShutdown);
        }

        protected void Restart()
        {
            string exeName = AppsViewModel.GetInstance().Master.Read("ExeName");
            // The stored ExeName wins; without it the file name of the assembly that holds this
            // class is used.
            exeName ??= DoGetAppExeName();

            // Used only for a local install; the installed branch builds its own path from
            // InstallLocation.
            string restartApp = Path.Combine(DoGetAppPath(), exeName);
            _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.BeginRestart);

            if (AppsViewModel.GetInstance().Master.InstallationState == AppInstallState.eLocal)
            {
                _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.RestartingAppLocal, restartApp);
                Process.Start(restartApp);
            }
            else // eInstalled
            {
                // An installed app cannot be restarted without a recorded install location, so
                // this throws instead of guessing a folder.
                if (string.IsNullOrEmpty(AppsViewModel.GetInstance().Master.InstallLocation))
                {
                    throw new NotSupportedException(BaseInstantUpdateAppResource.NoInstallLocationError);
                }

                restartApp = Path.Combine(AppsViewModel.GetInstance().Master.InstallLocation, exeName);
                // The executable must exist under InstallLocation; otherwise NotSupportedException
                // is thrown and no process is started.
                if (File.Exists(restartApp)) // is installed in MS
                {
                    _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.RestartingAppMS, restartApp);
                    Process.Start(restartApp);
                }
                else
                {
                    throw new NotSupportedException(BaseInstantUpdateAppResource.NoExeName);
                }
            }

            _logger.Log(LogLevel.Trace, BaseInstantUpdateAppResource.EndRestart);
        }

        protected string DoGetAppPath()
        {
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            // GetExecutingAssembly is the assembly containing this class, so this is its folder,
            // which need not be the folder of the entry executable.
            return Path.GetDirectoryName(Path.GetFullPath(assemblyLocation));
        }

        protected string DoGetAppExeName()
        {
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            return Path.GetFileName(assemblyLocation);
        }

        protected virtual void UpdateTrayCaption()
        {
            // Rewrites the captions from the current resources after a language change; the index
            // guards skip this when the constructor built no menu.
            if (_menuItemCloseIndex >= 0)
            {
                // ATTENTION - this code is used to automate language change, so please be very carefull
                // when changing this context menu code
                NotifyIcon.ContextMenu.MenuItems[_menuItemCloseIndex].Text = TrayMenuResource.menuItemClose;
            }

            if (_menuItemRestartIndex >= 0)
            {
                NotifyIcon.ContextMenu.MenuItems[_menuItemRestartIndex].Text = TrayMenuResource.menuItemRestart;
            }

        }



        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Managed objects are disposed only from Dispose(), not from the finalizer, where
                // they may already be collected; the menu items go before the icon that owns the
                // menu.
                if (disposing)
                {
                    _menuItemClose?.Dispose();
                    _menuItemRestart?.Dispose();
                    notifyIcon?.Dispose();
                }

                disposedValue = true;
            }
        }

        ~BaseInstantUpdateApp()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Dispose(true) has already freed everything, so the finalizer is suppressed.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
