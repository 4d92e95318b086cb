/*
 * Keeps sync account and subscription state as name/value rows through the NameValueDBAdapter
 * base, which gets the table name and its key and value column names from the constructor. Strings
 * pass through GetValue and SetValue as they are and dates through GetDateValue and SetDateValue.
 * Booleans are stored as "1" or "0", and the two status enums as integers written with the
 * invariant culture, so the stored text does not depend on the user's locale. UpdateSubscription
 * copies a server answer into five of these rows, with one write per property.
 */
using System;
using System.Globalization;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// The sync account and subscription state, kept as name/value rows of table Sync_Props. Each
    /// property get reads the database and each set writes it; a property never set reads as
    /// null, DramezoUtil.DATE_NONE, false or SubscriptionNone.
    /// </summary>
    class SyncPropsDBAdapter : NameValueDBAdapter
    {
        /// <summary>
        /// Stored as its number, so members keep their values.
        /// </summary>
        public enum SubscriptionStatus { SubscriptionNone = 0, SubscriptionFull = 1, SubscriptionExpired = 2 };

        internal static string TABLE_NAME = "Sync_Props";

        /// <summary>
        /// prop_name is the primary key, so each property has at most one row; the table and column
        /// names here must match TABLE_NAME and the names passed to the base at construction.
        /// </summary>
        public const string CREATE_TABLE_SQL = "create table Sync_Props (prop_name nvarchar(100) primary key, prop_value ntext);";

        private const string PROP_SYNC_USERNAME = "sync_username";
        private const string PROP_CLIENT_TOKEN = "client_token";
        private const string PROP_LAST_SUBSCRIPTION_CHECK = "last_subscription_check";
        private const string PROP_LAST_RENEW_REMINDER_NAG = "last_renew_reminder_nag";
        private const string PROP_LAST_SYNC_TIME = "last_sync_time";
        private const string PROP_SUBSCRIPTION_STATUS = "subscription_status";
        private const string PROP_HAS_RECURRING_SUBSCRIPTION = "has_recurring_subscription";
        private const string PROP_RECURRING_SUBSCRIPTION_STATUS = "recurring_subscription_status";
        private const string PROP_ACTIVATION_CODE = "activation_code";
        private const string PROP_CODE_EXPIRY = "code_expiry";

        public SyncPropsDBAdapter() : base(TABLE_NAME, "prop_name", "prop_value")
        {
        }

        public string SyncUsername
        {
            get { return GetValue(PROP_SYNC_USERNAME); }
            set { SetValue(PROP_SYNC_USERNAME, value); }
        }

        public string ClientToken
        {
            get { return GetValue(PROP_CLIENT_TOKEN); }
            set { SetValue(PROP_CLIENT_TOKEN, value); }
        }

        public DateTime LastSubscriptionCheck
        {
            get { return GetDateValue(PROP_LAST_SUBSCRIPTION_CHECK); }
            set { SetDateValue(PROP_LAST_SUBSCRIPTION_CHECK, value); }
        }

        public DateTime LastRenewReminderNag
        {
            get { return GetDateValue(PROP_LAST_RENEW_REMINDER_NAG); }
            set { SetDateValue(PROP_LAST_RENEW_REMINDER_NAG, value); }
        }

        public DateTime LastSyncTime
        {
            get { return GetDateValue(PROP_LAST_SYNC_TIME); }
            set { SetDateValue(PROP_LAST_SYNC_TIME, value); }
        }

        public SubscriptionStatus SyncSubscriptionStatus
        {
            get { return GetStatusValue(PROP_SUBSCRIPTION_STATUS); }
            // The invariant culture fixes the digits, e.g. SubscriptionExpired is stored as "2"
            // and read back by GetStatusValue.
            set { SetValue(PROP_SUBSCRIPTION_STATUS, ((int)value).ToString(CultureInfo.InvariantCulture)); }
        }

        public bool HasRecurringSubscription
        {
            // Any other stored text reads as false, and so does a missing row, which gives null.
            get { return GetValue(PROP_HAS_RECURRING_SUBSCRIPTION) == "1"; }
            set { SetValue(PROP_HAS_RECURRING_SUBSCRIPTION, value ? "1" : "0"); }
        }

        public SubscriptionStatus RecurringSubscriptionStatus
        {
            get { return GetStatusValue(PROP_RECURRING_SUBSCRIPTION_STATUS); }
            set { SetValue(PROP_RECURRING_SUBSCRIPTION_STATUS, ((int)value).ToString(CultureInfo.InvariantCulture)); }
        }

        public string ActivationCode
        {
            get { return GetValue(PROP_ACTIVATION_CODE); }
            set { SetValue(PROP_ACTIVATION_CODE, value); }
        }

        public string CodeExpiryStr
        {
            get { return GetValue(PROP_CODE_EXPIRY); }
            set { SetValue(PROP_CODE_EXPIRY, value); }
        }

        /// <summary>
        /// Stores the five subscription fields of a server answer.
        /// </summary>
        internal void UpdateSubscription(SubscriptionStatusResponse response)
        {
            // Each assignment goes through its property setter and writes its own row, in this
            // order. LastSubscriptionCheck and the other dates are not touched here.
            SyncSubscriptionStatus = response.SubscriptionStatus;
            HasRecurringSubscription = response.HasRecurringSubscription;
            RecurringSubscriptionStatus = response.RecurringSubscriptionStatus;
            ActivationCode = response.ActivationCode;
            CodeExpiryStr = response.CodeExpiryStr;
        }

        private SubscriptionStatus GetStatusValue(string name)
        {
            string value = GetValue(name);
            int status;
            // Missing or non-numeric text, e.g. "abc", falls through to SubscriptionNone. A number
            // outside the enum, e.g. "7", parses and is cast as it stands, so it is returned as an
            // unnamed SubscriptionStatus value.
            if (value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out status))
            {
                return (SubscriptionStatus)status;
            }
            return SubscriptionStatus.SubscriptionNone;
        }
    }
}
