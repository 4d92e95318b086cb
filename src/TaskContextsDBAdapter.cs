/*
 * Reads and writes rows of the Task_Contexts table, which links a task id to a context id with a
 * per-context order and an optional global id. Every method takes the shared SQL CE connection
 * from DBController and disposes only its own commands, readers and transactions. GetAll builds
 * TaskContext objects from every row. Insert stores a new link and writes the generated identity
 * back into the object, and UpdateOrder, Delete and UpdateTaskContextGlobalId use that id to find
 * the row. Database errors are logged, not thrown, except those raised before a method's try block
 * starts.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace TasksAndProjectsOutlookAddin
{
    class TaskContextsDBAdapter
    {
        internal static string TABLE_NAME = "Task_Contexts";

        /// <summary>
        /// IDENTITY(1,1) numbers rows from 1 and adds 1 for each insert.
        /// </summary>
        public const string CREATE_TABLE_SQL =
            "create table Task_Contexts (id int primary key IDENTITY(1,1), global_id int,task_id int, context_id int, context_order int); ";

        public SqlCeConnection GetConnection()
        {
            return DBController.GetSqlCeConnection();
        }

        /// <summary>
        /// Retrieves all task contexts.
        /// </summary>
        public List<TaskContext> GetAll()
        {
            var result = new List<TaskContext>();

            try
            {
                SqlCeConnection connection = GetConnection();

                using (var command = new SqlCeCommand("select id, global_id, task_id, context_id, context_order from Task_Contexts;", connection))
                {

                    using (var reader = command.ExecuteReader())
                    {	// loop through the results in the data reader

                        // Column ordinals are looked up once, before the loop, and reused for
                        // every row.
                        int idIndex = reader.GetOrdinal("id");
                        int globalIdIndex = reader.GetOrdinal("global_id");
                        int taskIdIndex = reader.GetOrdinal("task_id");
                        int contextIdIndex = reader.GetOrdinal("context_id");
                        int contextOrderIndex = reader.GetOrdinal("context_order");

                        while (reader.Read())
                        {
                            var taskContext = new TaskContext();
                            taskContext.Id = reader.GetInt32(idIndex);
                            // Only the raw task and context ids are filled in; no Task or Context
                            // object is resolved here.
                            taskContext.RawTaskId = reader.GetInt32(taskIdIndex);
                            taskContext.RawContextId = reader.GetInt32(contextIdIndex);
                            taskContext.ContextOrder = reader.GetInt32(contextOrderIndex);
                            // A NULL global_id leaves GlobalId at the value a new TaskContext
                            // starts with.
                            if (!reader.IsDBNull(globalIdIndex))
                            {
                                taskContext.GlobalId = reader.GetInt32(globalIdIndex);
                            }
                            result.Add(taskContext);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // The list is still returned after an error, holding the rows read before the
                // failure, or none.
                Logger.GetInstance().Error(GetType().Name, "Error retrieving TaskContexts", e);
            }
            return result;
        }

        /// <summary>
        /// Inserts a new task context to DB.
        /// </summary>
        public void Insert(TaskContext taskContext)
        {
            SqlCeConnection connection = GetConnection();
            // string.Format with no arguments returns the text unchanged.
            string sqlInsert = string.Format(
                "insert into Task_Contexts (global_id, task_id, context_id, context_order)  values (@GLOBAL_ID, @TASK_ID, @CONTEXT_ID, @CONTEXT_ORDER);"
            );

            // The insert and the @@IDENTITY read run in one transaction, so the identity read
            // belongs to this insert.
            using (var transaction = connection.BeginTransaction())
            {
                using (var command = new SqlCeCommand(sqlInsert, connection))
                {
                    using (var idCommand = new SqlCeCommand("SELECT @@IDENTITY as NewID", connection))
                    {

                        // Without an assigned global id the column gets NULL. Task and Context
                        // must be non-null with ids set; these lines run before the try, so an
                        // exception here is not logged and the transaction is disposed without a
                        // commit.
                        command.Parameters.Add(
                            new SqlCeParameter("@GLOBAL_ID", taskContext.IsAssignedGlobalId() ? (object)taskContext.GlobalId : System.DBNull.Value));
                        command.Parameters.Add(
                            new SqlCeParameter("@TASK_ID", taskContext.Task.Id));
                        command.Parameters.Add(
                            new SqlCeParameter("@CONTEXT_ID", taskContext.Context.Id));
                        command.Parameters.Add(
                            new SqlCeParameter("@CONTEXT_ORDER", taskContext.ContextOrder));
                        try
                        {
                            command.Transaction = transaction;
                            idCommand.Transaction = transaction;
                            // After this insert the identity query returns the new id as a
                            // decimal, so it is cast and then narrowed with decimal.ToInt32, for
                            // example 42m becomes 42.
                            command.ExecuteNonQuery();

                            // Retrieve the ID of newly created row
                            var taskContextId = (decimal)idCommand.ExecuteScalar();
                            // CommitMode.Immediate flushes the commit to the database file at
                            // once.
                            transaction.Commit(CommitMode.Immediate);
                            // The generated id is written back, once the row is committed, so later
                            // UpdateOrder, Delete and UpdateTaskContextGlobalId calls can address it.
                            taskContext.Id = decimal.ToInt32(taskContextId);
                        }
                        catch (System.Exception e)
                        {
                            Logger.GetInstance().Error(GetType().Name, "Error inserting TaskContexts", e);
                            // After a rollback taskContext.Id keeps its previous value.
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// updates a task context in DB.
        /// </summary>
        public void UpdateOrder(TaskContext taskContext)
        {
            // Runs without a transaction and changes only context_order. The row is matched by Id,
            // so Id must come from Insert or GetAll; if no row has that id, nothing changes and
            // nothing is logged.
            try
            {
                SqlCeConnection connection = GetConnection();
                using (var command = new SqlCeCommand("update Task_Contexts set context_order=@CONTEXT_ORDER where id=@ID;", connection))
                {
                    command.Parameters.Add(
                        new SqlCeParameter("@CONTEXT_ORDER", taskContext.ContextOrder));
                    command.Parameters.Add(
                        new SqlCeParameter("@ID", taskContext.Id));
                    command.ExecuteNonQuery();
                }
            }
            catch (System.Exception e)
            {
                Logger.GetInstance().Error(GetType().Name, "Error updating TaskContext", e);
            }
        }

        /// <summary>
        /// Deletes a task context in DB.
        /// </summary>
        public void Delete(TaskContext taskContext)
        {
            // The row is matched by Id; an id with no stored row deletes nothing. Errors inside
            // the try are logged and the transaction is rolled back.
            SqlCeConnection connection = GetConnection();
            string sqlDelete = "delete from Task_Contexts where id = @ID;";

            using (var transaction = connection.BeginTransaction())
            {
                using (var command = new SqlCeCommand(sqlDelete, connection))
                {
                    command.Parameters.Add(new SqlCeParameter("@ID", taskContext.Id));
                    try
                    {
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                        transaction.Commit(CommitMode.Immediate);
                    }
                    catch (System.Exception e)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error deleting TaskContext", e);
                        transaction.Rollback();
                    }
                }
            }
        }

        internal void UpdateTaskContextGlobalId(TaskContext taskContext)
        {
            SqlCeConnection connection = GetConnection();

            using (var transaction = connection.BeginTransaction())
            {
                using (var command = new SqlCeCommand("UPDATE task_contexts SET global_id=@GLOBAL_ID where id=@ID", connection))
                {
                    // GlobalId is passed as it is here, whereas Insert turns an unassigned global
                    // id into NULL.
                    command.Parameters.Add(new SqlCeParameter("@GLOBAL_ID", taskContext.GlobalId));
                    command.Parameters.Add(new SqlCeParameter("@ID", taskContext.Id));

                    try
                    {
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                        transaction.Commit(CommitMode.Immediate);
                    }
                    catch (System.Exception e)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error updating task global ID in DB", e);
                        transaction.Rollback();
                    }
                }
            }
        }

    }
}
