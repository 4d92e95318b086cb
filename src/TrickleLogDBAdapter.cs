/*
 * Keeps the sync queue of local changes in a SQL Server Compact table. Insert adds a row and
 * writes the generated id back to the trickle. GetUncommitted reads the pending rows in id order,
 * MarkCommitted flags one row by that id, and DeleteCommittedTrickles removes the flagged rows.
 * Because of that id link, a trickle must be inserted before it can be marked. Each write runs in
 * its own transaction, committed with CommitMode.Immediate and rolled back when a statement
 * throws, while the read uses no transaction. Every method gets its connection from DBController
 * through GetConnection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// The queue of local changes waiting to be synced (table Trickle_Log). Rows are kept with
    /// committed=1 once the server has taken them, until DeleteCommittedTrickles removes them.
    /// Errors are logged and swallowed.
    /// </summary>
    class TrickleLogDBAdapter
    {
        /// <summary>
        /// The SQL strings in this class spell the table name out, so changing this value alone
        /// does not change the table the methods use.
        /// </summary>
        internal static string TABLE_NAME = "Trickle_Log";

        /// <summary>
        /// object_type and operation_type hold the numeric values of TrickleUpdate's enums;
        /// committed is 0 or 1.
        /// </summary>
        public const string CREATE_TABLE_SQL = "create table Trickle_Log (" +
            "id int primary key IDENTITY(1,1)," +
            " object_id int," +
            " object_global_id int," +
            " object_type int," +
            " operation_type int," +
            " committed int default 0);";

        /// <summary>
        /// Each public method calls this once, and none of them closes or disposes the connection
        /// it gets.
        /// </summary>
        public SqlCeConnection GetConnection()
        {
            return DBController.GetSqlCeConnection();
        }

        /// <summary>
        /// Stores the trickle and writes the new row's id back to trickle.Id. An unassigned global
        /// id (0) is stored as NULL.
        /// </summary>
        public void Insert(TrickleUpdate trickle)
        {
            SqlCeConnection conn = GetConnection();
            string sql = "insert into Trickle_Log (object_id, object_global_id, object_type, operation_type, committed) " +
                "values (@OBJECT_ID, @OBJECT_GLOBAL_ID, @OBJECT_TYPE, @OPERATION_TYPE, @COMMITTED);";

            // Both the insert and the identity query run in this transaction on one connection. So
            // @@IDENTITY reads the id made by this insert, and the row and its id are committed or
            // undone together.
            using (SqlCeTransaction tran = conn.BeginTransaction())
            {
                using (SqlCeCommand cmd = new SqlCeCommand(sql, conn))
                using (SqlCeCommand cmd2 = new SqlCeCommand("SELECT @@IDENTITY as NewID", conn))
                {
                    cmd.Parameters.Add(new SqlCeParameter("@OBJECT_ID", trickle.ObjectId));
                    cmd.Parameters.Add(new SqlCeParameter("@OBJECT_GLOBAL_ID", trickle.IsObjectAssignedGlobalId() ? (object)trickle.ObjectGlobalId : DBNull.Value));
                    // Enums are stored as their int values and GetUncommitted casts them back.
                    // Renumbering TrickleUpdate's enum members therefore changes what rows already
                    // queued mean.
                    cmd.Parameters.Add(new SqlCeParameter("@OBJECT_TYPE", (int)trickle.ObjectType));
                    cmd.Parameters.Add(new SqlCeParameter("@OPERATION_TYPE", (int)trickle.OperationType));
                    cmd.Parameters.Add(new SqlCeParameter("@COMMITTED", trickle.Committed ? 1 : 0));
                    try
                    {
                        cmd.Transaction = tran;
                        cmd2.Transaction = tran;
                        cmd.ExecuteNonQuery();
                        // The scalar is unboxed as decimal, the type this cast requires, and is
                        // then narrowed to int. For example, an id arriving as 42m is stored on
                        // the trickle as 42.
                        decimal newId = (decimal)cmd2.ExecuteScalar();
                        trickle.Id = decimal.ToInt32(newId);
                        // Immediate writes the commit to the database file before returning,
                        // rather than leaving it to a later flush.
                        tran.Commit(CommitMode.Immediate);
                    }
                    catch (Exception ex)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error inserting TrickleUpdate in DB", ex);
                        // Undoes the insert, so no row is queued and the caller learns of it only
                        // through the log.
                        tran.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// The trickles not yet committed, oldest first. Only the stored ids are filled in:
        /// Object is left null for the caller to resolve from ObjectType and ObjectId.
        /// </summary>
        public List<TrickleUpdate> GetUncommitted()
        {
            // This list is created before the try, so an error still returns a list: either empty
            // or holding the rows read before the failure.
            List<TrickleUpdate> trickles = new List<TrickleUpdate>();

            try
            {
                SqlCeConnection conn = GetConnection();
                // The ids come from IDENTITY(1,1) and grow by one from 1, so ordering by id
                // returns changes in the order they were inserted.
                using (SqlCeCommand cmd = new SqlCeCommand("select id, object_id, object_global_id, object_type, operation_type from Trickle_Log where committed = @COMMITTED order by id;", conn))
                {
                    cmd.Parameters.Add(new SqlCeParameter("@COMMITTED", 0));
                    using (SqlCeDataReader dr = cmd.ExecuteReader())
                    {
                        // The ordinals are looked up once before the loop instead of by name on
                        // every row.
                        int ID_ORDINAL = dr.GetOrdinal("id");
                        int OBJECT_ID_ORDINAL = dr.GetOrdinal("object_id");
                        int OBJECT_GLOBAL_ID_ORDINAL = dr.GetOrdinal("object_global_id");
                        int OBJECT_TYPE_ORDINAL = dr.GetOrdinal("object_type");
                        int OPERATION_TYPE_ORDINAL = dr.GetOrdinal("operation_type");

                        while (dr.Read())
                        {
                            TrickleUpdate trickle = new TrickleUpdate();
                            trickle.Id = dr.GetInt32(ID_ORDINAL);
                            trickle.ObjectId = dr.GetInt32(OBJECT_ID_ORDINAL);
                            // A NULL column leaves ObjectGlobalId as the new TrickleUpdate set it.
                            if (!dr.IsDBNull(OBJECT_GLOBAL_ID_ORDINAL))
                            {
                                trickle.ObjectGlobalId = dr.GetInt32(OBJECT_GLOBAL_ID_ORDINAL);
                            }
                            trickle.ObjectType = (TrickleUpdate.TrickleObjectType)dr.GetInt32(OBJECT_TYPE_ORDINAL);
                            trickle.OperationType = (TrickleUpdate.TrickleOperationType)dr.GetInt32(OPERATION_TYPE_ORDINAL);
                            // Only rows with committed = 0 were selected, so every trickle read
                            // here is uncommitted.
                            trickle.Committed = false;
                            trickles.Add(trickle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Error retrieving uncommitted TrickleUpdates from DB", ex);
            }

            return trickles;
        }

        /// <summary>
        /// Marks the row of trickle.Id as committed and sets trickle.Committed once stored.
        /// </summary>
        public void MarkCommitted(TrickleUpdate trickle)
        {
            SqlCeConnection conn = GetConnection();

            using (SqlCeTransaction tran = conn.BeginTransaction())
            {
                using (SqlCeCommand cmd = new SqlCeCommand("update Trickle_Log set committed = @COMMITTED where id = @ID;", conn))
                {
                    cmd.Parameters.Add(new SqlCeParameter("@COMMITTED", 1));
                    // The row is matched by the id that Insert wrote back. An id that no row has
                    // updates nothing, yet still commits and flags the trickle as committed.
                    cmd.Parameters.Add(new SqlCeParameter("@ID", trickle.Id));
                    try
                    {
                        cmd.Transaction = tran;
                        cmd.ExecuteNonQuery();
                        tran.Commit(CommitMode.Immediate);
                        // This is set only after the commit succeeds, so a failed store leaves the
                        // flag as it was.
                        trickle.Committed = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error marking TrickleUpdate committed in DB", ex);
                        tran.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// Removes every committed trickle; uncommitted ones stay queued.
        /// </summary>
        public void DeleteCommittedTrickles()
        {
            SqlCeConnection conn = GetConnection();

            using (SqlCeTransaction tran = conn.BeginTransaction())
            {
                using (SqlCeCommand cmd = new SqlCeCommand("delete from Trickle_Log where committed = @COMMITTED;", conn))
                {
                    cmd.Parameters.Add(new SqlCeParameter("@COMMITTED", 1));
                    try
                    {
                        cmd.Transaction = tran;
                        // One statement deletes every committed row at once. With no such rows it
                        // affects none and still commits.
                        cmd.ExecuteNonQuery();
                        tran.Commit(CommitMode.Immediate);
                    }
                    catch (Exception ex)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error deleting committed TrickleUpdates from DB", ex);
                        tran.Rollback();
                    }
                }
            }
        }
    }
}
