using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using NLog;
using MITEMEX.Data;

namespace MITEMEX
{
    public class LocalizationHelper : Singleton<LocalizationHelper>
    {
        private static readonly object _lock = new object();
        private static bool _settingsUpgraded;

        public static void Initialize()
        {
            lock (_lock)
            {
                var culture = GetCurrentCulture();

                // Only the calling thread changes; other threads keep their cultures.
                Thread.CurrentThread.CurrentUICulture = culture;
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Explicitly flip the culture, eg. from French to English.
        /// </summary>
        public static void Flip()
        {
            lock (_lock)
            {
                var culture = Properties.Settings.Default.CultureV2;

                // Anything but "fr", including empty, becomes "fr": "en" → "fr", "fr" → "en".
                culture = culture switch
                {
                    "fr" => "en",
                    _ => "fr",
                };

                Properties.Settings.Default.CultureV2 = culture;
                Properties.Settings.Default.Save();

                // Monitor locks are re-entrant, so Initialize and GetCurrentCulture can lock again
                // on this thread.
                Initialize();
            }
        }

        public static CultureInfo GetCurrentCulture()
        {
            lock (_lock)
            {
                var culture = string.Empty;

                // Settings are upgraded once per process; any failure is logged and leaves culture
                // empty.
                try
                {
                    // Migrate settings from previous versions of the application.
                    if (!_settingsUpgraded)
                    {
                        Properties.Settings.Default.Upgrade();
                        _settingsUpgraded = true;
                    }

                    culture = Properties.Settings.Default.CultureV2;
                }
                catch (Exception e)
                {
                    // NOTE: We do not localize internal app errors that aren't meant to be presented to the user.
                    LogManager.GetCurrentClassLogger().Log(LogLevel.Error, e);
                }

                // After Initialize, this fallback reads back the culture set earlier, e.g. "fr"
                // from fr-CA.
                if (string.IsNullOrWhiteSpace(culture))
                {
                    culture = GetCultureFromReginoalSetting();
                }

                // Limit only English and French for now
                return culture switch
                {
                    "fr" => new CultureInfo("fr-CA"),
                    _ => new CultureInfo("en-CA"),
                };
            }
        }

        /// <summary>
        /// Returns the language only; GetCurrentCulture maps any value but "fr" to en-CA.
        /// </summary>
        private static string GetCultureFromReginoalSetting()
        {
            return Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
        }
    }
}
