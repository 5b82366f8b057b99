/*
 * Gives one shared handle to the messaging history SQLite file under the user's local application
 * data folder. The path, connection string and file-existence flag are computed once, when the
 * lazy singleton is first built. Callers must call InitializeConnection before ExecuteNonQuery,
 * which opens the connection for each command and closes it again, and call CloseConnection when
 * done.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Evritra.VantageService.Utilities;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;

namespace GenericMessagingAddin.Services.Repositories.SQLite
{
    public class GenericMessagingAddinDatabase
    {
        private const string DBNAME = "MessagingHistory.sqlite";
        private readonly string _dbPath;
        private SQLiteConnection _connection;

        private GenericMessagingAddinDatabase()
        {
            _dbPath = GetPathToDatabaseDir();
            ConnectionString = $"Data Source = {Path.Combine(_dbPath, DBNAME)}; Version = 3;";
            // This is checked only once, so a file created after the first GetInstance call is not
            // seen and InitializeConnection keeps refusing.
            IsDbFileExists = File.Exists(Path.Combine(_dbPath, DBNAME));
        }

        public bool IsDbFileExists { get; set; }

        public string ConnectionString { get; set; }

        /// <summary>
        /// Lazy defaults to thread-safe creation, so concurrent first calls still build a single
        /// instance.
        /// </summary>
        private static readonly Lazy<GenericMessagingAddinDatabase>
            Instance = new Lazy<GenericMessagingAddinDatabase>(() => new GenericMessagingAddinDatabase());

        public static GenericMessagingAddinDatabase GetInstance()
        {
            return Instance.Value;
        }

        public void InitializeConnection()
        {
            if (!IsDbFileExists || string.IsNullOrWhiteSpace(ConnectionString))
            {
                LogUtil.Logger.Warn($"MessagingDatabase : DB Connection failed. IsDBFileExists: {IsDbFileExists}");
                return;
            }

            // This only builds the connection object; ExecuteNonQuery opens it for each command.
            _connection = new SQLiteConnection(ConnectionString);
            LogUtil.Logger.Info("MessagingDatabase : DB Connection successfully created.");
        }

        public void CloseConnection()
        {
            if (_connection != null)
            {
                _connection.Close();
                _connection.Dispose();
                LogUtil.Logger.Info("MessagingDatabase : DB Connection successfully closed.");
            }
        }

        public void ExecuteNonQuery(SQLiteCommand cmd)
        {
            // The lock serializes commands from different threads on the one connection, and it
            // requires InitializeConnection to have set the field first.
            lock (_connection)
            {
                try
                {
                    if (_connection.State == ConnectionState.Closed)
                    {
                        _connection.Open();
                    }

                    cmd.Connection = _connection;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // Closing in finally leaves the connection closed after both success and
                    // failure, so the next call reopens it.
                    if (_connection.State == ConnectionState.Open)
                    {
                        _connection.Close();
                    }
                }
            }
        }

        private string GetPathToDatabaseDir()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Evritra", "Vantage", "AddinData", "GenericMessagingAddin", "db");
        }
    }
}
