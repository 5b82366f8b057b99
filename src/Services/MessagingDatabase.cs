/*
 * Owns the single SQLite file and connection used for messaging preferences. On first use, the
 * single instance builds the path under the user's local application data, creates the folder and
 * file if missing, and then creates a connection object. Each query method locks that connection,
 * opens it, runs the caller's command and closes it again in finally. No connection stays open
 * between calls, and commands from different threads run one at a time.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace Evritra.Vantage.Installer.Services
{
    public class MessagingDatabase
    {
        private const string DBNAME = "MessagingHistory.sqlite";

        private static readonly Lazy<MessagingDatabase> Instance =
            new Lazy<MessagingDatabase>(() => { return new MessagingDatabase(); });

        private readonly string _dbPath;

        private SQLiteConnection _connection;

        private MessagingDatabase()
        {
            _dbPath = GetPathToDatabaseDir();
            // Data Source is the db folder joined to MessagingHistory.sqlite;
            // Version = 3 selects the SQLite 3 format.
            ConnectionString = @"Data Source = " + Path.Combine(_dbPath, DBNAME) + @"; Version = 3;";
            // The file must exist before InitializeConnection runs, because that method checks
            // IsDbFileExists and creates no connection when it is false.
            CreateDBfile();
            InitializeConnection();
        }

        public bool IsDbFileExists { get; set; }
        public string ConnectionString { get; set; }

        public static MessagingDatabase GetInstance()
        {
            return Instance.Value;
        }

        public bool IsTableExists(string tableName)
        {
            // One SQLiteConnection object is reused for table checks, queries and writes, so
            // locking on it makes them run one at a time.
            lock (_connection)
            {
                try
                {
                    if (_connection.State == ConnectionState.Closed)
                        _connection.Open();
                    using (var cmd = new SQLiteCommand(_connection))
                    {
                        // sqlite_master lists schema objects, so the count is above zero when a
                        // table with that name exists, compared without case.
                        cmd.CommandText = "SELECT Count(*) FROM sqlite_master " +
                            "WHERE type = 'table' AND name COLLATE nocase = @nameOfTable";
                        cmd.Parameters.Add(new SQLiteParameter("@nameOfTable", tableName));
                        if (Convert.ToInt16(cmd.ExecuteScalar()) > 0)
                            return true;
                        else
                            return false;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (_connection.State == ConnectionState.Open)
                        _connection.Close();
                }
            }
        }

        public void ExecuteNonQuery(SQLiteCommand cmd)
        {

            lock (_connection)
            {
                try
                {
                    if (_connection.State == ConnectionState.Closed)
                        _connection.Open();
                    // Callers build commands without a connection; attaching it here makes every
                    // statement run on the shared connection.
                    cmd.Connection = _connection;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (_connection.State == ConnectionState.Open)
                        _connection.Close();
                }
            }
        }

        public DataTable ExecuteQuery(SQLiteCommand cmd)
        {
            lock (_connection)
            {
                try
                {
                    if (_connection.State == ConnectionState.Closed)
                        _connection.Open();
                    cmd.Connection = _connection;
                    var dt = new DataTable();
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Load reads every row before the reader and the connection close, so the
                        // returned table stays usable afterwards.
                        dt.Load(reader);
                        reader.Close();
                    }

                    return dt;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (_connection.State == ConnectionState.Open)
                        _connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns only the db folder under the current user's local application data; the
        /// constructor appends the file name.
        /// </summary>
        private string GetPathToDatabaseDir()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Evritra", "Vantage", "AddinData", "GenericMessagingAddin", "db");
        }

        private void InitializeConnection()
        {
            if (!IsDbFileExists || string.IsNullOrWhiteSpace(ConnectionString))
            {
                Logger.Warn($"MessagingDatabase : DB Connection failed. IsDBFileExists: {IsDbFileExists}.");
                return;
            }

            _connection = new SQLiteConnection(ConnectionString);
            Logger.Info($"MessagingDatabase : DB Connection successfully created.");
        }

        private void CreateDBfile()
        {
            // IsDbFileExists ends true in both branches once the file is created or found; an
            // exception from creating the directory or file leaves the constructor.
            IsDbFileExists = false;
            if (!Directory.Exists(_dbPath))
            {
                Directory.CreateDirectory(_dbPath);
                Logger.Info($"MessagingDatabase : Action history DB path has successfully created.");
            }

            if (!File.Exists(Path.Combine(_dbPath, DBNAME)))
            {
                // CreateFile makes an empty database file; MessagePreferenceTable adds the table
                // later.
                SQLiteConnection.CreateFile(Path.Combine(_dbPath, DBNAME));
                IsDbFileExists = true;
                Logger.Info($"MessagingDatabase : Action history database successfully created.");
            }
            else
            {
                IsDbFileExists = true;
                Logger.Info($"MessagingDatabase : Action history database already exists.");
            }
        }
    }
}
