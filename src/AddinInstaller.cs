/*
 * Runs the add-in's upgrade and removal steps and is exposed to MEF as an IAddinInstallation. On
 * install, it compares the prior version with a fixed threshold and runs the one-time message time
 * migration when the prior version is at or below it. On uninstall, it asks a separate packaged
 * app service to clear badges and waits a bounded time for that call.
 */
using Evritra.Vantage.Installer.SQLite;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using System.ComponentModel.Composition;
using System;
using System.Threading.Tasks;

namespace Evritra.Vantage.Installer
{
    [Export(typeof(IAddinInstallation))]
    public class AddinInstaller : IAddinInstallation
    {
        public void Install(string previousVersion)
        {
            try
            {
                // A null or malformed version string makes the Version constructor throw, and the
                // catch below logs it and skips the migration. An equal version counts as older,
                // so the threshold release itself is migrated.
                if (new Version(previousVersion) <= new Version("1.1.0.155"))
                {
                    WebAppNotificationTimeFixer.MigrateMessageTimeFromSecondToMillisecond();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Exception while Install. ErrMsg: {ex.Message}");
            }
        }
        public void Uninstall()
        {
            // Wait returns false after 30 seconds without cancelling the task, and that result is
            // ignored. ClearBadges catches its own errors, so none surface here.
            ClearBadges().Wait(TimeSpan.FromSeconds(30));
        }

        private async Task ClearBadges()
        {
            try
            {
                using var _connection = new AppServiceConnection();
                _connection.PackageFamilyName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
                _connection.AppServiceName = "MessageCenterService";

                var connectionStatus = await _connection.OpenAsync();

                if (connectionStatus != AppServiceConnectionStatus.Success)
                {
                    LogUtil.Logger.Info($"ClearBadges: Cannot open AppService: {connectionStatus}");
                    return;
                }

                var request = new ValueSet();
                request.Add("Command", "ClearBadges");

                await _connection.SendMessageAsync(request);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Exception while ClearBadges. ErrMsg: {ex.Message}");
            }
        }
    }
}
