/*
 * Checks that LocalizationHelper switches the saved CultureV2 setting between en and fr and
 * applies that language's Canadian culture to the thread and resource strings. It also checks that
 * an empty setting falls back to the thread's language. Both tests save Settings.Default and
 * change the thread culture without restoring them.
 */
using System.Threading;
using MITEMEX.Properties;
using Xunit;

namespace MITEMEX.Tests
{
    public class LocalizationHelperTests
    {
        [Fact]
        public void FlipSwitchesBetweenEnglishAndFrench()
        {
            Settings.Default.CultureV2 = "en";
            Settings.Default.Save();

            LocalizationHelper.Flip();
            Assert.Equal("fr", Settings.Default.CultureV2);
            Assert.Equal("fr-CA", LocalizationHelper.GetCurrentCulture().Name);
            Assert.Equal("fr-CA", Thread.CurrentThread.CurrentUICulture.Name);
            Assert.Equal("Fermer", Localization.TrayMenuResource.menuItemClose);

            LocalizationHelper.Flip();
            Assert.Equal("en", Settings.Default.CultureV2);
            Assert.Equal("en-CA", Thread.CurrentThread.CurrentCulture.Name);
            Assert.Equal("Close", Localization.TrayMenuResource.menuItemClose);
        }

        [Fact]
        public void AnEmptySettingFallsBackToTheThreadLanguage()
        {
            Settings.Default.CultureV2 = "";
            Settings.Default.Save();
            // fr-FR on the thread gives fr-CA, because only the language is kept.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");

            Assert.Equal("fr-CA", LocalizationHelper.GetCurrentCulture().Name);
        }
    }
}
