/*
 * Checks that an app store entry follows the install state of the app it watches. While the app is
 * installing, the entry shows the installing step text, reports itself busy and refuses a new
 * install.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using MITEMEX.Localization;
using MITEMEX.ViewModels;
using Xunit;

namespace MITEMEX.Tests
{
    public class AppStoreEntryViewModelTests
    {
        [Fact]
        public void AnInstallingAppKeepsItsEntryBusy()
        {
            // AppViewModel's constructor reaches the WPF application, so the entry watches one made without it.
            var app = (AppViewModel)FormatterServices.GetUninitializedObject(typeof(AppViewModel));
            var entry = new AppStoreEntryViewModel { SupportedVersions = new Collection<SupportedVersion>(), AppInstall = app };

            app.InstallationState = AppInstallState.eInstalling;
            Assert.Equal(AppStoreEntryViewModelResource.InstallingStep_installing, entry.InstallingStep);
            Assert.True(entry.IsInstalling);
            Assert.False(entry.CanInstall);
        }
    }
}
