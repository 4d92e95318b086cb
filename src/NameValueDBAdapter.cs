using System;
using System.Globalization;
using System.Data.SqlServerCe;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Base for the adapters that keep named values as rows of a two-column table. Each read goes
    /// to the database and each write commits at once; a value never stored reads as null, or as
    /// DramezoUtil.DATE_NONE for a date.
    /// </summary>
    abstract class NameValueDBAdapter
    {
        /// <summary>
        /// Dates are stored as culture-independent text.
        /// </summary>
        private const string DATE_TIME_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss";

        private string m_tableName;
        private string m_nameColumn;
        private string m_valueColumn;

        protected NameValueDBAdapter(string tableName, string nameColumn, string valueColumn)
        {
            m_tableName = tableName;
            m_nameColumn = nameColumn;
            m_valueColumn = valueColumn;
        }

        public SqlCeConnection GetConnection()
        {
            return DBController.GetSqlCeConnection();
        }

        /// <summary>
        /// Null when the value is not stored or cannot be read (the error is logged).
        /// </summary>
        protected string GetValue(string name)
        {
            try
            {
                SqlCeConnection conn = GetConnection();
                using (SqlCeCommand cmd = new SqlCeCommand("select " + m_valueColumn + " from " + m_tableName + " where " + m_nameColumn + " = @NAME;", conn))
                {
                    cmd.Parameters.Add(new SqlCeParameter("@NAME", name));
                    object value = cmd.ExecuteScalar();
                    return (value == null || value == DBNull.Value) ? null : value.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Error reading " + name + " from DB", ex);
            }
            return null;
        }

        /// <summary>
        /// Replaces the stored value; a null value removes it.
        /// </summary>
        protected void SetValue(string name, string value)
        {
            SqlCeConnection conn = GetConnection();
            using (SqlCeTransaction tran = conn.BeginTransaction())
            {
                using (SqlCeCommand deleteCmd = new SqlCeCommand("delete from " + m_tableName + " where " + m_nameColumn + " = @NAME;", conn))
                using (SqlCeCommand insertCmd = new SqlCeCommand("insert into " + m_tableName + " (" + m_nameColumn + ", " + m_valueColumn + ") values (@NAME, @VALUE);", conn))
                {
                    deleteCmd.Parameters.Add(new SqlCeParameter("@NAME", name));
                    insertCmd.Parameters.Add(new SqlCeParameter("@NAME", name));
                    insertCmd.Parameters.Add(new SqlCeParameter("@VALUE", value == null ? DBNull.Value : (object)value));
                    try
                    {
                        deleteCmd.Transaction = tran;
                        insertCmd.Transaction = tran;
                        deleteCmd.ExecuteNonQuery();
                        if (value != null)
                        {
                            insertCmd.ExecuteNonQuery();
                        }
                        tran.Commit(CommitMode.Immediate);
                    }
                    catch (Exception ex)
                    {
                        Logger.GetInstance().Error(GetType().Name, "Error storing " + name + " in DB", ex);
                        tran.Rollback();
                    }
                }
            }
        }

        protected DateTime GetDateValue(string name)
        {
            string value = GetValue(name);
            DateTime date;
            if (value != null && DateTime.TryParseExact(value, DATE_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return DramezoUtil.DATE_NONE;
        }

        protected void SetDateValue(string name, DateTime value)
        {
            SetValue(name, value.ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture));
        }
    }
}
