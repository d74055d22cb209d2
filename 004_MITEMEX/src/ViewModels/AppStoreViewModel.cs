/*
 * Keeps an observable list of app store entries in step with manifests downloaded from Azure blob
 * storage, and links each entry to the matching installed app. Installed products are found first,
 * their firm info is downloaded, and each firm's store manifest is read and filtered to the
 * products actually installed. BuildAppStoreCollection then diffs that list against the current
 * collection and runs once at construction and again on each timer tick, marshalled to the UI
 * dispatcher. AppCollectionChanged keeps the links current as apps are added or removed. Both
 * paths hold the monitor on the store collection, and BuildAppStoreCollection also takes the apps
 * collection lock inside it.
 */
namespace MITEMEX.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using global::Azure.Storage.Blobs;
    using App;
    using Azure;
    using Data;
    using Localization;
    using Newtonsoft.Json;
    using NLog;
    using Properties;
    using Taxprep;
    using Utils;

    using Timer = System.Timers.Timer;

    /// <summary>
    /// Returns the ViewModel for the Apps
    /// </summary>
    /// <remarks>Implements an Observable Object that stores new installations</remarks>
    public class AppStoreViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Built disabled; the SpecialInstallNameSpace setter enables it once a non-empty namespace
        /// is set.
        /// </summary>
        private readonly DelegateCommand _specialInstallCommand;
        private readonly DelegateCommand _generateExceptionCommand;
        /// <summary>
        /// Fires on a thread-pool thread at the interval chosen per version type in the
        /// constructor, and is disposed by Dispose(true).
        /// </summary>
        private readonly Timer Timer;
        private string _specialInstallNameSpace;
        /// <summary>
        /// Backing field and also the object that Lock and Unlock use as a monitor, so every caller
        /// synchronizes on the current collection instance.
        /// </summary>
        private ObservableCollection<AppStoreEntryViewModel> _appStoreCollection;

        /// <summary>
        /// Any new AppStore need to be updated
        /// </summary>
        public event EventHandler AppStoreUpdated;

        /// <summary>
        /// Builds the AppStore ViewModel
        /// </summary>
        public AppStoreViewModel()
        {
            // A zero timeout makes cached DNS resolutions expire immediately, so each blob request
            // resolves the host again.
            ServicePointManager.DnsRefreshTimeout = 0;
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace,
                "Building app store view model");
            _specialInstallCommand = new DelegateCommand(ExecuteSpecialInstall)
                                         {
                                             IsEnabled = false
                                         };
            SpecialInstallCommand = _specialInstallCommand;

            _generateExceptionCommand = new DelegateCommand(ExecuteGenerateException);
            GenerateExceptionCommand = _generateExceptionCommand;

            AppStoreCollection = new ObservableCollection<AppStoreEntryViewModel>();
            // Shared with the AppsViewModel singleton; changes to it arrive through
            // AppCollectionChanged, which is subscribed before the first build so no add or remove
            // is missed.
            AppCollection = Singleton<AppsViewModel>.GetInstance().AppCollection;
            AppCollection.CollectionChanged += AppCollectionChanged;

            // The first build runs synchronously on the constructing thread, so the collection is
            // filled before the timer can start a rebuild.
            BuildAppStoreCollection();

            // The version type is lowercased and matched exactly; any value other than dev, stg or
            // qc uses the production setting.
            var updateManifestSetting = (TPApp.Instance.VersionType.ToLower(LocalizationHelper.GetCurrentCulture())) switch
            {
                "dev" => Settings.Default.UpdateManifestDev,
                "stg" => Settings.Default.UpdateManifestStg,
                "qc" => Settings.Default.UpdateManifestQC,
                _ => Settings.Default.UpdateManifestProd
            };

            // The setting is passed as the timer interval in milliseconds; AutoReset keeps it
            // firing repeatedly until disposed.
            Timer = new Timer(updateManifestSetting);

            Timer.Elapsed += UpdateAppStoreCollection;
            Timer.AutoReset = true;
            Timer.Enabled = true;
        }

        /// <summary>
        /// Timer callback that runs off the UI thread and only schedules the rebuild on the WPF
        /// dispatcher.
        /// </summary>
        private void UpdateAppStoreCollection(object sender, System.Timers.ElapsedEventArgs e)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, "Updating app store list");

            // BeginInvoke only queues the rebuild, so AppStoreUpdated below is raised before the
            // queued rebuild has run; with no current Application, nothing is rebuilt but the
            // event still fires.
            Application.Current?.Dispatcher.BeginInvoke(new Action(BuildAppStoreCollection));

            AppStoreUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Diffs the downloaded manifest list against AppStoreCollection in place. Removed entries
        /// leave their positions for new ones, so the order shown stays stable. Example: collection
        /// [A, B, C] and manifest [A, C2, D], where C2 differs from C. B and C are removed, with
        /// recorded indexes [1, 2]. C2 is inserted at 1 and D at 2, which gives [A, C2, D].
        /// </summary>
        private void BuildAppStoreCollection()
        {
            // Network and file work happens before the lock is taken, so the monitor is held only
            // for the diff.
            var appStoreList = UpdateManifestFile();

            var itemToRemove = new List<AppStoreEntryViewModel>();

            var indexesToRemove = new List<int>();

            var hasChange = false;
            Lock();
            try
            {
                // An entry is kept only if some manifest entry compares equal. Each comparison may
                // download a cohort blob and may overwrite the entry's SupportedVersions as a side
                // effect.
                foreach (var appStoreEntry in from appStoreEntry in AppStoreCollection
                                              let entryStatus =
                                                  appStoreList.Any(manifestEntry =>
                                                      CompareAppStoreEntryViewModel(appStoreEntry, manifestEntry))
                                              where !entryStatus
                                              select appStoreEntry)
                {
                    // Indexes are recorded before any removal, so they refer to positions in the
                    // original collection.
                    indexesToRemove.Add(AppStoreCollection.IndexOf(appStoreEntry));
                    itemToRemove.Add(appStoreEntry);
                }

                foreach (var removedAppStoreEntry in itemToRemove)
                {
                    if (removedAppStoreEntry.AppInstall != null)
                    {
                        // Clears the linked installed app's supported versions before the entry is
                        // dropped.
                        removedAppStoreEntry.AppInstall.SupportedVersions = new Collection<SupportedVersion>();
                    }

                    AppStoreCollection.Remove(removedAppStoreEntry);
                    hasChange = true;
                }

                // Computed after the removals, so the manifest entries are compared only against
                // entries that survived.
                var entriesToAdd = (from manifestEntry in appStoreList
                                    let manifestStatus =
                                        AppStoreCollection.Any(appStoreEntry =>
                                            CompareAppStoreEntryViewModel(appStoreEntry, manifestEntry))
                                    where !manifestStatus
                                    select manifestEntry).ToList();

                var count = 0;

                foreach (var addedEntry in entriesToAdd)
                {
                    hasChange = true;
                    // New entries take the freed positions in order while any are left; the rest
                    // are appended at the end.
                    if (indexesToRemove.Count > count)
                    {
                        AppStoreCollection.Insert(indexesToRemove[count], addedEntry);
                        count++;
                    }
                    else
                    {
                        AppStoreCollection.Add(addedEntry);
                    }
                }

                // With no structural change, relinking is still forced when some auto-install
                // entry has no installed app under its exact namespace and has not been linked
                // yet.
                if (!hasChange)
                {
                    var count2 = 0;
                    // Taken while the store monitor is already held; the same order, store lock
                    // then apps lock, recurs below.
                    lock (Singleton<AppsViewModel>.GetInstance().AppCollectionLock)
                    {
                        count2 = AppStoreCollection.Count(appStoreEntry2 =>
                            !AppCollection.Any(appViewModel2 => appViewModel2.NameSpace == appStoreEntry2.NameSpace) &&
                            appStoreEntry2.AutoInstall && appStoreEntry2.AppInstall == null);
                    }

                    hasChange = count2 > 0;
                }

                if (hasChange)
                {
                    // Links each entry to the installed app whose namespace equals the entry's
                    // namespace with its environment stripped, ignoring case. Existing links are
                    // left alone when no match is found.
                    foreach (var appStoreEntry in AppStoreCollection)
                    {
                        AppViewModel match = null;

                        lock (Singleton<AppsViewModel>.GetInstance().AppCollectionLock)
                        {
                            match = AppCollection.FirstOrDefault(
                                appViewModel => String.Compare(appViewModel.NameSpace,
                                    StripEnv(appStoreEntry.NameSpace),
                                    StringComparison.OrdinalIgnoreCase) == 0);
                        }

                        if (match != null)
                        {
                            appStoreEntry.AppInstall = match;
                        }
                    }
                }
            }
            finally
            {
                // Always releases the monitor taken by Lock, including when a comparison or insert
                // throws.
                Unlock();
            }
        }

        /// <summary>
        /// Equality test used by the diff. When the entries match on everything except supported
        /// versions, it also copies the manifest's supported versions into appEntry. It can also
        /// set manifestEntry.CohortVersion, so it is not free of side effects.
        /// </summary>
        private static bool CompareAppStoreEntryViewModel(AppStoreEntryViewModel appEntry,
            AppStoreEntryViewModel manifestEntry)
        {
            // An entry with a cohort downloads that cohort's JSON on every comparison. A version
            // parsed from it replaces CohortVersion; a missing blob or an unparsable version
            // leaves the previous value.
            if (!String.IsNullOrEmpty(manifestEntry.Cohort))
            {
                try
                {
                    var appViewModel = new AppViewModel(manifestEntry.NameSpace, false);
                    // The blob path is the lowercased namespace, then the cohort name, then
                    // ".json", inside the "cohorts" container.
                    var container = new BlobContainerClient(Settings.Default.TaxprepPlusSAS, "cohorts");
                    var cohortString =
                        Azure.AzureUtils.GetBlobText(container,
                            appViewModel.NameSpaceToLower() + "/" + manifestEntry.Cohort + ".json");
                    if (cohortString != null)
                    {
                        var Cohort = JsonConvert.DeserializeObject<Cohort>(cohortString,
                            new JsonSerializerSettings
                            {
                                TypeNameHandling = TypeNameHandling.None
                            });
                        
                        if (Version.TryParse(Cohort.Version, out var cohortVersion))
                        {
                            manifestEntry.CohortVersion = cohortVersion;
                        }
                    }
                }
                catch (Exception e)
                {
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, e);
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, e.Message);
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, e.StackTrace);
                    if (e.InnerException != null)
                    {
                        LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, e.InnerException.Message);
                        LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, e.InnerException.StackTrace);
                    }
                }
            }

            // True when appEntry has an environment list and each of its environments appears with
            // the same Name and Default in the manifest's list. A null list on either side gives
            // false; an empty appEntry list gives true.
            var environmentsAreSame =
                (appEntry.Environments?.All(envs => manifestEntry.Environments?.Any(manEnvs =>
                        envs.Default == manEnvs.Default && envs.Name == manEnvs.Name) ==
                    true) ?? false);

            var infosAreSame = true;

            // Each info of appEntry must have an identical info in the manifest. Extra infos on
            // the manifest side do not break equality.
            foreach (var appInfos in appEntry.Infos)
            {
                var infosStatus = false;

                foreach (var _ in manifestEntry.Infos.Where(manifestInfos =>
                    appInfos.Caption == manifestInfos.Caption && appInfos.Culture == manifestInfos.Culture &&
                    appInfos.Description == manifestInfos.Description &&
                    appInfos.LandingPage == manifestInfos.LandingPage &&
                    appInfos.Supported == manifestInfos.Supported))
                {
                    infosStatus = true;
                }

                if (infosStatus)
                {
                    continue;
                }

                infosAreSame = false;

                break;
            }

            var currentInfoIsSame = appEntry.CurrentInfo.Caption == manifestEntry.CurrentInfo.Caption &&
                                    appEntry.CurrentInfo.Culture == manifestEntry.CurrentInfo.Culture &&
                                    appEntry.CurrentInfo.Description == manifestEntry.CurrentInfo.Description &&
                                    appEntry.CurrentInfo.LandingPage == manifestEntry.CurrentInfo.LandingPage &&
                                    appEntry.CurrentInfo.Supported == manifestEntry.CurrentInfo.Supported;

            // Checked separately from result; a null list on appEntry counts as different, so it
            // gets replaced below when everything else matches.
            var supportedVersionsAreSame = appEntry.SupportedVersions != null && appEntry.SupportedVersions.All(version =>
                manifestEntry.SupportedVersions != null &&
                manifestEntry.SupportedVersions.Any(it =>
                    it.Version == version.Version && it.RegKeyRoot == version.RegKeyRoot));

            // Captions only need one to contain the other, so "Tax" and "Tax Pro" match. All other
            // listed fields must be equal.
            var result = appEntry.NameSpace == manifestEntry.NameSpace && environmentsAreSame &&
                         infosAreSame && currentInfoIsSame
                         && (appEntry.Caption.Contains(manifestEntry.Caption) ||
                             manifestEntry.Caption.Contains(appEntry.Caption)) &&
                         appEntry.Icon == manifestEntry.Icon && appEntry.Cohort == manifestEntry.Cohort &&
                         appEntry.CohortVersion == manifestEntry.CohortVersion &&
                         appEntry.NetworkVersion == manifestEntry.NetworkVersion;

            // This tries to fix the app store issue.  if environment are same, but 
            // supported versions aren't (network structure changed for example)
            // Need to update supported version, and if the app is already installed,
            // update the app supported version so that update icon will appear.
            // Kind of a hack, but what can you do without restating...
            if (result && !supportedVersionsAreSame)
            {
                appEntry.SupportedVersions = manifestEntry.SupportedVersions;
                if (appEntry.AppInstall != null)
                {
                    appEntry.AppInstall.SupportedVersions = new Collection<SupportedVersion>();
                    foreach (var version in appEntry.SupportedVersions)
                    {
                        // The version text is split on spaces and only its first three words are
                        // used, reordered so the second word comes first. For example, "X Y Z"
                        // becomes "Y X Z".
                        var supportedVersionCache = version.Version.Split(' ');
                        appEntry.AppInstall.SupportedVersions.Add(new SupportedVersion
                        {
                            Version = supportedVersionCache[1] + ' ' + supportedVersionCache[0] + ' ' + supportedVersionCache[2],
                            RegKeyRoot = version.RegKeyRoot
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a new or fetch the manifest file of the firm.
        /// </summary>
        /// <returns>Information about the app store for AppStoreViewModle to display in the app store</returns>
        private static List<AppStoreEntryViewModel> UpdateManifestFile()
        {
            // Downloaded firm info files are cached under the temp folder in
            // Taxprep.Plus\FirmInfo, which is created if it does not exist.
            var folder = Path.Combine(Path.GetTempPath(), "Taxprep.Plus");

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var pathExePath = Path.Combine(folder, "FirmInfo");

            if (!Directory.Exists(pathExePath))
            {
                Directory.CreateDirectory(pathExePath);
            }

            try
            {
                var windowsInstaller = new WindowsInstaller();
                var installations = windowsInstaller.TaxprepInstallations;
                // An empty installation list is logged only when the installer reports an error.
                if (installations.Count == 0 && windowsInstaller.LastError != null)
                {
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Debug, windowsInstaller.LastError);
                }

                var downloadedJsons = new List<string>();
                var container = new BlobContainerClient(Settings.Default.TaxprepPlusSAS, "firminfo");
                foreach (var installation in installations)
                {
                    // Don't fetch known non-existent apps
                    if (String.IsNullOrWhiteSpace(installation.UnlockCode))
                    {
                        continue;
                    }

                    // Don't query for apps that aren't installed
                    var installationInfo = new ProductInstallation(installation.ProductIDToString(true));
                    // The flag is written back onto the installation because the manifest filter
                    // below accepts only installations marked installed.
                    installation.IsInstalled = installationInfo.IsInstalled;
                    if (!installationInfo.IsInstalled)
                    {
                        continue;
                    }
                    
                    // Each firm info file is named after the product ID formatted by
                    // ProductIDToString(false), so a later download for the same product
                    // overwrites the earlier file.
                    var jsonPath = Path.Combine(pathExePath, "{0}.json");
                    var prodString = installation.ProductIDToString(false);
                    jsonPath = String.Format(LocalizationHelper.GetCurrentCulture(), jsonPath, prodString);
                    try
                    {
                        // The firm info blob is addressed by namespace and unlock code in the
                        // "firminfo" container. A null result means the blob is missing, and
                        // nothing is written.
                        var jsonString = Azure.AzureUtils.GetBlobText(container, installation.NameSpace + "/" +
                                                                                 installation.UnlockCode + ".json");
                        if (jsonString != null)
                        {
                            File.WriteAllText(jsonPath, jsonString);
                            downloadedJsons.Add(jsonPath);
                        }
                    }

                    // Assume record is misssing or simply doesn't exist
                    catch (Exception e)
                    {
                        LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, e,
                            "Error on Firm info Download: " + installation.NameSpace + "/" + installation.UnlockCode +
                            ".json");
                    }
                }

                // Get all firm info and get their value in dictionary
                var firmInfo = new Dictionary<string, string>();

                // Only files written in this call are parsed. When two files share a firm number,
                // the first one's organization name is kept.
                foreach (var json in downloadedJsons)
                {
                    try
                    {
                        dynamic stuff = JsonConvert.DeserializeObject(File.ReadAllText(json),
                            new JsonSerializerSettings
                            {
                                TypeNameHandling = TypeNameHandling.None
                            });

                        // Sanity check to ensure the firm number was found
                        if (!String.IsNullOrWhiteSpace(stuff.CustomerInfo.NO.Value) &&
                            !firmInfo.ContainsKey(stuff.CustomerInfo.NO.Value))
                        {
                            firmInfo.Add(stuff.CustomerInfo.NO.Value, stuff.CustomerInfo.ORGANIZATION_NAME.Value);
                        }
                    }
                    catch (Exception e)
                    {
                        LogManager.GetCurrentClassLogger().Log(LogLevel.Error, e,
                            "Error on Firm info parsing, attempted to read firm info from : " + json +
                            " in Json format with value : " + System.IO.File.ReadAllText(json) + " ");
                    }
                }

                // No firm info found, retry...
                if (firmInfo.Count == 0)
                {
                    // The placeholder is returned when none of the firm info files yielded a firm
                    // number.
                    return FallbackOnError();
                }

                container = new BlobContainerClient(Settings.Default.TaxprepPlusSAS, "appstore");
                var appList = new List<AppStoreEntryViewModel>();

                // Get all the firm Info ID
                foreach (var firm in firmInfo)
                {
                    // The firm number is passed through HardCodedHandler.ResolveValue, with the
                    // number itself also as the third argument, to get the manifest blob name in
                    // the "appstore" container.
                    var id = HardCodedHandler.ResolveValue(firm.Key, "FirmId", firm.Key);
                    var manifestString = Azure.AzureUtils.GetBlobText(container, id + ".json");
                    if (manifestString != null)
                    {
                        // Overwritten for each firm that has a manifest, so the last such firm
                        // ends up as the current firm.
                        TPApp.Instance.FirmID = firm.Key;
                        TPApp.Instance.FirmName = firm.Value;

                        var project = JsonConvert.DeserializeObject<List<AppStoreEntryViewModel>>(manifestString,
                            new JsonSerializerSettings
                            {
                                TypeNameHandling = TypeNameHandling.None
                            });
                        foreach (var appStoreEntry in project)
                        {
                            // Entries are deduplicated by namespace without its environment, so
                            // the first firm listing an app wins and later firms' copies are
                            // skipped.
                            if (appList.Any(it => AppViewModel.RemoveEnvFromNameSpace(it.NameSpace) ==
                                                  AppViewModel.RemoveEnvFromNameSpace(appStoreEntry.NameSpace)))
                            {
                                continue;
                            }

                            // An entry is kept when any of its supported versions, lowercased,
                            // equals the ProductName of an installation marked installed; one
                            // match is enough.
                            foreach (var supportedVersion in appStoreEntry.SupportedVersions)
                            {
                                if (installations.Any(it =>
                                    supportedVersion.Version.ToLower(LocalizationHelper.GetCurrentCulture()) ==
                                    it.ProductName && it.IsInstalled))
                                {
                                    appList.Add(appStoreEntry);
                                    break;
                                }
                            }
                        }
                    }
                }

                // Used when no firm had a manifest and no FirmID was already set on the shared
                // instance; the first firm read is taken.
                if (String.IsNullOrEmpty(TPApp.Instance.FirmID))
                {
                    TPApp.Instance.FirmID = firmInfo.First().Key;
                    TPApp.Instance.FirmName = firmInfo.First().Value;
                }

                return appList;
            }

            // Something went wrong
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Log(LogLevel.Trace,e.Message);
                LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, e.StackTrace);
                if (e.InnerException != null)
                {
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, e.InnerException.Message);
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, e.InnerException.StackTrace);
                }

                // Any exception, including a directory or JSON failure, results in the same
                // placeholder list as finding no firm.
                return FallbackOnError();
            }
        }

        /// <summary>
        /// Builds a single entry with namespace "error.prod" and English and French captions from
        /// resources. BuildAppStoreCollection diffs it like any other manifest entry.
        /// </summary>
        private static List<AppStoreEntryViewModel> FallbackOnError()
        {
            var info1 = new Info
            {
                Culture = AppStoreViewModelResource.FakeProductCultureEN,
                Caption = AppStoreViewModelResource.FakeProductCaptionEN,
                Description = AppStoreViewModelResource.FakeProductDescriptionEN
            };
            var info2 = new Info
            {
                Culture = AppStoreViewModelResource.FakeProductCultureFR,
                Caption = AppStoreViewModelResource.FakeProductCaptionFR,
                Description = AppStoreViewModelResource.FakeProductDescriptionFR
            };
            var infoCollection = new Collection<Info>
            {
                info1,
                info2
            };
            var appEntry = new AppStoreEntryViewModel
            {
                NameSpace = "error.prod",
                Infos = infoCollection
            };
            return new List<AppStoreEntryViewModel>
            {
                appEntry
            };
        }

        private void AppCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Uses the removed items when there are any, otherwise the added items, and the action
            // decides whether links are made or cleared.
            var collection = e.OldItems ?? e.NewItems;

            foreach (AppViewModel item in collection)
            {
                // Locks per item, so the monitor is released between items.
                Lock();
                try
                {
                    // Matches the installed app's namespace against each store namespace with its
                    // environment stripped, ignoring case. Example: app "foo" matches store entry
                    // "Foo.Dev".
                    var appStore = AppStoreCollection.FirstOrDefault(
                        it => String.Compare(item.NameSpace, StripEnv(it.NameSpace), StringComparison.OrdinalIgnoreCase) == 0);

                    if (appStore != null)
                    {
                        switch (e.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                                appStore.AppInstall = item;
                                break;
                            case NotifyCollectionChangedAction.Remove:
                                appStore.AppInstall = null;
                                appStore.IsInstalled = false;
                                break;
                            default:
                                // Actions other than Add and Remove are rejected, but only when
                                // the item matched a store entry.
                                throw new NotSupportedException();
                        }
                    }
                    else
                    {
                        // An installed app with no store entry gets an empty supported version
                        // list.
                        item.SupportedVersions = new Collection<SupportedVersion>();
                    }
                }
                finally
                {
                    Unlock();
                }
            }
        }

        /// <summary>
        /// Gets the special install command
        /// </summary>
        public ICommand SpecialInstallCommand { get; protected set; }

        /// <summary>
        /// Generate Throws Exceptions Command
        /// </summary>
        public ICommand GenerateExceptionCommand { get; protected set; }

        /// <summary>
        /// Gets the national install command
        /// </summary>
        public ICommand InstallCommand { get; protected set; }

        /// <summary>
        /// Gets or sets the special install namespace for future releases of TaxPrep+
        /// </summary>
        public string SpecialInstallNameSpace
        {
            get => _specialInstallNameSpace;

            set
            {
                // Nothing else happens when the value is unchanged. Otherwise the command is
                // enabled exactly when the new namespace is non-empty.
                if (!UpdateIfDifferent(ref _specialInstallNameSpace, value, "SpecialInstallNameSpace"))
                {
                    return;
                }

                _specialInstallCommand.IsEnabled =
                    _specialInstallNameSpace.Length > 0;
            }
        }

        /// <summary>
        /// Gets the app collection
        /// </summary>
        public ObservableCollection<AppViewModel> AppCollection { get; }

        /// <summary>
        /// Gets or sets the App Store collection
        /// </summary>
        public ObservableCollection<AppStoreEntryViewModel> AppStoreCollection
        {
            get => _appStoreCollection;

            private set
            {
                // Only the constructor assigns this, which keeps the monitor object used by Lock
                // and Unlock from changing later.
                UpdateIfDifferent(ref _appStoreCollection, value, nameof(AppStoreCollection));
            }
        }

        /// <summary>
        /// lock to update ressource
        /// </summary>
        public void Lock()
        {
            // Monitor is reentrant, so a thread already holding the lock can call this again, but
            // each Lock needs a matching Unlock on the same thread.
            Monitor.Enter(_appStoreCollection);
        }

        /// <summary>
        /// unlock to update ressource
        /// </summary>
        public void Unlock()
        {
            // Throws SynchronizationLockException if the calling thread does not hold the monitor.
            Monitor.Exit(_appStoreCollection);
        }

        /// <summary>
        /// Returns the App Master corresponding to localization culture
        /// </summary>
        public static AppViewModel AppMaster => Singleton<AppsViewModel>.GetInstance().Master;

        /// <summary>
        /// Handling special install for future release of TaxPrep+
        /// </summary>
        /// <param name="arg">The string arg is unused in teh current version.</param>
        private void ExecuteSpecialInstall(object arg)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace,
                "Installing custom app : " + SpecialInstallNameSpace);
            // A zero version and an empty product ID are assigned below instead of real values.
            var appProductID = Guid.Empty;
            var appVersion = new Version(0, 0, 0, 0);
            var appViewModel = new AppViewModel(SpecialInstallNameSpace, false);
            // A namespace not registered yet is registered as a store install does.
            appViewModel.Load(string.IsNullOrEmpty(appViewModel.RegKeyRoot));
            var appEnvironment = GetEnv(SpecialInstallNameSpace);
            // The same environment already installed only shows a message. A different environment
            // keeps the product ID and resets the version and environment.
            if (appViewModel.InstallationState == AppInstallState.eInstalled &&
                appViewModel.Environment == appEnvironment)
            {
                MessageBox.Show(AppStoreViewModelResource.messageAlreadyInstall);
                return;
            }

            if (appViewModel.InstallationState == AppInstallState.eInstalled)
            {
                appViewModel.Version = appVersion;
                appViewModel.Environment = appEnvironment;
                return;
            }

            // A namespace that is not installed also gets the empty product ID.
            appViewModel.Version = appVersion;
            appViewModel.ProductID = appProductID;
            appViewModel.Environment = appEnvironment;
        }

        /// <summary>
        /// Logs a fatal test exception
        /// </summary>
        /// <param name="arg">unused parameter</param>
        private void ExecuteGenerateException(object arg)
        {
            // The exception is logged at Fatal level and never thrown, so the app keeps running.
            LogManager.GetCurrentClassLogger().Log(LogLevel.Fatal, new Exception("Test Taxprep Plus"));
        }

        /// <summary>
        /// Strips the environment from the namespace
        /// </summary>
        /// <param name="fullnameSpace">The full namespace to strip</param>
        /// <returns>the namespace cleared from its environment tynpe</returns>
        public static string StripEnv(string fullnameSpace)
        {
            // The result is always lowercase, and Replace removes every occurrence of the
            // dot-prefixed environment. Example: "Foo.Dev" gives env "dev" and then "foo". A
            // namespace with no known suffix has ".prod" removed.
            var env = GetEnv(fullnameSpace).ToLower(LocalizationHelper.GetCurrentCulture());
            fullnameSpace = fullnameSpace.ToLower(LocalizationHelper.GetCurrentCulture());
            return fullnameSpace.Replace("." + env, "");
        }

        /// <summary>
        /// Gets the environment from the namespace
        /// </summary>
        /// <param name="nameSpace">The namespace from where to gets its env type</param>
        /// <returns>The environment type based on namespace</returns>
        private static string GetEnv(string nameSpace)
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, "Getting environment of nameSpace : " +
                                                                   nameSpace +
                                                                   " in AppStoreViewModel.cs");
            nameSpace = nameSpace.ToLower(LocalizationHelper.GetCurrentCulture());
            // Only the listed suffixes are recognized, after lowercasing, and anything else is
            // treated as Prod. The returned names are capitalized, so callers lowercase them
            // before comparing.
            return nameSpace switch
            {
                _ when nameSpace.EndsWith(".dev", StringComparison.CurrentCulture) => "Dev",
                _ when nameSpace.EndsWith(".stg", StringComparison.CurrentCulture) => "Stg",
                _ when nameSpace.EndsWith(".qc", StringComparison.CurrentCulture) => "Qc",
                _ when nameSpace.EndsWith(".local", StringComparison.CurrentCulture) => "Local",
                _ => "Prod"
            };
        }

        #region IDisposable Support

        /// <summary>
        /// The respourceToDispose
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Protected method dispoing local ressources
        /// </summary>
        /// <param name="disposing">The dipsosing.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Timer?.Dispose();
                    // dispose managed state (managed objects).
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~AppStoreViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Public method for dispoing locale ressources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cohort class
        /// </summary>
        private class Cohort
        {
            public List<string> Accounts { get; set; }
            public string Version { get; set; }
        }
        #endregion

    }
}
