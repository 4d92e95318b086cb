/*
 * Plain data holder for a server reply about a subscription: the subscription and
 * recurring-subscription statuses, an activation code with its expiry string, a processing-error
 * flag and an optional system message. Its only logic is HasActivationCode, which reports whether
 * a code is present.
 */
using System;

namespace TasksAndProjectsOutlookAddin
{
    class SubscriptionStatusResponse
    {
        private SyncPropsDBAdapter.SubscriptionStatus m_subscriptionStatus;
        private String m_activationCode;
        /// <summary>
        /// Kept as the raw string; nothing here parses or checks it.
        /// </summary>
        private String m_codeExpiryStr;
        private Boolean m_hasRecurringSubscription;
        private SyncPropsDBAdapter.SubscriptionStatus m_recurringSubscriptionStatus;

        public SyncPropsDBAdapter.SubscriptionStatus SubscriptionStatus
        {
            set { m_subscriptionStatus = value; }
            get { return m_subscriptionStatus; }
        }

        public String ActivationCode
        {
            set { m_activationCode = value; }
            get { return m_activationCode; }
        }

        public String CodeExpiryStr
        {
            set { m_codeExpiryStr = value; }
            get { return m_codeExpiryStr; }
        }

        public Boolean HasRecurringSubscription
        {
            set { m_hasRecurringSubscription = value; }
            get { return m_hasRecurringSubscription; }
        }

        public SyncPropsDBAdapter.SubscriptionStatus RecurringSubscriptionStatus
        {
            set { m_recurringSubscriptionStatus = value; }
            get { return m_recurringSubscriptionStatus; }
        }

        private Boolean m_processingError;
        public Boolean HasProcessingError
        {
            set { m_processingError = value; }
            get { return m_processingError; }            
        }

        private SystemMessage m_systemMessage;
        public SystemMessage SystemMessage
        {
            set { m_systemMessage = value; }
            get { return m_systemMessage; }

        }

        /// <summary>
        /// False for both null and an empty string, so a blank code counts as no code.
        /// </summary>
        internal bool HasActivationCode()
        {
            return !String.IsNullOrEmpty(m_activationCode);
        }
    }
}
