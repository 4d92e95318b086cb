// Stand-in for SQL Server Compact (System.Data.SqlServerCe): a database connection, opened as a SQLite file through Mono.Data.Sqlite.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDisposable
    {
        private readonly string m_DataSource;
        private readonly SqliteConnection m_Connection;

        /// <summary>
        /// Takes a SQL Server Compact connection string ("Data Source=&lt;path&gt;"; other keys are
        /// ignored). The file is created when the connection is first opened.
        /// </summary>
        public SqlCeConnection(string connectionString)
        {
            m_DataSource = GetDataSource(connectionString);

            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = ToLocalPath(m_DataSource);
            builder.Version = 3;
            m_Connection = new SqliteConnection(builder.ConnectionString);
        }

        /// <summary>
        /// The path as given in the connection string.
        /// </summary>
        public string DataSource
        {
            get { return m_DataSource; }
        }

        public ConnectionState State
        {
            get { return m_Connection.State; }
        }

        internal SqliteConnection SqliteConnection
        {
            get { return m_Connection; }
        }

        public void Open()
        {
            m_Connection.Open();
        }

        public void Close()
        {
            m_Connection.Close();
        }

        public SqlCeTransaction BeginTransaction()
        {
            return new SqlCeTransaction(m_Connection.BeginTransaction());
        }

        public void Dispose()
        {
            m_Connection.Dispose();
        }

        internal static string GetDataSource(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            object value;
            if (!builder.TryGetValue("Data Source", out value) && !builder.TryGetValue("DataSource", out value))
            {
                throw new ArgumentException("The connection string has no Data Source.", "connectionString");
            }
            return (string)value;
        }

        /// <summary>
        /// SQLite opens the file itself, past Mono's path mapping, so Windows separators in the
        /// project's paths are turned into this system's here.
        /// </summary>
        internal static string ToLocalPath(string path)
        {
            if (Path.DirectorySeparatorChar != '\\')
            {
                return path.Replace('\\', Path.DirectorySeparatorChar);
            }
            return path;
        }
    }
}
