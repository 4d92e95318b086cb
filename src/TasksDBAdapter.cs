/*
 * Reads and writes Task rows in a SQL Server Compact table through the connection DBController
 * supplies. GetAllTasks maps each row to a Task, substituting defaults where columns are NULL.
 * InsertTask, UpdateTask and DeleteTask each run one statement in their own transaction, committed
 * immediately and rolled back when execution throws. Insert and update share
 * UpdateSqlCommandParams for their common columns; insert adds the entry and global id, update
 * adds @ID. Exceptions during execution are logged rather than rethrown, so callers see no error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlServerCe;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin
{
    class TasksDBAdapter
    {
        internal static string TABLE_NAME = "Tasks";

        /// <summary>
        /// The name column holds at most 200 characters, matching the truncation in
        /// UpdateSqlCommandParams. task_date and reminder are text written with Task's format
        /// strings and parsed back when read.
        /// </summary>
        public const string CREATE_TABLE_SQL = "create table Tasks (" +
            "id int primary key IDENTITY(1,1)," +
            " global_id int," +
            "ol_entry_id ntext," +
            "name nvarchar(200)," +
            " status INT," +
            " project_id INT," +
            " project_order INT," +
            " next_action INT," +
            " next_action_order INT," +
            " task_date nvarchar(20)," +
            " date_order INT," +
            " reminder nvarchar(10)," +
            " inbasket_order INT," +
            " notes ntext default NULL," +
            " ts TIMESTAMP);";

        public SqlCeConnection GetConnection()
        {
            return DBController.GetSqlCeConnection();
        }

		/// <summary>
		/// Returns rows ordered by id. On any exception it logs and returns the tasks read so far,
		/// possibly an empty list, never null.
		/// </summary>
		public List<Task> GetAllTasks()
        {
			List<Task> tasks = new List<Task>();

			try
			{
				SqlCeConnection conn = GetConnection();
				using (SqlCeCommand cmd = new SqlCeCommand("select id, global_id, ol_entry_id, " + "name, status, project_id, project_order, " + "next_action, next_action_order,task_date, date_order, reminder, notes from Tasks order by id;", conn))
				{
				  using (SqlCeDataReader dr = cmd.ExecuteReader())
				  {
					  // Column ordinals are resolved once before the loop rather than for every
					  // row.
					  int ID_ORDINAL = dr.GetOrdinal("id");
					  int GLOBAL_ID_ORDINAL = dr.GetOrdinal("global_id");
					  int ENTRY_ID_ORDINAL = dr.GetOrdinal("ol_entry_id");
					  int NAME_ORDINAL = dr.GetOrdinal("name");
					  int STATUS_ORDINAL = dr.GetOrdinal("status");
					  int PROJECT_ID_ORDINAL = dr.GetOrdinal("project_id");
					  int PROJECT_ORDER_ORDINAL = dr.GetOrdinal("project_order");
					  int NEXT_ACTION_ORDINAL = dr.GetOrdinal("next_action");
					  int NEXT_ACTION_ORDER_ORDINAL = dr.GetOrdinal("next_action_order");
					  int TASK_DATE_ORDINAL = dr.GetOrdinal("task_date");
					  int DATE_ORDER_ORDINAL = dr.GetOrdinal("date_order");
					  int REMINDER_ORDINAL = dr.GetOrdinal("reminder");
                      int NOTES_ORDINAL = dr.GetOrdinal("notes");

					  while (dr.Read())
					  {
					      Task t = new Task();
					      t.Id = dr.GetInt32(ID_ORDINAL);
					      t.Name = dr.GetString(NAME_ORDINAL);

						  if(!dr.IsDBNull(GLOBAL_ID_ORDINAL))
						  {
						    t.GlobalId = dr.GetInt32(GLOBAL_ID_ORDINAL);
						  }

						  if(!dr.IsDBNull(ENTRY_ID_ORDINAL))
						  {
						    t.EntryId = dr.GetString(ENTRY_ID_ORDINAL);
						  }

						  // A NULL status reads as NotCompleted; any stored number is mapped back
						  // through getCompleteOptionFromValue.
						  t.Status = dr.IsDBNull(STATUS_ORDINAL) ? TaskStatus.NotCompleted : TaskStatus.getCompleteOptionFromValue(dr.GetInt32(STATUS_ORDINAL));
  
						  if (!dr.IsDBNull(PROJECT_ID_ORDINAL))
						  {
							// Only the raw project id is set here; a NULL column leaves the
							// property at its default.
							t.RawProjectId = dr.GetInt32(PROJECT_ID_ORDINAL);
						  }

						  if(!dr.IsDBNull(PROJECT_ORDER_ORDINAL))
						  {
							t.ProjectOrder = dr.GetInt32(PROJECT_ORDER_ORDINAL);
						  }

						  // Only a stored value of exactly 1 marks a next action; NULL, 0 or any
						  // other number gives false, and a NULL order reads as 0.
						  t.IsNextAction = !dr.IsDBNull(NEXT_ACTION_ORDINAL) && dr.GetInt32(NEXT_ACTION_ORDINAL)==1;
						  t.NextActionsOrder = dr.IsDBNull(NEXT_ACTION_ORDER_ORDINAL) ? 0 : dr.GetInt32(NEXT_ACTION_ORDER_ORDINAL);

						  // A NULL date becomes Task.DATE_NONE; otherwise the text is parsed with
						  // Task's date parser.
						  t.DueDate = dr.IsDBNull(TASK_DATE_ORDINAL) ? Task.DATE_NONE : Task.ExtractTaskDateFromString(dr.GetString(TASK_DATE_ORDINAL));
						  t.DateOrder = dr.IsDBNull(DATE_ORDER_ORDINAL) ? 0 : dr.GetInt32(DATE_ORDER_ORDINAL);

                          t.Note = dr.IsDBNull(NOTES_ORDINAL) ? null : dr.GetString(NOTES_ORDINAL);

						  // DueDate must already be set here, because both the isDayTask check and
						  // the reminder parsing depend on it; reminders of tasks without a day
						  // are ignored.
						  if (!dr.IsDBNull(REMINDER_ORDINAL) && t.isDayTask())
						  {
							 t.Reminder = Task.ExtractReminderTimeFromString(dr.GetString(REMINDER_ORDINAL), t.DueDate);
						  }

						  tasks.Add(t);
					  }
				  }
			    }
			}
			catch (Exception ex)
			{
				Logger.GetInstance().Error(this.GetType().Name, "Error retrieving Tasks from DB", ex);
			}

            return tasks;
        }

        public void InsertTask(Task task)
        {
            SqlCeConnection conn = GetConnection();

			string sql = string.Format("insert into Tasks (" + "ol_entry_id, global_id, name, status, project_id, project_order, " + "next_action, next_action_order, task_date, date_order, " + " reminder, notes) " + " values (" + " @OL_ENTRY_ID, @GLOBAL_ID, @NAME, @STATUS, @PROJECT_ID, @PROJECT_ORDER, " + "@NEXT_ACTION, @NEXT_ACTION_ORDER, @TASK_DATE, @DATE_ORDER, @REMINDER, @NOTES);");
        
			using (SqlCeTransaction tran = conn.BeginTransaction())
			{
				using (SqlCeCommand cmd = new SqlCeCommand(sql, conn))
				{
					// Running SELECT @@IDENTITY on the same connection and transaction right after
					// the insert returns the id just generated for this row.
					using (SqlCeCommand idCmd = new SqlCeCommand("SELECT @@IDENTITY as NewID", conn))
					{
						UpdateSqlCommandParams(cmd, task);
                        // An empty or null entry id is stored as NULL.
                        cmd.Parameters.Add(new SqlCeParameter("@OL_ENTRY_ID", String.IsNullOrEmpty(task.EntryId) ? DBNull.Value : (object)task.EntryId));
                        cmd.Parameters.Add(new SqlCeParameter("@GLOBAL_ID", task.IsAssignedGlobalId() ? (object)task.GlobalId : DBNull.Value));
                                               
                        try
						{
							cmd.Transaction = tran;

							idCmd.Transaction = tran;

							cmd.ExecuteNonQuery();

							// The scalar is unboxed as decimal and narrowed to int; the task
							// receives its id before the commit.
							decimal newId = (decimal)idCmd.ExecuteScalar();
							task.Id = decimal.ToInt32(newId);
						    tran.Commit(CommitMode.Immediate);
                        }
						catch (Exception ex)
						{
							Logger.GetInstance().Error(this.GetType().Name, "Error inserting Task in DB", ex);
							tran.Rollback();
						}
					}
				}
			}
    }

        /// <summary>
        /// Rewrites every column except ol_entry_id and global_id, matched by task.Id; if no row
        /// has that id the statement changes nothing and nothing is logged.
        /// </summary>
        public void UpdateTask(Task task)
        {
            SqlCeConnection conn = GetConnection();

			string sql = string.Format("update Tasks set name=@NAME, status=@STATUS, project_id=@PROJECT_ID, project_order=@PROJECT_ORDER, " + "next_action=@NEXT_ACTION, next_action_order=@NEXT_ACTION_ORDER, task_date=@TASK_DATE, date_order=@DATE_ORDER, " + " reminder=@REMINDER, notes=@NOTES where id=@ID; ");

			using (SqlCeTransaction tran = conn.BeginTransaction())
			{
				using (SqlCeCommand cmd = new SqlCeCommand(sql, conn))
				{
					try
					{
						cmd.Parameters.Add(new SqlCeParameter("@ID", task.Id));
						UpdateSqlCommandParams(cmd, task);
						cmd.Transaction = tran;
						cmd.ExecuteNonQuery();
					    tran.Commit(CommitMode.Immediate);
					}
					catch (Exception ex)
					{
						Logger.GetInstance().Error(this.GetType().Name, "Error updating Task in DB", ex);
						tran.Rollback();
					}
				}
			}
        }

        private void UpdateSqlCommandParams(SqlCeCommand cmd, Task task) {
            // Null or empty names and those up to 200 characters pass unchanged; longer ones are
            // cut to fit the column, so a 250-character name is stored as its first 200.
            cmd.Parameters.Add(new SqlCeParameter("@NAME", (String.IsNullOrEmpty(task.Name)) || (task.Name.Length <= 200) ? task.Name : task.Name.Substring(0, 200)));
            cmd.Parameters.Add(new SqlCeParameter("@STATUS", task.Status.getValue()));
            // Project id and order are written only for tasks assigned to a project and are NULL
            // otherwise.
            cmd.Parameters.Add(new SqlCeParameter("@PROJECT_ID", task.isAssignedToProject() ? (object)task.Project.Id : DBNull.Value));
            cmd.Parameters.Add(new SqlCeParameter("@PROJECT_ORDER", task.isAssignedToProject() ? (object)task.ProjectOrder : DBNull.Value));
            cmd.Parameters.Add(new SqlCeParameter("@NEXT_ACTION", task.IsNextAction ? 1 : 0));
            // When the task is not a next action its order is stored as NULL, which GetAllTasks
            // reads back as 0.
            cmd.Parameters.Add(new SqlCeParameter("@NEXT_ACTION_ORDER", task.IsNextAction ? (object)task.NextActionsOrder : DBNull.Value));
            // Date and date order are stored only for day tasks; the date is written as text with
            // Task.TASK_DATE_FORMAT.
            cmd.Parameters.Add(new SqlCeParameter("@TASK_DATE", task.isDayTask() ? (object)string.Format("{0:" + Task.TASK_DATE_FORMAT + "}", task.DueDate) : DBNull.Value));
            cmd.Parameters.Add(new SqlCeParameter("@DATE_ORDER", task.isDayTask() ? (object)task.DateOrder : DBNull.Value));
            cmd.Parameters.Add(new SqlCeParameter("@REMINDER", !task.HasReminder() ? DBNull.Value : (object)string.Format("{0:" + Task.TASK_REMINDER_FORMAT + "}", task.Reminder)));
            // An empty note is stored as NULL, so it reads back as null rather than an empty
            // string.
            cmd.Parameters.Add(new SqlCeParameter("@NOTES", String.IsNullOrEmpty(task.Note) ? DBNull.Value : (object)task.Note));
        }

        /// <summary>
        /// Deletes the row with task.Id inside its own transaction; a missing id deletes nothing.
        /// </summary>
        public void DeleteTask(Task task)
        {
            SqlCeConnection conn = GetConnection();

			string sql = "delete from Tasks where id = @ID;";

			using (SqlCeTransaction tran = conn.BeginTransaction())
			{
				using (SqlCeCommand cmd = new SqlCeCommand(sql, conn))
				{
					try
					{
						cmd.Parameters.Add(new SqlCeParameter("@ID", task.Id));
						cmd.Transaction = tran;
						cmd.ExecuteNonQuery();
					    tran.Commit(CommitMode.Immediate);
					}
					catch (Exception ex)
					{
						Logger.GetInstance().Error(this.GetType().Name, "Error deleting Task in DB", ex);
						tran.Rollback();
					}
				}
			}
        }
    }
}
