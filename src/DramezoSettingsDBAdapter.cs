using System;
using System.Globalization;
using System.Data.SqlServerCe;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Application settings kept as name/value rows of table Dramezo_Settings. Each property get
    /// reads the database and each set writes it.
    /// </summary>
    class DramezoSettingsDBAdapter
    {
        internal static string TABLE_NAME = "Dramezo_Settings";

        public const string CREATE_TABLE_SQL = "create table Dramezo_Settings (setting_name nvarchar(100) primary key, setting_value ntext);";

        private const string SETTING_VERSION = "version";
        private const string SETTING_FREE_TRIAL_START = "free_trial_start";

        /// <summary>
        /// Dates are stored as culture-independent text.
        /// </summary>
        private const string DATE_TIME_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss";

        public SqlCeConnection GetConnection()
        {
            return DBController.GetSqlCeConnection();
        }

        /// <summary>
        /// The application version that last ran on this database; null when none has been stored.
        /// </summary>
        public string Version
        {
            get { return GetValue(SETTING_VERSION); }
            set { SetValue(SETTING_VERSION, value); }
        }

        /// <summary>
        /// When the free trial started; DramezoUtil.DATE_NONE when it has not started.
        /// </summary>
        public DateTime FreeTrialStart
        {
            get
            {
                string value = GetValue(SETTING_FREE_TRIAL_START);
                DateTime date;
                if (value != null && DateTime.TryParseExact(value, DATE_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    return date;
                }
                return DramezoUtil.DATE_NONE;
            }
            set { SetValue(SETTING_FREE_TRIAL_START, value.ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Null when the setting is not stored or cannot be read (the error is logged).
        /// </summary>
        private string GetValue(string name)
        {
            try
            {
                SqlCeConnection conn = GetConnection();
                using (SqlCeCommand cmd = new SqlCeCommand("select setting_value from Dramezo_Settings where setting_name = @NAME;", conn))
                {
                    cmd.Parameters.Add(new SqlCeParameter("@NAME", name));
                    object value = cmd.ExecuteScalar();
                    return (value == null || value == DBNull.Value) ? null : value.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Error reading setting " + name + " from DB", ex);
            }
            return null;
        }

        /// <summary>
        /// Replaces the stored value; a null value removes the setting.
        /// </summary>
        private void SetValue(string name, string value)
        {
            SqlCeConnection conn = GetConnection();
            using (SqlCeTransaction tran = conn.BeginTransaction())
            {
                using (SqlCeCommand deleteCmd = new SqlCeCommand("delete from Dramezo_Settings where setting_name = @NAME;", conn))
                using (SqlCeCommand insertCmd = new SqlCeCommand("insert into Dramezo_Settings (setting_name, setting_value) values (@NAME, @VALUE);", conn))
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
                        Logger.GetInstance().Error(GetType().Name, "Error storing setting " + name + " in DB", ex);
                        tran.Rollback();
                    }
                }
            }
        }
    }
}
