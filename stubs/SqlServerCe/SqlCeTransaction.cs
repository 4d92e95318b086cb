// Stand-in for SQL Server Compact (System.Data.SqlServerCe): a transaction, run as a SQLite transaction.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// SQLite writes a committed transaction to disk before Commit returns, so both modes behave
    /// like Immediate.
    /// </summary>
    public enum CommitMode
    {
        Deferred,
        Immediate
    }

    public class SqlCeTransaction : IDisposable
    {
        private readonly SqliteTransaction m_Transaction;

        internal SqlCeTransaction(SqliteTransaction transaction)
        {
            m_Transaction = transaction;
        }

        internal SqliteTransaction SqliteTransaction
        {
            get { return m_Transaction; }
        }

        public void Commit()
        {
            m_Transaction.Commit();
        }

        public void Commit(CommitMode mode)
        {
            m_Transaction.Commit();
        }

        public void Rollback()
        {
            m_Transaction.Rollback();
        }

        /// <summary>
        /// Rolls back when neither committed nor rolled back.
        /// </summary>
        public void Dispose()
        {
            m_Transaction.Dispose();
        }
    }
}
