/*
 * Keeps one row per app and preference type in a MessagePreference SQLite table, with 1 or 0 for
 * enabled. The single instance creates the table on first use. AddToPreference runs a
 * case-insensitive existence check, then updates the existing row or inserts a new one. Statements
 * are built here with parameters and handed to MessagingDatabase, which attaches its connection
 * and runs them.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Data;
using System.Data.SQLite;

namespace Evritra.Vantage.Installer.Services
{
    public class MessagePreferenceTable
    {
        private const string TableName = "MessagePreference";

        /// <summary>
        /// Row values for one preference; IsEnabled goes into an INT column, 1 for enabled and 0
        /// otherwise.
        /// </summary>
        public struct PreferenceItem
        {
            public string AppId;
            public string Type;
            public int IsEnabled;
        }

        private static readonly Lazy<MessagePreferenceTable> Instance =
           new Lazy<MessagePreferenceTable>(() => { return new MessagePreferenceTable(); });

        /// <summary>
        /// Table creation runs in the constructor, so a failure surfaces when Instance.Value is
        /// first read, and Lazy&lt;T&gt; then caches that exception for later calls.
        /// </summary>
        private MessagePreferenceTable()
        {
            CreateTable();
        }

        public static MessagePreferenceTable GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Returns true only when the table was created now and false when it already existed;
        /// errors are logged and rethrown.
        /// </summary>
        public bool CreateTable()
        {
            try
            {
                return CreateTable(TableName);
            }
            catch (Exception ex)
            {
                Logger.Error($"MessagePreferenceTable : Exception while creating table. ErrMsg:{ex.Message}");
                throw;
            }
        }

        public bool AddToPreference(PreferenceItem item)
        {
            try
            {
                // A null or empty AppId returns false and writes nothing.
                if (!string.IsNullOrEmpty(item.AppId))
                {
                    // Check-then-write keeps one row per app and type; for example, saving (appA,
                    // news, 0) and then (appA, news, 1) leaves a single row with IsEnabled 1.
                    if (IsPreferenceExists(item.AppId, item.Type))
                    {
                        return UpdatePreference(item);
                    }
                    using (var cmd = new SQLiteCommand($"INSERT INTO {TableName} (AppID,PreferenceType,IsEnabled) " +
                        $"values(@appId,@prefType,@isEnabled)"))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@appId", item.AppId));
                        cmd.Parameters.Add(new SQLiteParameter("@prefType", item.Type));
                        cmd.Parameters.Add(new SQLiteParameter("@isEnabled", item.IsEnabled));
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error($"MessagePreferenceTable : Exception while inserting record. ErrMsg:{ex.Message}");
                return false;
            }
        }

        private bool CreateTable(string tableName)
        {
            if (!MessagingDatabase.GetInstance().IsTableExists(tableName))
            {
                // The only key is the AUTOINCREMENT ID, so the schema allows duplicate AppID and
                // PreferenceType pairs, and AddToPreference is what keeps them unique.
                using (var cmd =
                    new SQLiteCommand($"CREATE TABLE {tableName}" +
                    $"(ID Integer PRIMARY KEY AUTOINCREMENT,AppID TEXT, PreferenceType TEXT,IsEnabled INT)"))
                {
                    MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                    Logger.Info($"MessagePreferenceTable : {tableName} successfully created.");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both columns are compared ignoring case, so "AppA" and "appa" count as the same app.
        /// </summary>
        private bool IsPreferenceExists(string appId, string type)
        {
            using (var cmd =
                new SQLiteCommand($"SELECT * FROM {TableName} " +
                $"WHERE AppID COLLATE nocase = @appId AND PreferenceType COLLATE nocase = @type"))
            {
                cmd.Parameters.Add(new SQLiteParameter("@appId", appId));
                cmd.Parameters.Add(new SQLiteParameter("@type", type));
                // All matching rows are loaded into a DataTable, but only the row count is used.
                DataTable result = MessagingDatabase.GetInstance().ExecuteQuery(cmd);
                if (result != null && result.Rows.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true once the statement runs, however many rows it touched.
        /// </summary>
        private bool UpdatePreference(PreferenceItem item)
        {
            try
            {
                if (!string.IsNullOrEmpty(item.AppId))
                {
                    using (var cmd =
                        new SQLiteCommand($"UPDATE {TableName} " +
                            $"SET IsEnabled= @isEnabled WHERE AppID COLLATE nocase = @appId AND PreferenceType COLLATE nocase = @prefType"))
                    {
                        cmd.Parameters.Add(new SQLiteParameter("@isEnabled", item.IsEnabled));
                        cmd.Parameters.Add(new SQLiteParameter("@appId", item.AppId));
                        cmd.Parameters.Add(new SQLiteParameter("@prefType", item.Type));
                        MessagingDatabase.GetInstance().ExecuteNonQuery(cmd);
                        Logger.Info($"MessagePreferenceTable: Message updated successfully for application :" +
                            $"'{item.AppId}' type: '{item.Type}' ");
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error($"MessagePreferenceTable : Exception while updating record. ErrMsg:{ex.Message}");
                return false;
            }
        }
    }
}
