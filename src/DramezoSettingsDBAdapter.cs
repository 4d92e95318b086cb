using System;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Application settings kept as name/value rows of table Dramezo_Settings. Each property get
    /// reads the database and each set writes it.
    /// </summary>
    class DramezoSettingsDBAdapter : NameValueDBAdapter
    {
        internal static string TABLE_NAME = "Dramezo_Settings";

        public const string CREATE_TABLE_SQL = "create table Dramezo_Settings (setting_name nvarchar(100) primary key, setting_value ntext);";

        private const string SETTING_VERSION = "version";
        private const string SETTING_FREE_TRIAL_START = "free_trial_start";

        public DramezoSettingsDBAdapter() : base(TABLE_NAME, "setting_name", "setting_value")
        {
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
            get { return GetDateValue(SETTING_FREE_TRIAL_START); }
            set { SetDateValue(SETTING_FREE_TRIAL_START, value); }
        }
    }
}
