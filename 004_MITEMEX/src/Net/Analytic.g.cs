using System;
using System.Collections.Generic;
using Segment;
using Log = NLog.Logger;
using LogManager = NLog.LogManager;
using Properties = Segment.Model.Properties;
using Traits = Segment.Model.Traits;
using MITEMEX.App;
using MITEMEX.Localization;
using MITEMEX.Properties;

namespace MITEMEX.Net {
    /// <summary>
    /// Wrapper for Segment Analytics
    /// Be careful which methods/classes are used from Segment so as to not conflict names wth the WPF objects,
    /// namely, the analytics top level namespace.
    /// </summary>
    public class Analytic {
        private static readonly Log Log = LogManager.GetCurrentClassLogger();

        internal Analytic(TPApp app) {
            App = app;
        }

        #region Properties
        /// <summary>
        /// Id is a wrapper around TPApp.UserID.
        /// </summary>
        public string Id => App.UserID;

        protected TPApp App { get; set; }
        #endregion


        /// <summary>
        /// Identify user and sets context of the environment via the Segment Analytics API.
        /// </summary>
        /// <returns>void</returns>
        public void Start()
        {
            //Initialize the segment.io analytic framework.
            switch (App.VersionType.ToLower(LocalizationHelper.GetCurrentCulture()))
            {
                case "dev":
                    Analytics.Initialize(Settings.Default.SegmentApiKeyDev);
                    break;
                case "stg":
                    Analytics.Initialize(Settings.Default.SegmentApiKeyStg);
                    break;
                case "qc":
                    Analytics.Initialize(Settings.Default.SegmentApiKeyQC);
                    break;
                default: //prod
                    Analytics.Initialize(Settings.Default.SegmentApiKeyProd);
                    break;
            }

            Identify();
        }

        /// <summary>
        /// To be executed on app shutdown. Cleans out the Analytics object graph before shutdown.
        /// </summary>
        public static void Stop() => Analytics.Dispose();

        /// <summary>
        /// Executed at times where needed to batch upload analytics. In this instance, we want to make sure everything is cleared out
        /// before updater to avoid any delay
        /// </summary>
        public static void Flush() => Analytics.Client.Flush();

        public void Track(string eventName) {
            var props = new Segment.Model.Properties {
                { "Version", App.CurrentVersion.ToString() },
                { "firmId", App.FirmID },
                { "firmName", App.FirmName }
            };

            Analytics.Client.Track(Id, eventName, props);
        }

        public void Track(string eventName, Dictionary<string, string> properties)
        {
            var props = new Segment.Model.Properties {
                { "Version", App.CurrentVersion.ToString() },
                { "firmId", App.FirmID },
            };

            if (properties != null)
            {
                foreach (var pair in properties)
                {
                    props.Add(pair.Key, pair.Value);
                }
            }

            Analytics.Client.Track(Id, eventName, props);
        }
        /// <summary>
        /// Method to call during application launch
        /// </summary>
        public void Identify()
        {
            Identify(new Traits());
        }

        public void Identify(Traits traits)
        {
            try
            {
                var ipAddress = ReportIpAddressOfThisMachine();

                var props = new Traits
                {
                    { "OS", Environment.OSVersion.ToString() }
                };

                if (traits != null)
                {
                    foreach (var pair in traits)
                    {
                        props.Add(pair.Key, pair.Value);
                    }
                }

                Analytics.Client.Identify(Id, props, new Segment.Model.Options().SetContext(
                    new Segment.Model.Context
                        {
                            {"$ip",ipAddress},
                            {"$appVersion",App.CurrentVersion}
                        }));
            }
            catch
            {
                var nie = new NotImplementedException(BaseInstantUpdateAppResource.NoUserForSegment);
                Log.Error(nie);
                throw;
            }
        }

        private static string ReportIpAddressOfThisMachine()
        {
            using (var wc = new EfficientWebClient(null, true))
            {
                try
                {
                    Uri.TryCreate("https://icanhazip.com", UriKind.Absolute, out var uri);
                    return System.Text.Encoding.UTF8.GetString(wc.DownloadData(uri)).Trim();
                }
                catch(Exception ex)
                {
                    Log.Debug(ex);
                    return string.Empty;
                }
            }
        }
    } //endAnalytic
} //endNamespace
