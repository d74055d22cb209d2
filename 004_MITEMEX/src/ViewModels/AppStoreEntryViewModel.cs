/*
 * Tracks one app offered in the store and turns its install progress into flags and a status text
 * for the view. The install command is enabled once Environments is set, and the AppInstall setter
 * disables it while an AppViewModel is attached. After that, AppInstallPropertyChanged follows the
 * attached app's InstallationState and updates InstallingStep, IsInstalling and IsInstalled, each
 * of which also raises CanInstall. Caption and CurrentInfo pick the display text from Infos by the
 * current culture, and ExecuteInstall prepares a new AppViewModel for the chosen environment.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using MITEMEX.Data;
using MITEMEX.Localization;

namespace MITEMEX.ViewModels
{
    public class AppStoreEntryViewModel : ObservableObject
    {
        AppViewModel _appInstall;
        private readonly DelegateCommand _installCommand;

        private bool _isInstalling;
        private bool _isInstalled;
        private string _installingStep;
        /// <summary>
        /// Starts true, so with AutoInstall on, the first read of AppInstall only clears it and a
        /// later read runs ExecuteInstall.
        /// </summary>
        private bool _delayedInstallation;

        private Collection<Environement> _environments;

        public AppStoreEntryViewModel()
        {
            // Environments is still null during construction, so the command starts disabled until
            // the Environments setter runs.
            _installCommand = new DelegateCommand(ExecuteInstall) { IsEnabled = Environments != null };

            InstallingStep = AppStoreEntryViewModelResource.InstallingStep_unknow;
            IsInstalling = false;
            IsInstalled = false;

            DelayedInstallation = true;

        }

        public ICommand InstallCommand => _installCommand;

        public AppViewModel AppInstall
        {
            get
            {
                if (_appInstall == null)
                {
                    // While no app is attached and AutoInstall is on, every read of this getter
                    // acts as a trigger: the first clears DelayedInstallation, and later reads
                    // call ExecuteInstall.
                    if (AutoInstall)
                    {
                        if (DelayedInstallation == false)
                            ExecuteInstall(null);
                        else
                            DelayedInstallation = false;
                    }
                }
                return _appInstall;
            }
            set
            {
                _appInstall = value;
                if (_appInstall != null)
                {
                    _appInstall.Loader = Loader;
                    _appInstall.SupportedVersions = new Collection<SupportedVersion>();
                    // Expects SupportedVersions to be set, since a null collection throws here.
                    // The entries are rebuilt rather than shared, with the first two
                    // space-separated tokens swapped: "A B C" becomes "B A C", "A B C D" also
                    // becomes "B A C", and entries with fewer than three tokens are dropped.
                    foreach (var supportedVersion in SupportedVersions)
                    {
                        string[] subStrings = supportedVersion.Version.Split(' ');
                        if (subStrings.Length > 2)
                        {
                            _appInstall.SupportedVersions.Add(
                                new SupportedVersion
                                {
                                    Version = subStrings[1] + " " + subStrings[0] + " " + subStrings[2],
                                    RegKeyRoot = supportedVersion.RegKeyRoot
                                });
                        }
                    }
                    // An attached app disables the install command; assigning null re-enables it
                    // below.
                    _installCommand.IsEnabled = false;
                    _appInstall.PropertyChanged += AppInstallPropertyChanged;
                    // These two checks set the flags from the app's state at attach time, because
                    // the handler only sees later changes.
                    if (_appInstall.InstallationState == AppInstallState.eInstalled)
                    {
                        InstallingStep = AppStoreEntryViewModelResource.InstallingStep_installed;
                        IsInstalling = false;
                        IsInstalled = true;
                    }

                    if (_appInstall.InstallationState != AppInstallState.eInstalled)
                    {
                        InstallingStep = AppStoreEntryViewModelResource.InstallingStep_unknow;
                        IsInstalling = false;
                        IsInstalled = false;
                    }
                }
                else
                {
                    // Clearing the app with AutoInstall on starts a new install attempt at once,
                    // without the delay the getter applies.
                    if (AutoInstall)
                    {
                        ExecuteInstall(null);
                    }
                    _installCommand.IsEnabled = true;
                }
                OnPropertyChanged("AppInstall");
                // Caption depends on AppInstall.Environment, so it is raised together with
                // AppInstall.
                OnPropertyChanged("Caption");
            }
        }

        void AppInstallPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only InstallationState changes matter, matched case-insensitively; every other
            // property change is ignored.
            if (string.Compare(e.PropertyName, "InstallationState", StringComparison.OrdinalIgnoreCase) != 0)
                return;

            switch (_appInstall.InstallationState)
            {
                // Both download states count as busy and report the downloading step.
                case AppInstallState.eDownloading:
                case AppInstallState.eDownloaded:
                    IsInstalled = false;
                    InstallingStep = AppStoreEntryViewModelResource.InstallingStep_downloading;
                    IsInstalling = true;
                    break;
                // Installing, uninstalling and uninstalled show the installing step and keep the
                // entry busy.
                case AppInstallState.eInstalling:
                case AppInstallState.eUnInstalling:
                case AppInstallState.eUnInstalled:
                    IsInstalled = false;
                    InstallingStep = AppStoreEntryViewModelResource.InstallingStep_installing;
                    IsInstalling = true;
                    break;
                // Caption is raised here because it shows the environment suffix only once
                // installed.
                case AppInstallState.eInstalled:
                    InstallingStep = AppStoreEntryViewModelResource.InstallingStep_installed;
                    IsInstalling = false;
                    IsInstalled = true;
                    OnPropertyChanged("Caption");
                    OnPropertyChanged("AppInstall");
                    break;
                // Any other state resets the entry to idle and installable.
                default:
                    InstallingStep = AppStoreEntryViewModelResource.InstallingStep_unknow;
                    IsInstalling = false;
                    IsInstalled = false;
                    break;
            }
        }


        public bool IsInstalling
        {
            get => _isInstalling;
            set
            {
                UpdateIfDifferent(ref _isInstalling, value, "IsInstalling");
                // CanInstall is raised on every assignment, even when the value did not change.
                OnPropertyChanged("CanInstall");
            }
        }

        public bool CanInstall
        {
            // True only when the app is neither busy nor installed.
            get { return !IsInstalling && !IsInstalled; }
        }

        public bool IsInstalled
        {
            get => _isInstalled;
            set
            {
                UpdateIfDifferent(ref _isInstalled, value, "IsInstalled");
                OnPropertyChanged("CanInstall");
            }
        }

        private bool DelayedInstallation
        {
            get => _delayedInstallation;
            set { _delayedInstallation = value; }
        }

        public string InstallingStep
        {
            get { return _installingStep; }
            set { UpdateIfDifferent(ref _installingStep, value, "InstallingStep"); }
        }

        public string Caption
        {
            // Appends the environment in parentheses only when installed and the lowercased
            // environment is dev, stg or qc: an installed entry in "Stg" shows "Caption (Stg)",
            // while "Prod" shows the plain caption. When not installed, the && stops before
            // AppInstall is read, so its auto-install trigger is left alone.
            get { return _isInstalled && AppInstall?.Environment != null && (AppInstall.Environment.ToLower(LocalizationHelper.GetCurrentCulture()) == "dev" || AppInstall.Environment.ToLower(LocalizationHelper.GetCurrentCulture()) == "stg" || AppInstall.Environment.ToLower(LocalizationHelper.GetCurrentCulture()) == "qc") ? CurrentInfo.Caption + " (" + AppInstall.Environment + ")" : CurrentInfo.Caption; }
        }

        public string NameSpace { get; set; }

        public Uri Icon { get; set; }

        public string Loader { get; set; }

        public Collection<SupportedVersion> SupportedVersions { get; set; }

        public bool AutoInstall { get; set; }

        public bool NetworkVersion { get; set; }

        public string Cohort { get; set; }
        public Version CohortVersion { get; set; }

        public Collection<Environement> Environments
        {
            get => _environments;

            set
            {
                _environments = value;
                // Any non-null collection, even an empty one, enables the install command; null
                // disables it.
                _installCommand.IsEnabled = Environments != null;
            }
        }

        public Collection<Info> Infos { get; set; }

        /// <summary>
        /// Reads CurrentInfo, so it throws in the same cases that getter does.
        /// </summary>
        public bool HaveLandingPage => CurrentInfo != null && !string.IsNullOrEmpty(CurrentInfo.LandingPage?.ToString());

        public Info CurrentInfo
        {
            get
            {
                // French cultures look for an fr-ca entry first and fall back to en-ca if there is
                // none; any other language uses en-ca directly. The first match wins, and with
                // neither entry present the getter throws InvalidOperationException.
                if (string.Compare(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName, "fr", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    foreach (Info info in Infos.Where(info => string.Compare(info.Culture, "fr-ca", StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        return info;
                    }
                }
                foreach (Info info in Infos.Where(info => string.Compare(info.Culture, "en-ca", StringComparison.OrdinalIgnoreCase) == 0))
                {
                    return info;
                }
                throw new InvalidOperationException();
            }
        }

        private void ExecuteInstall(object arg)
        {
            var environment = string.Empty;

            // The loop keeps the last environment flagged Default, lowercased; with none flagged,
            // the name falls back to "Prod".
            foreach (var environement in Environments.Where(environement => environement.Default))
            {
                environment = environement.Name.ToLower(LocalizationHelper.GetCurrentCulture());
            }

            if (string.IsNullOrEmpty(environment))
                environment = "Prod";

            var app = new AppViewModel(NameSpace, false);
            app.Load(true);

            // The new app starts with an empty product ID and version 0.0.0.0.
            Guid productID = Guid.Empty;
            Version version = new Version(0, 0, 0, 0);
            app.Version = version;
            app.ProductID = productID;

            // The environment is assigned only when supported versions exist, with its first
            // letter uppercased: "stg" becomes "Stg".
            if (SupportedVersions != null && SupportedVersions.Count != 0)
                app.Environment = environment[0].ToString().ToUpper(LocalizationHelper.GetCurrentCulture()) + environment.Substring(1);

            // Marks the entry busy with the start step; the state handler takes over once an
            // attached app reports progress.
            IsInstalled = false;
            InstallingStep = AppStoreEntryViewModelResource.InstallingStep_Start;
            IsInstalling = true;
        }
    }

    /// <summary>
    /// Culture-specific display data; CurrentInfo picks one entry by its Culture.
    /// </summary>
    public class Info
    {
        public string Culture { get; set; }
        public bool Supported { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public Uri LandingPage { get; set; }
        public Collection<Materiel> SupportMaterial { get; set; }
    }

    public class Materiel
    {
        public string Caption { get; set; }
        public string Description { get; set; }
        public Uri Image { get; set; }
    }

    /// <summary>
    /// Default marks the environment that ExecuteInstall uses.
    /// </summary>
    public class Environement
    {
        public string Name { get; set; }
        public bool Default { get; set; }
    }

    /// <summary>
    /// Version holds space-separated tokens that the AppInstall setter reorders.
    /// </summary>
    public class SupportedVersion
    {
        public string Version { get; set; }
        public string RegKeyRoot { get; set; }
    }
}
