/*
 * Runs a background polling loop that first checks the main app for an update, then syncs and
 * updates each registered add-in, and then waits for a delay chosen by version type. StartThread
 * launches the loop once. Setting Terminate to true stops it and blocks the caller until the
 * thread ends. The CanUpdate, UpdateFailed and UpdateDone events are raised on the worker thread
 * with no null check, so the ones reached need handlers before StartThread. Add-in names come from
 * two current-user registry keys, and changes to the shared app collection are queued to the UI
 * dispatcher.
 */
using Azure.Storage.Blobs;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Windows;
using MITEMEX.App;
using MITEMEX.Azure;
using MITEMEX.Data;
using MITEMEX.Localization;
using MITEMEX.Properties;
using MITEMEX.ViewModels;
using NLog.Fluent;

namespace MITEMEX.Net
{
    public class InstantUpdate : ObservableObject
    {
        /// <summary>
        /// Both keys are read. Names from the second are appended to the first key's list only when
        /// not already present, compared case-sensitively.
        /// </summary>
        private const string csInstalledAddinsKeys = @"Software\Solritia Dalnovik\Addins\";
        private const string csAltInstalledAddinsKeys = @"Software\MELRILIX\Addins\";

        // background thread
        private readonly Thread m_Thread;

        // terminate thread if true
        private bool m_Terminate;

        // can update event
        public event CanUpdateHandler CanUpdate;

        // update failed event
        public event UpdateFailedHandler UpdateFailed;

        // update done event
        public event UpdateDoneHandler UpdateDone;

        // constructor
        public InstantUpdate()
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, "Building InstantUpdate");
            // don't terminate
            this.m_Terminate = false;

            // build a new thread
            this.m_Thread = new Thread(this.ThreadStart);

            //Don't simulate updates
            this.SimulateUpdate = false;
        }

        /// <summary>
        /// Call once only, because Thread.Start on a thread that has already started throws
        /// ThreadStateException.
        /// </summary>
        public void StartThread()
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, "InstantUpdate Thread Start");
            // start thread
            this.m_Thread.Start();
        }

        // terminate the thread?
        public bool Terminate
        {
            get
            {
                return this.m_Terminate;
            }
            set
            {
                // set the value
                this.m_Terminate = value;

                // if true, join thread
                if (this.m_Terminate == true)
                {
                    // The caller waits until the loop sees the flag, which can take up to a second
                    // of sleep plus a full round of update checks.
                    this.m_Thread.Join();
                }
            }
        }

        // private logger
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        // the thread start function
        private void ThreadStart()
        {
            while (this.m_Terminate == false)
            {
                // Re-initialised every round, before the culture lookups used below.
                LocalizationHelper.Initialize();
                m_logger.Log(LogLevel.Trace,"Tick");
                // True means the master updated or an update is being simulated. The field is set
                // directly rather than through Terminate, whose setter would Join this same
                // thread. The loop then ends and UpdateDone is raised.
                if (CheckMasterAppForUpdate())
                {
                    this.m_Terminate = true;
                    continue;
                }
                //Update Add-ins
                CheckSlaveAppsForUpdate();

                // wait for the environment's sleep time, one second at a time.
                int intTotalSleepTime;
                // Example: VersionType "QC" lowercases to "qc" and selects SleepTimerQC. Any value
                // that is not dev, stg or qc uses the prod timer.
                switch (TPApp.Instance.VersionType.ToLower(LocalizationHelper.GetCurrentCulture()))
                {
                    case "dev":
                        intTotalSleepTime = Settings.Default.SleepTimerDev;
                        break;
                    case "stg":
                        intTotalSleepTime = Settings.Default.SleepTimerStg;
                        break;
                    case "qc":
                        intTotalSleepTime = Settings.Default.SleepTimerQC;
                        break;
                    default:
                        intTotalSleepTime = Settings.Default.SleepTimerProd;
                        break;
                }
                // The total is in milliseconds and is slept in one-second steps, so Terminate or
                // SimulateUpdate is noticed within a second. For example, 90500 gives 90
                // iterations and drops the 500 ms remainder, and any value under 1000 skips the
                // wait.
                for (int i = 0; i < (intTotalSleepTime / 1000); i++)
                {
                    if (this.SimulateUpdate || this.Terminate)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
            }
            // Raised on the worker thread once the loop ends, whether through Terminate or through
            // a master update.
            this.UpdateDone();
        }

        private static void CheckSlaveAppsForUpdate()
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, "InstantUpdate check for update on add-ins");
            // Nothing is synced until a master app exists.
            if (Singleton<AppsViewModel>.GetInstance()?.Master != null)
            {
                // open current user subkey
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(csInstalledAddinsKeys);
                // Stays empty when the first key is absent.
                List<string> subkeys = new();
                if (rk != null)
                {
                    subkeys = rk.GetSubKeyNames().ToList();
                    rk.Close();
                    rk.Dispose();
                    rk = null;
                }

                rk = Registry.CurrentUser.OpenSubKey(csAltInstalledAddinsKeys);
                if (rk != null)
                {
                    foreach (string subkey in rk.GetSubKeyNames())
                    {
                        if(!subkeys.Contains(subkey)) subkeys.Add(subkey);
                    }
                    rk.Close();
                    rk.Dispose();
                    rk = null;
                }

                // remove the apps that are no longer registered
                IEnumerable<AppViewModel> actualApps = null;
                // Apps whose NameSpace matches no registry key, ignoring case, are copied to a
                // list under the lock. Each removal is then queued on the dispatcher, which takes
                // the lock again.
                lock (Singleton<AppsViewModel>.GetInstance().AppCollectionLock)
                {
                    actualApps = Singleton<AppsViewModel>.GetInstance().AppCollection.Where(app => !subkeys.Contains(app.NameSpace, StringComparer.InvariantCultureIgnoreCase)).ToList();
                }
                foreach (var app in actualApps)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        lock (Singleton<AppsViewModel>.GetInstance().AppCollectionLock)
                        {
                            Singleton<AppsViewModel>.GetInstance().AppCollection.Remove(app);
                        }
                    });
                }

                // for each subkey, add to master collection if not already there
                var addins = subkeys.Where(it => it.ToLower(LocalizationHelper.GetCurrentCulture()) != Singleton<AppsViewModel>.GetInstance().Master.NameSpace);
                // Skips the master's own key. The lowercased key is compared to Master.NameSpace
                // exactly, so this only excludes it when that NameSpace is lower case.
                foreach (var slave in addins)
                {
                    AppViewModel app = null;

                    lock (Singleton<AppsViewModel>.GetInstance().AppCollectionLock)
                    {
                        // Matches when NameSpace equals the lowercased key exactly.
                        app = Singleton<AppsViewModel>.GetInstance().AppCollection.FirstOrDefault(it => it.NameSpace == slave.ToLower(LocalizationHelper.GetCurrentCulture()));
                    }

                    if (app == null)
                    {
                        // The new app is loaded and checked on this thread straight away, while
                        // adding it to the collection is only queued on the dispatcher.
                        app = new AppViewModel(slave, false);
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                            lock (Singleton<AppsViewModel>.GetInstance().AppCollectionLock)
                            {
                                Singleton<AppsViewModel>.GetInstance().AppCollection.Add(app);
                            }
                        });
                    }

                    // load it
                    app.Load(false);
                    try
                    {
                        app.CheckAndDoUpdate();
                    }
                    catch (NotSupportedException)
                    {
                        // A NotSupportedException from the update check drops the app. The removal
                        // happens here on the worker thread, under the lock.
                        lock (Singleton<AppsViewModel>.GetInstance().AppCollectionLock)
                        {
                            Singleton<AppsViewModel>.GetInstance().AppCollection.Remove(app);
                        }
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the loop should stop, which happens when the master applied an update
        /// or SimulateUpdate is set.
        /// </summary>
        private bool CheckMasterAppForUpdate()
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, "InstantUpdate check Master App Update");
            bool bCancel = false;

            // is there a master app?
            if (Singleton<AppsViewModel>.GetInstance()?.Master != null)
            {
                // load the master app
                Singleton<AppsViewModel>.GetInstance().Master.Load(false);

                // can the app update?
                if (this.CanUpdate() == true)
                {
                    // yes, do a check and update, if it happens we have to exit

                    if (Singleton<AppsViewModel>.GetInstance().Master.CheckAndDoUpdate())
                    {
                        bCancel = true;
                    }
                    else
                    {
                        // When no update was applied, a client for the "bin" container is built
                        // from the SAS setting. A construction error leaves it null, and the
                        // container is probed before the app store is consulted.
                        BlobContainerClient client = null;
                        try { client = new BlobContainerClient(Settings.Default.TaxprepPlusSAS, "bin"); } catch { }
                        if (client != null && AzureUtils.AzureAvailable(client))
                        {
                            AboutViewModel aboutViewModel = TPApp.Instance.Model;
                            if (aboutViewModel != null)
                            {
                                // The store stays locked for the scan and is unlocked in finally
                                // even if the scan throws.
                                aboutViewModel.AppStore.Lock();
                                try
                                {
                                    // UpdateFailed fires only when no store entry's namespace,
                                    // with the environment removed, equals "error" ignoring case.
                                    // An empty store also flags the master for forced uninstall
                                    // before the event is raised.
                                    if (aboutViewModel.AppStore.AppStoreCollection.FirstOrDefault(it => AppViewModel.RemoveEnvFromNameSpace(it.NameSpace).Equals("error", StringComparison.OrdinalIgnoreCase)) == null)
                                    {
                                        if (!aboutViewModel.AppStore.AppStoreCollection.Any())
                                        {
                                            Singleton<AppsViewModel>.GetInstance().Master.ForceUninstall = true;
                                        }
                                        UpdateFailed();
                                    }
                                }
                                finally
                                {
                                    aboutViewModel.AppStore.Unlock();
                                }
                            }
                        }
                    }
                }

                // if simulating an update, exit
                if (this.SimulateUpdate == true)
                {
                    // Simulation stops the loop even when no update took place.
                    bCancel = true;
                }
            }

            return bCancel;
        }

        // simulate an update
        public bool SimulateUpdate { get; set; }
    }
}
