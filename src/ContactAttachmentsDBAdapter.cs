/*
 * Maps TaskContactAttachment objects to rows of the Contact_Attachments table over the single
 * connection DBController shares, which is fetched for each call and never owned here. GetAll
 * reads every row into a new list, Insert adds one row and stores the generated identity on the
 * object, and UpdateOrder and UpdateOlEntryId each rewrite one column of a row found by its id.
 * Each write runs in its own transaction, is committed immediately, and is rolled back on error.
 * Text values go through convertStringParameterForDB, so null and empty strings are both stored as
 * NULL, and GetAll reads NULL back as null, so an empty string comes back as null.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Reads and writes the rows for contacts attached to tasks. Errors are logged and swallowed,
    /// so callers get no exception on failure.
    /// </summary>
    internal class ContactAttachmentsDBAdapter
    {
        // Table name
        public static string TABLE_NAME = "Contact_Attachments";
        // Query for creating table
        public const string CREATE_TABLE_SQL = "create table " +
                                                    "Contact_Attachments" +
                                                    " (id int primary key IDENTITY(1,1), global_id int," +
                                                    "task_id int, " +
                                                    "entry_id ntext, " +
                                                    "first_name ntext, " +
                                                    "last_name ntext, " +
                                                    "company_name ntext, " +
                                                    "contact_name ntext, " +
                                                    "email ntext, " +
                                                    "email2 ntext, " +
                                                    "phone_work ntext, " +
                                                    "phone_mobile ntext, " +
                                                    "phone_home ntext, " +
                                                    "contact_task_order INT);";

        /// <summary>
        /// The returned object is DBController's shared connection, so none of the methods below
        /// dispose it; only their commands, readers and transactions are disposed.
        /// </summary>
        public SqlCeConnection GetConnection()
        {
            return DBController.GetSqlCeConnection();
        }

        /// <summary>
        /// The whole table, unsorted; on any error the rows read so far are returned.
        /// </summary>
        internal List<TaskContactAttachment> GetAll()
        {
            List<TaskContactAttachment> queryResults = new List<TaskContactAttachment>();

            try
            {
                SqlCeConnection dbConnection = GetConnection();
                // The select lists contact_task_order, so on a table that lacks that column (a
                // 5.4.5 database before UpgradeDBFrom_5_4_5_to_5_5 has run) ExecuteReader throws,
                // the error is logged, and an empty list is returned.
                using (SqlCeCommand dbCommand = new SqlCeCommand("select id, global_id, task_id, entry_id, first_name, last_name, company_name, contact_name, email, email2, phone_work, phone_mobile, phone_home, contact_task_order from " + TABLE_NAME, dbConnection))
                using (SqlCeDataReader reader = dbCommand.ExecuteReader())
                {
                    // Ordinals are resolved by name once, before the loop, so the order of the
                    // select list does not matter and each row is read by index.
                    int colId = reader.GetOrdinal("id");
                    int colGlobalId = reader.GetOrdinal("global_id");
                    int colTaskId = reader.GetOrdinal("task_id");
                    int colEntryId = reader.GetOrdinal("entry_id");
                    int colFirstName = reader.GetOrdinal("first_name");
                    int colLastName = reader.GetOrdinal("last_name");
                    int colCompanyName = reader.GetOrdinal("company_name");
                    int colContactName = reader.GetOrdinal("contact_name");
                    int colEmail = reader.GetOrdinal("email");
                    int colEmail2 = reader.GetOrdinal("email2");
                    int colPhoneWork = reader.GetOrdinal("phone_work");
                    int colPhoneMobile = reader.GetOrdinal("phone_mobile");
                    int colPhoneHome = reader.GetOrdinal("phone_home");
                    int colTaskOrder = reader.GetOrdinal("contact_task_order");

                    while (reader.Read())
                    {
                        TaskContactAttachment attachment = new TaskContactAttachment();
                        attachment.Id = reader.GetInt32(colId);
                        // RawTaskId keeps the stored task id only as a number; the AttachmentTask
                        // object that Insert relies on is not set here.
                        attachment.RawTaskId = reader.GetInt32(colTaskId);

                        // Null columns leave the property at its default (null, or 0 for the
                        // global id and the order).
                        if (!reader.IsDBNull(colGlobalId))
                        {
                            attachment.GlobalId = reader.GetInt32(colGlobalId);
                        }

                        attachment.EntryId = ReadString(reader, colEntryId);
                        attachment.FirstName = ReadString(reader, colFirstName);
                        attachment.LastName = ReadString(reader, colLastName);
                        attachment.CompanyName = ReadString(reader, colCompanyName);
                        attachment.ContactName = ReadString(reader, colContactName);
                        attachment.EmailAddress = ReadString(reader, colEmail);
                        attachment.EmailAddress2 = ReadString(reader, colEmail2);
                        attachment.PhoneNumberWork = ReadString(reader, colPhoneWork);
                        attachment.PhoneNumberMobile = ReadString(reader, colPhoneMobile);
                        attachment.PhoneNumberHome = ReadString(reader, colPhoneHome);

                        // Rows that existed before the order column was added hold NULL here and
                        // keep Order at 0.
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
                Logger.GetInstance().Error(GetType().Name, "Error retrieving ContactAttachments", e);
            }

            return queryResults;
        }

        /// <summary>
        /// Used for every ntext column, because GetString on a NULL column throws; NULL therefore
        /// becomes null.
        /// </summary>
        private string ReadString(SqlCeDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
        }

        /// <summary>
        /// AttachmentTask must be set and already stored, since its Id is written as task_id. The
        /// new row's id is written back to the attachment.
        /// </summary>
        internal void Insert(TaskContactAttachment contactAttachment)
        {
            SqlCeConnection dbConnection = GetConnection();

            // The id column is left out because IDENTITY(1,1) fills it. The thirteen columns
            // listed match the thirteen parameters added below by name.
            string insertQuery = "insert into " + TABLE_NAME + " (global_id, task_id, entry_id, first_name, last_name, company_name, contact_name, email, email2, phone_work, phone_mobile, phone_home, contact_task_order) "
                + " values (@GLOBAL_ID, @TASK_ID, "
                + "@ENTRY_ID, "
                + "@FIRST_NAME, "
                + "@LAST_NAME, "
                + "@COMPANY_NAME, "
                + "@CONTACT_NAME, "
                + "@EMAIL, "
                + "@EMAIL2, "
                + "@PHONE_WORK, "
                + "@PHONE_MOBILE, "
                + "@PHONE_HOME, "
                + "@CONTACT_TASK_ORDER);";

            using (SqlCeTransaction transaction = dbConnection.BeginTransaction())
            {
                using (SqlCeCommand dbCommand = new SqlCeCommand(insertQuery, dbConnection))
                using (SqlCeCommand dbIdentityCommand = new SqlCeCommand("SELECT @@IDENTITY as NewID", dbConnection))
                {
                    // When IsAssignedGlobalId() is false, NULL is stored instead of a number, so
                    // GetAll later leaves GlobalId at its default of 0.
                    dbCommand.Parameters.Add(new SqlCeParameter("@GLOBAL_ID", contactAttachment.IsAssignedGlobalId() ? (object)contactAttachment.GlobalId : DBNull.Value));
                    // This line is outside the try below, so a null AttachmentTask throws to the
                    // caller instead of being logged; nothing has been executed yet when that
                    // happens.
                    dbCommand.Parameters.Add(new SqlCeParameter("@TASK_ID", contactAttachment.AttachmentTask.Id));
                    // Empty strings are stored as NULL, just like null ones, so a blank field and
                    // a missing field look the same when read back.
                    dbCommand.Parameters.Add(new SqlCeParameter("@ENTRY_ID", convertStringParameterForDB(contactAttachment.EntryId)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@FIRST_NAME", convertStringParameterForDB(contactAttachment.FirstName)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@LAST_NAME", convertStringParameterForDB(contactAttachment.LastName)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@COMPANY_NAME", convertStringParameterForDB(contactAttachment.CompanyName)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@CONTACT_NAME", convertStringParameterForDB(contactAttachment.ContactName)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@EMAIL", convertStringParameterForDB(contactAttachment.EmailAddress)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@EMAIL2", convertStringParameterForDB(contactAttachment.EmailAddress2)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@PHONE_WORK", convertStringParameterForDB(contactAttachment.PhoneNumberWork)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@PHONE_MOBILE", convertStringParameterForDB(contactAttachment.PhoneNumberMobile)));
                    dbCommand.Parameters.Add(new SqlCeParameter("@PHONE_HOME", convertStringParameterForDB(contactAttachment.PhoneNumberHome)));
                    // Order is written as it stands, which is 0 if the caller never set it.
                    dbCommand.Parameters.Add(new SqlCeParameter("@CONTACT_TASK_ORDER", contactAttachment.Order));
                    try
                    {
                        // Both commands are enlisted in the transaction before either runs, so the
                        // insert and the identity read share it.
                        dbCommand.Transaction = transaction;
                        dbIdentityCommand.Transaction = transaction;

                        dbCommand.ExecuteNonQuery();
                        // @@IDENTITY comes back boxed as a decimal, so unboxing it straight to int
                        // would throw; decimal.ToInt32 converts it instead, for example 42m
                        // becomes 42.
                        decimal retIdValue = (decimal)dbIdentityCommand.ExecuteScalar();
                        contactAttachment.Id = decimal.ToInt32(retIdValue);

                        // CommitMode.Immediate writes the change to the database file at commit
                        // time rather than flushing it later.
                        transaction.Commit(CommitMode.Immediate);
                    }
                    catch (Exception exp)
                    {
                        // On failure the attachment keeps whatever Id it had before, and the
                        // caller gets no exception and no return value to show the failure.
                        Logger.GetInstance().Error(GetType().Name, "Error inserting TaskContactAttachment", exp);
                        transaction.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// Any other text, including whitespace only such as " ", is passed through unchanged.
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
        /// Updates only contact_task_order.
        /// </summary>
        internal void UpdateOrder(TaskContactAttachment contactAttachment)
        {
            SqlCeConnection dbConnection = GetConnection();

            using (SqlCeTransaction transaction = dbConnection.BeginTransaction())
            {
                // The row is matched by its id, so the attachment must already have been inserted
                // and its Id set. An Id that matches no row updates nothing, and no error is
                // raised, because the affected-row count is not checked.
                using (SqlCeCommand dbCommand = new SqlCeCommand("UPDATE " + TABLE_NAME + " SET contact_task_order=@CONTACT_TASK_ORDER WHERE id = @ID;", dbConnection))
                {
                    dbCommand.Parameters.Add(new SqlCeParameter("@ID", contactAttachment.Id));
                    dbCommand.Parameters.Add(new SqlCeParameter("@CONTACT_TASK_ORDER", contactAttachment.Order));
                    try
                    {
                        dbCommand.Transaction = transaction;
                        dbCommand.ExecuteNonQuery();
                        transaction.Commit(CommitMode.Immediate);
                    }
                    catch (Exception exp)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error updating the order of ContactAttachment", exp);
                        transaction.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// Updates only entry_id; a null or empty entry id is stored as NULL, so the contact is
        /// searched by name again next time.
        /// </summary>
        internal void UpdateOlEntryId(TaskContactAttachment contactAttachment)
        {
            SqlCeConnection dbConnection = GetConnection();

            using (SqlCeTransaction transaction = dbConnection.BeginTransaction())
            {
                // As in UpdateOrder, an Id that matches no row leaves the table unchanged without
                // any error.
                using (SqlCeCommand dbCommand = new SqlCeCommand("UPDATE " + TABLE_NAME + " SET entry_id=@ENTRY_ID WHERE id = @ID;", dbConnection))
                {
                    dbCommand.Parameters.Add(new SqlCeParameter("@ID", contactAttachment.Id));
                    dbCommand.Parameters.Add(new SqlCeParameter("@ENTRY_ID", convertStringParameterForDB(contactAttachment.EntryId)));
                    try
                    {
                        dbCommand.Transaction = transaction;
                        dbCommand.ExecuteNonQuery();
                        transaction.Commit(CommitMode.Immediate);
                    }
                    catch (Exception exp)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error updating the entry id of ContactAttachment", exp);
                        transaction.Rollback();
                    }
                }
            }
        }
    }
}
