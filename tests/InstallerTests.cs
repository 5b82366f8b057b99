/*
 * Checks the add-in's install and uninstall steps as the host runs them, loading it through MEF
 * each time. The install tests seed WebAppNotification in the shared test database and read it
 * back, so each must reset the table first. The uninstall tests either register the companion
 * app's message service in the static AppServiceConnection table or leave it out.
 */
using System.ComponentModel.Composition.Hosting;
using Evritra.Vantage.Addin;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Xunit;

namespace Evritra.Vantage.Installer.Tests
{
    public class InstallerTests
    {
        private const string Companion = "E046963F.EvritraCompanion_k1h2ywk1493x8";

        private static IAddinInstallation LoadAddin()
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(AddinInstaller).Assembly));
            return container.GetExportedValue<IAddinInstallation>();
        }

        private static void ResetNotifications()
        {
            TestData.Query("CREATE TABLE IF NOT EXISTS WebAppNotification (ID INTEGER, TimeStamp TEXT, LastUpdateTime TEXT)");
            TestData.Query("DELETE FROM WebAppNotification");
            TestData.Query("INSERT INTO WebAppNotification VALUES (1, '1700000000', '1700000100'), (2, '1600000000', '1600000200')");
        }

        /// <summary>
        /// Each row reads as TimeStamp|LastUpdateTime, ordered by ID so the arrays compare in a
        /// fixed order.
        /// </summary>
        private static string[] Notifications() =>
            TestData.Query("SELECT TimeStamp, LastUpdateTime FROM WebAppNotification ORDER BY ID").ToArray();

        [Fact]
        public void Install_from_1_1_0_155_turns_seconds_into_milliseconds()
        {
            ResetNotifications();

            LoadAddin().Install("1.1.0.155");

            Assert.Equal(new[] { "1700000000000|1700000100000", "1600000000000|1600000200000" }, Notifications());
        }

        [Fact]
        public void Install_from_a_newer_or_unreadable_version_leaves_the_times()
        {
            ResetNotifications();
            var addin = LoadAddin();

            // Both calls run on the same rows, so either one changing a time fails the test.
            addin.Install("1.1.0.156");
            addin.Install("not a version");

            Assert.Equal(new[] { "1700000000|1700000100", "1600000000|1600000200" }, Notifications());
        }

        [Fact]
        public void Uninstall_sends_ClearBadges_to_the_companion_app()
        {
            ValueSet received = null;
            AppServiceConnection.Services[(Companion, "MessageCenterService")] = message => received = message;
            try
            {
                LoadAddin().Uninstall();
            }
            finally
            {
                // Removed in finally so a failing Uninstall cannot leave the service registered
                // for later tests.
                AppServiceConnection.Services.TryRemove((Companion, "MessageCenterService"), out _);
            }

            // The null-conditional index makes a message that never arrived fail the assertion
            // instead of throwing.
            Assert.Equal("ClearBadges", received?["Command"]);
        }

        [Fact]
        public void Uninstall_without_the_companion_service_returns()
        {
            LoadAddin().Uninstall();
        }
    }
}
