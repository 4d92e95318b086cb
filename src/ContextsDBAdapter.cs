/*
 * Reads and writes rows of the Contexts table in a SQL Server Compact database, mapping each row
 * to a Context object. Every method takes its connection from GetConnection. Each write runs one
 * parameterized command inside its own transaction, which is committed on success and rolled back
 * on any exception. Failures are logged and not rethrown, so callers get an empty or partial list,
 * or an unchanged row, instead of an exception. A new row's id comes from the identity column, and
 * the global id can be set later through UpdateContextGlobalId.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlServerCe;

namespace TasksAndProjectsOutlookAddin {
    class ContextsDBAdapter {

        /// <summary>
        /// Returns the connection supplied by DBController; no method in this class disposes it, so
        /// its lifetime is left to that supplier.
        /// </summary>
        public SqlCeConnection GetConnection() {
            return DBController.GetSqlCeConnection();
        }

        /// <summary>
        /// Returns every context ordered by id. Any exception, including one raised partway through
        /// the rows, is logged, and the list is returned with the contexts read up to that point.
        /// </summary>
        public List<Context> getAllContexts() {
            List<Context> result = new List<Context>();

            try {
                SqlCeConnection conn = GetConnection();
                using (SqlCeCommand command = new SqlCeCommand("select id, global_id, name, notes, star from Contexts order by id;", conn)) {

                    using (SqlCeDataReader reader = command.ExecuteReader()) {

                        int idColIx = reader.GetOrdinal("id");
                        int globalIdColIx = reader.GetOrdinal("global_id");
                        int nameColIx = reader.GetOrdinal("name");
                        int notesColIx = reader.GetOrdinal("notes");
                        int starColIx = reader.GetOrdinal("star");

                        while (reader.Read()) {
                            Context context = new Context();

                            context.Id = reader.GetInt32(idColIx);
                            // A NULL global_id, which InsertContext writes when no global id is
                            // assigned, reads back as 0.
                            context.GlobalId = reader.IsDBNull(globalIdColIx) ? 0 : reader.GetInt32(globalIdColIx);
                            context.Name = reader.GetString(nameColIx);
                            context.Note = reader.IsDBNull(notesColIx) ? "" : reader.GetString(notesColIx);
                            // star is stored as an int and only the value 1 maps to true, so a
                            // stored 2 or a NULL (read as 0) both give false.
                            int star = reader.IsDBNull(starColIx) ? 0 : reader.GetInt32(starColIx);
                            context.Star = (star == 1);

                            result.Add(context);
                        }
                    }
                }
            } catch (Exception ex) {
                Logger.GetInstance().Error(GetType().Name, "Error retrieving all Contexts from DB", ex);
            }

            return result;
        }


        public void DeleteContext(Context context) {
            SqlCeConnection conn = GetConnection();
            using (SqlCeTransaction transaction = conn.BeginTransaction()) {
                using (SqlCeCommand command = new SqlCeCommand("delete from Contexts where id = @ID;", conn)) {
                    command.Parameters.Add(new SqlCeParameter("@ID", context.Id));
                    try {
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                        // CommitMode.Immediate flushes the commit to the database file at once
                        // instead of deferring it.
                        transaction.Commit(System.Data.SqlServerCe.CommitMode.Immediate);
                    } catch (Exception ex) {
                        // The row stays in place after the rollback, and since the error is only
                        // logged the caller gets no sign that the delete failed.
                        transaction.Rollback();
                        Logger.GetInstance().Error(GetType().Name, "Error deleting Context from DB", ex);
                    }
                }
            }
        }
        internal static string TABLE_NAME = "Contexts";
        /// <summary>
        /// id is an identity column that starts at 1 and steps by 1. name holds at most 200
        /// characters, which is why the write methods cut longer names to 200 before binding them.
        /// </summary>
        public const string CREATE_TABLE_SQL = "create table Contexts (id int primary key IDENTITY(1,1), global_id int,name nvarchar(200), notes ntext default null, star int default 0);";

        /// <summary>
        /// Writes name, star and notes for the row whose id matches context.Id and leaves global_id
        /// untouched. If no row has that id, nothing is updated and no error is raised.
        /// </summary>
        public void UpdateContext(Context context) {

            SqlCeConnection conn = GetConnection();

            using (SqlCeTransaction transaction = conn.BeginTransaction()) {
                using (SqlCeCommand command = new SqlCeCommand("Update Contexts set name = @NAME, star = @STAR, notes = @NOTES where id = @ID;", conn)) {

                    //add parameters to avoid cross culture problems
                    command.Parameters.Add(new SqlCeParameter("@ID", context.Id));
                    // Example: a 250-character name is stored as its first 200 characters; a null
                    // name is passed through unchanged.
                    command.Parameters.Add(new SqlCeParameter("@NAME", (context.Name != null && context.Name.Length > 200) ? context.Name.Substring(0, 200) : context.Name));
                    command.Parameters.Add(new SqlCeParameter("@NOTES", context.Note));
                    command.Parameters.Add(new SqlCeParameter("@STAR", context.Star ? 1 : 0));

                    try {
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                        transaction.Commit(System.Data.SqlServerCe.CommitMode.Immediate);
                    } catch (Exception ex) {
                        Logger.GetInstance().Error(GetType().Name, "Error updating Context in DB", ex);
                        transaction.Rollback();
                    }
                }
            }

        }


        /// <summary>
        /// Inserts a new row and sets context.Id to the identity value the database assigned.
        /// </summary>
        public void InsertContext(Context context) {
            SqlCeConnection conn = GetConnection();
            using (SqlCeTransaction transaction = conn.BeginTransaction()) {

                //inserting context, and retrieving the id of the newly inserted context
                using (SqlCeCommand command = new SqlCeCommand("insert into Contexts (global_id, name, notes, star) values (@GLOBAL_ID, @NAME, @NOTES, @STAR);", conn)) {
                    //query to get the ID of the last entry inserted.
                    using (SqlCeCommand idCommand = new SqlCeCommand("SELECT @@IDENTITY as NewID", conn)) {

                        //add parameters to avoid cross culture problems
                        command.Parameters.Add(new SqlCeParameter("@GLOBAL_ID", context.IsAssignedGlobalId() ? (object)context.GlobalId : DBNull.Value));
                        command.Parameters.Add(new SqlCeParameter("@NAME", (context.Name != null && context.Name.Length > 200) ? context.Name.Substring(0, 200) : context.Name));
                        command.Parameters.Add(new SqlCeParameter("@NOTES", context.Note));
                        command.Parameters.Add(new SqlCeParameter("@STAR", context.Star ? 1 : 0));

                        try {
                            command.Transaction = transaction;
                            // Both commands must share the transaction, because SELECT @@IDENTITY
                            // on the same connection returns the identity produced by the insert
                            // just run in it.
                            idCommand.Transaction = transaction;

                            command.ExecuteNonQuery();
                            //runs the second command to get the id of the record we inserted
                            decimal id = (decimal)idCommand.ExecuteScalar();

                            // SQL Server Compact returns @@IDENTITY as a numeric value, which is
                            // unboxed here as a decimal and narrowed to int.
                            context.Id = Decimal.ToInt32(id);

                            transaction.Commit(System.Data.SqlServerCe.CommitMode.Immediate);
                        } catch (Exception ex) {
                            Logger.GetInstance().Error(GetType().Name, "Error inserting Context in DB", ex);
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores context.GlobalId on the row whose id matches context.Id; this is the only method
        /// here that writes global_id after a row is inserted.
        /// </summary>
        internal void UpdateContextGlobalId(Context context) {
            SqlCeConnection conn = GetConnection();

            using (SqlCeTransaction transaction = conn.BeginTransaction()) {
                using (SqlCeCommand command = new SqlCeCommand("UPDATE contexts SET global_id=@GLOBAL_ID where id=@ID", conn)) {

                    //add parameters to avoid cross culture problems
                    command.Parameters.Add(new SqlCeParameter("@GLOBAL_ID", context.GlobalId));
                    command.Parameters.Add(new SqlCeParameter("@ID", context.Id));

                    try {
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                        transaction.Commit(System.Data.SqlServerCe.CommitMode.Immediate);
                    } catch (Exception ex) {
                        Logger.GetInstance().Error(GetType().Name, "Error updating context global ID in DB", ex);
                        transaction.Rollback();
                    }
                }
            }
        }
    }
}
