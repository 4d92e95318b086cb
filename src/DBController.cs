using System;
using System.IO;
using System.Data.SqlServerCe;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Owns the local SQL Server Compact database: its file, its tables, the schema version stored
    /// in it and the one connection every adapter shares.
    /// </summary>
    class DBController
    {
        private const string DB_FOLDER_NAME = "\\CalraDexSuite";
        private const string DB_FILE_NAME = "\\CalraDexSuite.sdf";

        /// <summary>
        /// One row holding the schema version the database was last opened with.
        /// </summary>
        public const string DB_VERSION_CREATE_TABLE_SQL = "create table DB_Version (version nvarchar(20));";

        private static readonly object s_connectionLock = new object();
        private static SqlCeConnection s_connection;
        private static string s_connectionPath;

        private bool m_isFirstRun;
        private string m_previousDbVersion;

        public bool IsFirstRun
        {
            get { return m_isFirstRun; }
        }

        /// <summary>
        /// The version stored in an existing database before initialize() replaced it; "" when none
        /// could be read, null on a new database.
        /// </summary>
        public string PreviousDbVersion
        {
            get { return m_previousDbVersion; }
        }

        public string CurrentDbVersion
        {
            get { return ApplicationProperties.DB_VERSION; }
        }

        private static string GetDbFolderPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + DB_FOLDER_NAME;
        }

        private static string GetDbFilePath()
        {
            return GetDbFolderPath() + DB_FILE_NAME;
        }

        private static string GetConnectionString(string dbFilePath)
        {
            return "Data Source=" + dbFilePath;
        }

        /// <summary>
        /// Creates the folder and the database file when missing. A new database gets every table
        /// and the current version, and true is returned. For an existing one the stored version is
        /// kept in PreviousDbVersion, the current version is stored, and false is returned.
        /// </summary>
        public bool initialize()
        {
            string folderPath = GetDbFolderPath();
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            string dbFilePath = GetDbFilePath();
            m_isFirstRun = !File.Exists(dbFilePath);

            if (m_isFirstRun)
            {
                // A connection left open on a file of the same path that has since been removed
                // must not be reused for the new file.
                CloseSharedConnection();
                using (SqlCeEngine engine = new SqlCeEngine(GetConnectionString(dbFilePath)))
                {
                    engine.CreateDatabase();
                }

                CreateTables();
                m_previousDbVersion = null;
                StoreVersion(CurrentDbVersion);
                return true;
            }

            m_previousDbVersion = ReadStoredVersion();
            StoreVersion(CurrentDbVersion);
            return false;
        }

        /// <summary>
        /// All tables are created in one transaction, so a failure leaves none of them.
        /// </summary>
        private void CreateTables()
        {
            string[] createTableSqls = new string[]
            {
                TasksDBAdapter.CREATE_TABLE_SQL,
                ProjectsDBAdapter.CREATE_TABLE_SQL,
                ContextsDBAdapter.CREATE_TABLE_SQL,
                TaskContextsDBAdapter.CREATE_TABLE_SQL,
                EmailAttachmentsDBAdapter.CREATE_TABLE_SQL,
                ContactAttachmentsDBAdapter.CREATE_TABLE_SQL,
                TrickleLogDBAdapter.CREATE_TABLE_SQL,
                SyncPropsDBAdapter.CREATE_TABLE_SQL,
                DramezoSettingsDBAdapter.CREATE_TABLE_SQL,
                DB_VERSION_CREATE_TABLE_SQL
            };

            SqlCeConnection conn = GetSqlCeConnection();
            using (SqlCeTransaction tran = conn.BeginTransaction())
            {
                try
                {
                    foreach (string sql in createTableSqls)
                    {
                        using (SqlCeCommand cmd = new SqlCeCommand(sql, conn))
                        {
                            cmd.Transaction = tran;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tran.Commit(CommitMode.Immediate);
                }
                catch (Exception ex)
                {
                    Logger.GetInstance().Error(GetType().Name, "Error creating the database tables", ex);
                    tran.Rollback();
                }
            }
        }

        /// <summary>
        /// Returns "" when the database holds no version, or when DB_Version cannot be read (the
        /// error is logged).
        /// </summary>
        private string ReadStoredVersion()
        {
            SqlCeConnection conn = GetSqlCeConnection();
            try
            {
                using (SqlCeCommand cmd = new SqlCeCommand("select version from DB_Version;", conn))
                {
                    object version = cmd.ExecuteScalar();
                    return (version == null || version == DBNull.Value) ? "" : version.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Error reading the DB version", ex);
            }
            return "";
        }

        /// <summary>
        /// Replaces the stored version, so DB_Version keeps a single row.
        /// </summary>
        private void StoreVersion(string version)
        {
            SqlCeConnection conn = GetSqlCeConnection();
            using (SqlCeTransaction tran = conn.BeginTransaction())
            {
                using (SqlCeCommand deleteCmd = new SqlCeCommand("delete from DB_Version;", conn))
                using (SqlCeCommand insertCmd = new SqlCeCommand("insert into DB_Version (version) values (@VERSION);", conn))
                {
                    insertCmd.Parameters.Add(new SqlCeParameter("@VERSION", version));
                    try
                    {
                        deleteCmd.Transaction = tran;
                        insertCmd.Transaction = tran;
                        deleteCmd.ExecuteNonQuery();
                        insertCmd.ExecuteNonQuery();
                        tran.Commit(CommitMode.Immediate);
                    }
                    catch (Exception ex)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error storing the DB version", ex);
                        tran.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// 5.5 orders email and contact tasks: adds email_task_order and contact_task_order to the
        /// attachment tables of a 5.4.5 database. Each column is added on its own, so one that
        /// already exists does not stop the other.
        /// </summary>
        public void UpgradeDBFrom_5_4_5_to_5_5()
        {
            AddColumn(EmailAttachmentsDBAdapter.TABLE_NAME, "email_task_order INT");
            AddColumn(ContactAttachmentsDBAdapter.TABLE_NAME, "contact_task_order INT");
        }

        private void AddColumn(string tableName, string columnDefinition)
        {
            SqlCeConnection conn = GetSqlCeConnection();
            using (SqlCeTransaction tran = conn.BeginTransaction())
            {
                using (SqlCeCommand cmd = new SqlCeCommand("ALTER TABLE " + tableName + " ADD " + columnDefinition + ";", conn))
                {
                    try
                    {
                        cmd.Transaction = tran;
                        cmd.ExecuteNonQuery();
                        tran.Commit(CommitMode.Immediate);
                    }
                    catch (Exception ex)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error adding column " + columnDefinition + " to " + tableName, ex);
                        tran.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// The open connection shared by all adapters. It is opened on first use and opened again
        /// when it was closed or when the database path has changed (the data folder is read on
        /// every call).
        /// </summary>
        public static SqlCeConnection GetSqlCeConnection()
        {
            string dbFilePath = GetDbFilePath();
            lock (s_connectionLock)
            {
                if (s_connection != null && s_connectionPath != dbFilePath)
                {
                    CloseSharedConnection();
                }

                if (s_connection == null)
                {
                    s_connection = new SqlCeConnection(GetConnectionString(dbFilePath));
                    s_connectionPath = dbFilePath;
                }

                if (s_connection.State != System.Data.ConnectionState.Open)
                {
                    s_connection.Open();
                }

                return s_connection;
            }
        }

        private static void CloseSharedConnection()
        {
            lock (s_connectionLock)
            {
                if (s_connection == null)
                {
                    return;
                }

                try
                {
                    s_connection.Close();
                    s_connection.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.GetInstance().Error("DBController", "Error closing the DB connection", ex);
                }
                s_connection = null;
                s_connectionPath = null;
            }
        }
    }
}
