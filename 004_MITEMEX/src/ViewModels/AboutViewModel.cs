/*
 * Backs the about window with a caption built from the app-store master version and the build
 * type. It also offers an OK command that hides the owner window, and a culture command that only
 * raises FlipCultureEvent for a listener to act on. The constructor subscribes to AppStoreUpdated.
 * On each update the handler works out whether any app-store entry is a network version and
 * whether the current Windows user lacks the Administrator role. It then raises change
 * notification for the banner flag.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MITEMEX.Data;
using NLog;
using MITEMEX.App;
using System.Security.Principal;
using System.Collections.Generic;
using System.Linq;

namespace MITEMEX.ViewModels
{
    /// <summary>
    /// Provides the <see cref="AboutWindow" /> with logic and bindable properties for it's various UI elements.
    /// </summary>
    public class AboutViewModel : ObservableObject
    {
        private bool showSesam;

        public AboutViewModel()
        {
            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, "Constructing AboutViewModel");

            OkCommand = new DelegateCommand(DoOkCommand);
            FlipCultureCommand = new DelegateCommand(DoFlipCultureCommand);
            AppStore = new AppStoreViewModel();
            AppStore.AppStoreUpdated += AppStore_AppStoreUpdated;
            // Application.Current is cast directly, so this throws InvalidCastException if the
            // running application is not a TPApp.
            App = (TPApp)Application.Current;
        }

        /// <summary>
        /// Null until the first AppStoreUpdated, so the first update only records the state and
        /// sends no analytics event.
        /// </summary>
        private bool? NetworkVersion { get; set; }

        /// <summary>
        /// Appstore changed. Show a banner if Taxprep is running as a network version and the user is not an administrator.
        /// </summary>
        private void AppStore_AppStoreUpdated(object sender, EventArgs e)
        {
            // Network version can not be updated locally
            var networkVersion = AppStore.AppStoreCollection.Any(it => it.NetworkVersion);

            // Track if the network configuration is changed
            if (NetworkVersion != null)
            {
                if (NetworkVersion.Value != networkVersion)
                {
                    App?.Analytic.Track("Network version changed", new Dictionary<string, string> { { "State", networkVersion.ToString() } });
                }
            }

            NetworkVersion = networkVersion;

            // The administrator check runs only when a network version is present; otherwise the
            // banner is hidden.
            NotAdminErrorBannerVisible = networkVersion ? !new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator) : false;
            this.OnPropertyChanged(nameof(NotAdminErrorBannerVisible));
        }

        public string Caption
        {
            get
            {
                var version = AppStoreViewModel.AppMaster.Version.ToString() == "0.0.0.0" ? "Unknown Version" : AppStoreViewModel.AppMaster.Version.ToString();

                if (App.VersionType == "Dev" || App.VersionType == "Stg" || App.VersionType == "Qc")
                    return Properties.Settings.Default.ProductName + " - " + version + " - " + App.VersionType;

                return Properties.Settings.Default.ProductName + " - " + version;
            }
        }

        public Window Owner { get; set; }

        public ICommand OkCommand { get; private set; }

        public ICommand FlipCultureCommand { get; private set; }

        public event EventHandler FlipCultureEvent;

        public TPApp App { get; set; }

        public bool ShowSesam
        {
            get => showSesam;
            set
            {
                UpdateIfDifferent(ref showSesam, value);
                OnPropertyChanged(nameof(ShowSesam));
            }
        }

        private void DoOkCommand(object aArg)
        {
            Owner?.Hide();
        }

        private void DoFlipCultureCommand(object aArg)
        {
            // Sender and args are both null, so handlers must not rely on them.
            FlipCultureEvent?.Invoke(null, null);
        }

        public AppStoreViewModel AppStore { get; protected set; }

        public bool NotAdminErrorBannerVisible { get; set; }
    }
}
