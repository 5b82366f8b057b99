/*
 * Converts stored notification times in the messaging history database from seconds to
 * milliseconds. It does nothing when the database file is absent and logs any error instead of
 * throwing.
 */
using System;
using System.Data.SQLite;
using Evritra.VantageService.Utilities;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using GenericMessagingAddin.Services.Repositories.SQLite;

namespace Evritra.Vantage.Installer.SQLite
{
    class WebAppNotificationTimeFixer
    {
        public static void MigrateMessageTimeFromSecondToMillisecond()
        {
            try
            {
                if (GenericMessagingAddinDatabase.GetInstance().IsDbFileExists)
                {
                    GenericMessagingAddinDatabase.GetInstance().InitializeConnection();

                    // Every row is updated with no filter, so a second run multiplies again: for
                    // example, '12' becomes '12000' on the first run and '12000000' on the second.
                    // The results are stored back as text.
                    using (var command = new SQLiteCommand(
                        @"UPDATE WebAppNotification SET 
                                  TimeStamp = CAST(CAST(TimeStamp AS INTEGER) * 1000 AS TEXT), 
                                  LastUpdateTime = CAST(CAST(LastUpdateTime AS INTEGER) * 1000 AS TEXT)")
                    )
                    {
                        GenericMessagingAddinDatabase.GetInstance().ExecuteNonQuery(command);
                        LogUtil.Logger.Info("Message time migration from second to millisecond completed successfully.");
                    }
                    GenericMessagingAddinDatabase.GetInstance().CloseConnection();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"An error occurred while migrating message time: {ex.Message}");
            }
        }
    }
}
