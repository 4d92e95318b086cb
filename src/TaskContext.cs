/*
 * Two pieces of task data are handled here: the link between a task and a context, and the storage
 * of email attachments in a local SQL CE table. TaskContext pairs a Task with a Context and an
 * order, and keeps raw ids for objects not yet loaded. Its equality, hash and ordering depend only
 * on the context. EmailAttachmentsDBAdapter reads every attachment row, inserts one row and copies
 * the new identity back into the object's Id, deletes by Id, and rewrites just the order column.
 * Each write runs in its own transaction. Inside it, failures are logged and rolled back rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Web.UI;
using Resources = TasksAndProjectsOutlookAddin.Properties.Resources;
using Forms = System.Windows.Forms;
using System.Web.UI.WebControls;
using System.Data.SqlServerCe;
using System.Web.Script.Serialization;
using System.Runtime.CompilerServices;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Equals, GetHashCode and CompareTo all depend on Context, never on Task, so links from
    /// different tasks to the same context at the same order count as equal.
    /// </summary>
    public class TaskContext : DramezoObject, IComparable<TaskContext>
    {
        private Context _context;
        private Task _task;
        // The order of the context within the task, employed when there are 2 or more contexts.
        private int _contextOrder;

        // Raw data for getting the objects, used when the objects are not yet loaded.
        private int _rawContextId;
        private int _rawTaskId;
        /// <summary>
        /// This is the server-side counterpart of _rawTaskId, read where the Task object is not
        /// loaded, just as _rawContextGlobalId pairs with _rawContextId.
        /// </summary>
        private int _rawTaskGlobalId;
        // Note the context GlobalId might change, if the Context was synchronized after the relation was created.
        private int _rawContextGlobalId;


        /// <summary>
        /// Task and Context stay null here. Until Context is set, Equals returns false against
        /// anything, and GetHashCode falls back to the reference hash.
        /// </summary>
        public TaskContext()
        {

        }

        /// <summary>
        /// Raw ids stay zero here because the task and context objects are passed in directly.
        /// </summary>
        public TaskContext(Task task, Context context, int contextOrder)
        {
            _task = task;
            _context = context;
            _contextOrder = contextOrder;
        }

        public Context Context
        {
            get { return this._context; }
            set { this._context = value; }
        }

        public Task Task
        {
            get { return this._task; }
            set { this._task = value; }
        }

        public int ContextOrder
        {
            get { return this._contextOrder; }
            set { this._contextOrder = value; }
        }

        public int RawContextId
        {
            get {return this._rawContextId;}
            set {this._rawContextId = value;}
        }

        public int RawContextGlobalId
        {
            get { return this._rawContextGlobalId; }
            set { this._rawContextGlobalId = value; }
        }

        public int RawTaskId
        {
            get { return this._rawTaskId; }
            set { this._rawTaskId = value; }
        }

        public int RawTaskGlobalId
        {
            get { return this._rawTaskGlobalId; }
            set { this._rawTaskGlobalId = value; }
        }

        public override bool Equals(object obj)
        {
            TaskContext other = obj as TaskContext;
            if (other == null)
            {
                // Other object is null
                return false;
            }
            else
            {
                 if (this._context == null || other.Context == null)
                {
                    // Currently, when Context is null, equal must return false.
                    return false;
                }
                // Task is not compared. For example, two links whose contexts are equal and whose
                // orders are both 2 are equal even if they belong to different tasks.
                return (this._context.Equals(other.Context) && this._contextOrder == other._contextOrder);
            }
            
        }

        /// <summary>
        /// Built from the context and the order, as Equals compares them; a link with no context
        /// equals nothing and keeps the reference-based hash.
        /// </summary>
        public override int GetHashCode()
        {
            // Example: a context hash of 10 and an order of 3 give 10 ^ 3 = 9. Equal links share
            // both values, so their hashes match.
            return this._context == null ? base.GetHashCode() : this._context.GetHashCode() ^ this._contextOrder;
        }


        #region IComparable<TaskContext> Members

        public int CompareTo(TaskContext other)
        {
            // Links without a context sort after those with one, and compare as equal with each
            // other; a null argument puts this instance first.
            if (other == null || other.Context == null)
            {
                return (other != null && this._context == null) ? 0 : -1;
            }

            if (this._context == null)
            {
                return 1;
            }

            // Order plays no part here. Two links to the same context with orders 1 and 2 compare
            // as 0, even though Equals returns false for them.
            return this._context.CompareTo(other.Context);
        }

        #endregion
    }

    /// <summary>
    /// Maps TaskEmailAttachment objects to rows of the Email_Attachments table, using the
    /// connection returned by DBController.GetSqlCeConnection.
    /// </summary>
    internal class EmailAttachmentsDBAdapter
    {
        // Table name
        public static string TABLE_NAME = "Email_Attachments";
        // Query for creating table
        public const string CREATE_TABLE_SQL = "create table "+
                                                    "Email_Attachments"+
                                                    " (id int primary key IDENTITY(1,1), global_id int,"+
                                                    "task_id int, "+
                                                    "store_id ntext, "+
                                                    "entry_id ntext, "+
                                                    "subject ntext, "+
                                                    "summary ntext, "+
                                                    "from_email ntext,  "+ 
                                                    "display_name ntext, "+
                                                    "email_task_order INT, "+
                                                    "email_timestamp ntext);";

        public SqlCeConnection GetConnection()
        {
            return DBController.GetSqlCeConnection();
        }


        /// <summary>
        /// Builds one TaskEmailAttachment per row. Only RawTaskId is filled, not the task object
        /// itself, so the task must be resolved from that id afterwards.
        /// </summary>
        internal List<TaskEmailAttachment> GetAll()
        {
            List<TaskEmailAttachment> queryResults = new List<TaskEmailAttachment>();

            try
            {
                SqlCeConnection dbConnection = GetConnection();
                // Columns are named explicitly, so their positions come from GetOrdinal below
                // rather than from the order of this list.
                using (SqlCeCommand dbCommand = new SqlCeCommand("select id, global_id, task_id, entry_id, store_id, subject, summary, from_email, display_name, email_timestamp, email_task_order from " + TABLE_NAME, dbConnection))
                using (SqlCeDataReader reader = dbCommand.ExecuteReader())
                {
                    // Ordinals are looked up once, before the loop, and reused for every row.
                    int colId = reader.GetOrdinal("id");
                    int colGlobalId = reader.GetOrdinal("global_id");
                    int colTaskId = reader.GetOrdinal("task_id");
                    int colEntryId = reader.GetOrdinal("entry_id");
                    int colStoreId = reader.GetOrdinal("store_id");
                    int colSubject = reader.GetOrdinal("subject");
                    int colFromEmail = reader.GetOrdinal("from_email");
                    int colDisplayName = reader.GetOrdinal("display_name");
                    int colTimestamp = reader.GetOrdinal("email_timestamp");
                    int colSummary = reader.GetOrdinal("summary");
                    int colTaskOrder = reader.GetOrdinal("email_task_order");

                    while (reader.Read())
                    {
                       
                        TaskEmailAttachment attachment = new TaskEmailAttachment();
                        attachment.Id = reader.GetInt32(colId);
                        // id and task_id are read without a null check. The other columns are
                        // checked, and a NULL there leaves that property at its default.
                        attachment.RawTaskId = reader.GetInt32(colTaskId);

                        // A NULL global_id leaves GlobalId at 0, matching Insert, which stores
                        // NULL when IsAssignedGlobalId is false.
                        if (!reader.IsDBNull(colGlobalId))
                        {
                            attachment.GlobalId = reader.GetInt32(colGlobalId);
                        }

                        if (!reader.IsDBNull(colEntryId))
                        {
                            attachment.EntryId = reader.GetString(colEntryId);
                        }

                        if (!reader.IsDBNull(colStoreId))
                        {
                            attachment.StoreId = reader.GetString(colStoreId);
                        }

                        if (!reader.IsDBNull(colSubject))
                        {
                            attachment.Subject = reader.GetString(colSubject);
                        }

                        if (!reader.IsDBNull(colFromEmail))
                        {
                            attachment.FromEmail = reader.GetString(colFromEmail);
                        }

                        if (!reader.IsDBNull(colDisplayName))
                        {
                            attachment.FromName = reader.GetString(colDisplayName);
                        }

                        if (!reader.IsDBNull(colTimestamp))
                        {
                            attachment.Timestamp = reader.GetString(colTimestamp);
                        }

                        if (!reader.IsDBNull(colSummary))
                        {
                            attachment.Summary = reader.GetString(colSummary);
                        }

                        if (!reader.IsDBNull(colTaskOrder))
                        {
                            attachment.Order = reader.GetInt32(colTaskOrder);
                        }

                        queryResults.Add(attachment);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during the read is logged, and the rows already added are still
                // returned, so the caller may get a partial or empty list instead of an exception.
                Logger.GetInstance().Error(GetType().Name, "Error retrieving EmailAttachments", e);
            }

            return queryResults;
        }


        /// <summary>
        /// On success, the object's Id is replaced by the new identity value, so it must be
        /// inserted before Delete or UpdateOrder can match its row.
        /// </summary>
        internal void Insert(TaskEmailAttachment emailAttachment)
        {
            SqlCeConnection dbConnection = GetConnection();

            // Every @name placeholder here must match a SqlCeParameter added below. SQL CE binds
            // them by name.
            string insertQuery = string.Format("insert into " + TABLE_NAME + " (global_id, task_id, entry_id, store_id, subject, summary, from_email, display_name, email_timestamp, email_task_order) "
                 + " values (@GLOBAL_ID, @TASK_ID, " 
                + " @ENTRY_ID, "
                + "@STORE_ID, " 
                + "@SUBJECT, " 
                + "@SUMMARY, "
                + "@FROM_EMAIL, "
                + "@DISPLAY_NAME, "
                + "@EMAIL_TIMESTAMP, "
                + "@EMAIL_TASK_ORDER);");

            // BeginTransaction and the parameter setup sit outside the try, so an exception from
            // them, such as a null AttachmentTask, propagates to the caller instead of being
            // logged.
            using (SqlCeTransaction transaction = dbConnection.BeginTransaction())
            {
                using (SqlCeCommand dbCommand = new SqlCeCommand(insertQuery, dbConnection))
                using (SqlCeCommand dbIdentityCommand = new SqlCeCommand("SELECT @@IDENTITY as NewID", dbConnection))
                {
                    
                    // The cast to object lets both branches of the conditional share one type. An
                    // unassigned GlobalId of 0 becomes NULL.
                    dbCommand.Parameters.Add(new SqlCeParameter("@GLOBAL_ID", emailAttachment.IsAssignedGlobalId() ? (object)emailAttachment.GlobalId : DBNull.Value));
                    // This stores the task's local Id, which GetAll later returns as RawTaskId.
                    dbCommand.Parameters.Add(new SqlCeParameter("@TASK_ID", emailAttachment.AttachmentTask.Id));
                    dbCommand.Parameters.Add(new SqlCeParameter("@ENTRY_ID", emailAttachment.EntryId));
                    // convertStringParameterForDB turns both null and "" into NULL, so an empty
                    // string is read back by GetAll as an unset property.
                    dbCommand.Parameters.Add(new SqlCeParameter("@STORE_ID", convertStringParameterForDB(emailAttachment.StoreId)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@SUBJECT", convertStringParameterForDB(emailAttachment.Subject)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@SUMMARY", convertStringParameterForDB(emailAttachment.Summary)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@FROM_EMAIL", convertStringParameterForDB(emailAttachment.FromEmail)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@DISPLAY_NAME", convertStringParameterForDB(emailAttachment.FromName)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@EMAIL_TIMESTAMP", convertStringParameterForDB(emailAttachment.Timestamp)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@EMAIL_TASK_ORDER", emailAttachment.Order));
                    try
                    {
                        dbCommand.Transaction = transaction;
                        dbIdentityCommand.Transaction = transaction;
                    
                        dbCommand.ExecuteNonQuery();
                        // Running on the same connection and transaction right after the insert,
                        // @@IDENTITY yields the id just generated. The code unboxes it as decimal
                        // before narrowing it to int.
                        decimal retIdValue = (decimal)dbIdentityCommand.ExecuteScalar();
                        emailAttachment.Id = decimal.ToInt32(retIdValue); 
                        
                        // CommitMode.Immediate flushes the commit to the database file at once
                        // rather than deferring it.
                        transaction.Commit(CommitMode.Immediate);
                    }
                    catch (Exception exp)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error inserting TaskContactAttachment", exp);
                        // If the insert or the identity query fails, Id keeps its previous value
                        // and the row is not kept.
                        transaction.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// Maps null and "" to DBNull.Value so that the column stores NULL. Any other string is
        /// passed unchanged.
        /// </summary>
        private object convertStringParameterForDB(string parameter)
        {
            if (!string.IsNullOrEmpty(parameter))
            {
                return parameter;
            }

            return DBNull.Value;
        }

        /// <summary>
        /// Matches on the local Id only. An Id with no row deletes nothing and raises no error.
        /// </summary>
        internal void Delete(TaskEmailAttachment emailAttachment)
        {
            SqlCeConnection dbConnection = GetConnection();

            using (SqlCeTransaction transaction = dbConnection.BeginTransaction())
            {
                using (SqlCeCommand dbCommand = new SqlCeCommand("delete from " + TABLE_NAME + " where id = @ID;", dbConnection))
                {
                    dbCommand.Parameters.Add(new SqlCeParameter("@ID", emailAttachment.Id));
                    try
                    {
                        dbCommand.Transaction = transaction;
                        dbCommand.ExecuteNonQuery();
                        transaction.Commit(CommitMode.Immediate);
                    }
                    catch (Exception exp)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error deleting EmailAttachment", exp);
                        transaction.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// Only email_task_order is rewritten, from the object's current Order. Other changed
        /// fields on the object are not saved by this call.
        /// </summary>
        internal void UpdateOrder(TaskEmailAttachment emailAttachment)
        {
            SqlCeConnection dbConnection = GetConnection();

            using (SqlCeTransaction transaction = dbConnection.BeginTransaction())
            {
                using (SqlCeCommand dbCommand = new SqlCeCommand("UPDATE " + TABLE_NAME + " SET email_task_order=@EMAIL_TASK_ORDER WHERE id = @ID;", dbConnection))
                {
                    dbCommand.Parameters.Add(new SqlCeParameter("@ID", emailAttachment.Id));
                    dbCommand.Parameters.Add(new SqlCeParameter("@EMAIL_TASK_ORDER", emailAttachment.Order));
                    try
                    {
                        dbCommand.Transaction = transaction;
                        dbCommand.ExecuteNonQuery();
                        transaction.Commit(CommitMode.Immediate);
                    }
                    catch (Exception exp)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error updating the order of EmailAttachment", exp);
                        transaction.Rollback();
                    }
                }
            }

        }
    }

}
