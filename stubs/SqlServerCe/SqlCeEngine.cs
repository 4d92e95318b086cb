// Stand-in for SQL Server Compact (System.Data.SqlServerCe): the engine's database creation, as an empty SQLite file.
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine : IDisposable
    {
        private readonly string m_DataSource;

        public SqlCeEngine(string connectionString)
        {
            m_DataSource = SqlCeConnection.GetDataSource(connectionString);
        }

        /// <summary>
        /// Creates the empty database file; throws IOException when the file already exists, as
        /// SQL Server Compact refuses to overwrite one. The folder must exist.
        /// </summary>
        public void CreateDatabase()
        {
            string path = SqlCeConnection.ToLocalPath(m_DataSource);
            if (File.Exists(path))
            {
                throw new IOException("The database file already exists: " + m_DataSource);
            }
            SqliteConnection.CreateFile(path);
        }

        public void Dispose()
        {
        }
    }
}
