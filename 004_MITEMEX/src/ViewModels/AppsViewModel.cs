/*
 * Holds the single shared list of app view models and the master app, which is created and loaded
 * from the namespace in the settings when the instance is built.
 */
using System.Collections.ObjectModel;
using NLog;
using MITEMEX.Data;
using MITEMEX.Properties;

namespace MITEMEX.ViewModels
{
    public class AppsViewModel : Singleton<AppsViewModel>
    {
        public object AppCollectionLock { get; } = new object();
        public AppsViewModel()
        {
            AppCollection = new ObservableCollection<AppViewModel>();

            LogManager.GetCurrentClassLogger().Log(LogLevel.Trace, "Loading Master app " + Settings.Default.Namespace);

            // The master is created with true and loaded with false, the reverse of the flags
            // ExecuteInstall uses for store entries.
            Master = new AppViewModel(Settings.Default.Namespace, true);
            Master.Load(false);
        }

        public ObservableCollection<AppViewModel> AppCollection { get; }

        public AppViewModel Master { get; protected set; }
    }
}
