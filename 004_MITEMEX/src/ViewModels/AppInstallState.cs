using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using NLog;
using System.Runtime.CompilerServices;
using System.Windows;
using MITEMEX.Configuration;
using MITEMEX.Helpers;
using MITEMEX.Localization;
using MITEMEX.Net;

namespace MITEMEX.ViewModels {
    /// <summary>
    /// eUnknow is 0 and is the default value of the enum. The values after eLocal = 1 continue from
    /// there, so eError is 2 and eUnInstallationFail is 13. Reordering the members changes any
    /// stored numeric values.
    /// </summary>
    public enum AppInstallState {
        /// <summary>
        /// Not initialize
        /// </summary>
        eUnknow,
        /// <summary>
        /// Local AddIn
        /// </summary>
        eLocal = 1,
        /// <summary>
        /// Update fail
        /// </summary>
        eError,
        /// <summary>
        /// Newly Installed
        /// </summary>
        eNotInstalled,
        /// <summary>
        /// Installed
        /// </summary>
        eInstalled,
        /// <summary>
        /// Installation Fail
        /// </summary>
        eInstallationFail,
        /// <summary>
        /// Checking Update
        /// </summary>
        eLookingForUpdate,
        /// <summary>
        /// Download Package
        /// </summary>
        eDownloading,
        /// <summary>
        /// Downloaded
        /// </summary>
        eDownloaded,
        /// <summary>
        /// Packing the new version
        /// </summary>
        eInstalling,

        /// <summary>
        /// Un-Installing
        /// </summary>
        eUnInstalling,
        /// <summary>
        /// Un-Installed, installable
        /// </summary>
        eUnInstalled,
        /// <summary>
        /// Un-Installation Fail
        /// </summary>
        eUnInstallationFail
    }
}
