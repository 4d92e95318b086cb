// Stand-in for SQL Server Compact (System.Data.SqlServerCe): a command, its SQL turned into SQLite's dialect and run through Mono.Data.Sqlite.
using System;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : IDisposable
    {
        private static readonly Regex IDENTITY_COLUMN = new Regex(@"\bint\s+primary\s+key\s+identity\s*\(\s*1\s*,\s*1\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex IDENTITY_VALUE = new Regex(@"@@identity\b", RegexOptions.IgnoreCase);

        private readonly string m_CommandText;
        private readonly SqlCeConnection m_Connection;
        private readonly SqlCeParameterCollection m_Parameters = new SqlCeParameterCollection();
        private SqlCeTransaction m_Transaction;
        private SqliteCommand m_Command;

        public SqlCeCommand(string sql, SqlCeConnection conn)
        {
            m_CommandText = sql;
            m_Connection = conn;
        }

        public SqlCeParameterCollection Parameters
        {
            get { return m_Parameters; }
        }

        /// <summary>
        /// When null the command runs on the connection alone (autocommit).
        /// </summary>
        public SqlCeTransaction Transaction
        {
            get { return m_Transaction; }
            set { m_Transaction = value; }
        }

        public int ExecuteNonQuery()
        {
            return Prepare().ExecuteNonQuery();
        }

        /// <summary>
        /// The first column of the first row, or null when there is no row. @@IDENTITY comes back
        /// as a decimal, as SQL Server Compact gives it; other integers as Int32 where they fit.
        /// </summary>
        public object ExecuteScalar()
        {
            object value = Prepare().ExecuteScalar();
            if (IDENTITY_VALUE.IsMatch(m_CommandText) && value is long)
            {
                return (decimal)(long)value;
            }
            return SqlCeDataReader.ToCeValue(value);
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(Prepare().ExecuteReader());
        }

        public void Dispose()
        {
            if (m_Command != null)
            {
                m_Command.Dispose();
                m_Command = null;
            }
        }

        /// <summary>
        /// Builds the SQLite command afresh for each run, so parameters and the transaction set
        /// after construction are taken.
        /// </summary>
        private SqliteCommand Prepare()
        {
            Dispose();
            m_Command = new SqliteCommand(Translate(m_CommandText), m_Connection.SqliteConnection);
            if (m_Transaction != null)
            {
                m_Command.Transaction = m_Transaction.SqliteTransaction;
            }
            foreach (SqlCeParameter parameter in m_Parameters.Items)
            {
                m_Command.Parameters.Add(new SqliteParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value));
            }
            return m_Command;
        }

        private static string Translate(string sql)
        {
            sql = IDENTITY_COLUMN.Replace(sql, "integer primary key autoincrement");
            return IDENTITY_VALUE.Replace(sql, "last_insert_rowid()");
        }
    }
}
