using System;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Answers what the user may use: the free trial, the sync subscription (recurring or through
    /// an activation code) and the full version. Every answer reads the stored state again.
    /// </summary>
    class DramezoStateController
    {
        /// <summary>
        /// An activation-code subscription expiring within this many days counts as expiring soon.
        /// </summary>
        private static int EXPIRING_SOON_DAYS = 14;

        private SyncPropsDBAdapter m_syncProps;
        private DramezoSettingsDBAdapter m_dramezoSettings;

        public DramezoStateController(SyncPropsDBAdapter syncProps, DramezoSettingsDBAdapter dramezoSettings)
        {
            m_syncProps = syncProps;
            m_dramezoSettings = dramezoSettings;
        }

        /// <summary>
        /// The trial runs StateManager.FREE_TRIAL_LIMIT_DAYS from its stored start day and is expired
        /// once start + that many days is past. When no start is stored the trial starts now.
        /// </summary>
        public bool FreeTrialExpired
        {
            get
            {
                DateTime trialStart = m_dramezoSettings.FreeTrialStart;
                if (trialStart == DramezoUtil.DATE_NONE)
                {
                    StartFreeTrial();
                    return false;
                }
                return trialStart.AddDays(StateManager.FREE_TRIAL_LIMIT_DAYS) < DateTime.Now;
            }
        }

        /// <summary>
        /// Stores today as the trial start, so a restarted trial runs its full length again.
        /// </summary>
        public void StartFreeTrial()
        {
            m_dramezoSettings.FreeTrialStart = DateTime.Now.Date;
        }

        public bool SyncSubscriptionActivated
        {
            get
            {
                return m_syncProps.SyncSubscriptionStatus == SyncPropsDBAdapter.SubscriptionStatus.SubscriptionFull;
            }
        }

        public bool SyncSubscriptionExpired
        {
            get
            {
                return m_syncProps.SyncSubscriptionStatus == SyncPropsDBAdapter.SubscriptionStatus.SubscriptionExpired;
            }
        }

        public SyncPropsDBAdapter.SubscriptionStatus RecurringSubscriptionStatus
        {
            get
            {
                if (m_syncProps.HasRecurringSubscription)
                {
                    return m_syncProps.RecurringSubscriptionStatus;
                }
                return SyncPropsDBAdapter.SubscriptionStatus.SubscriptionNone;
            }
        }

        /// <summary>
        /// Full up to and including the expiry day of the activation code, expired after it.
        /// An expiry that cannot be read counts as expired.
        /// </summary>
        public SyncPropsDBAdapter.SubscriptionStatus AcivationCodeSubscriptionStatus
        {
            get
            {
                if (String.IsNullOrEmpty(m_syncProps.ActivationCode))
                {
                    return SyncPropsDBAdapter.SubscriptionStatus.SubscriptionNone;
                }

                DateTime codeExpiry = GetCodeExpiryDate();
                if (codeExpiry != DramezoUtil.DATE_NONE && codeExpiry >= DateTime.Now.Date)
                {
                    return SyncPropsDBAdapter.SubscriptionStatus.SubscriptionFull;
                }
                return SyncPropsDBAdapter.SubscriptionStatus.SubscriptionExpired;
            }
        }

        /// <summary>
        /// True when an activation code is stored whose expiry day is today or within the next
        /// EXPIRING_SOON_DAYS days.
        /// </summary>
        public bool IsSyncSubscriptionExpiringSoon()
        {
            if (String.IsNullOrEmpty(m_syncProps.ActivationCode))
            {
                return false;
            }

            DateTime codeExpiry = GetCodeExpiryDate();
            if (codeExpiry == DramezoUtil.DATE_NONE)
            {
                return false;
            }
            DateTime today = DateTime.Now.Date;
            return codeExpiry >= today && codeExpiry <= today.AddDays(EXPIRING_SOON_DAYS);
        }

        /// <summary>
        /// An active sync subscription, or a licence key that is valid for the stored principal.
        /// </summary>
        public bool FullVersionActivated
        {
            get
            {
                if (SyncSubscriptionActivated)
                {
                    return true;
                }
                VOSSettings settings = VOSSettings.GetInstance();
                return StateManager.isLicenseKeyValid(settings.LicenseKey, settings.Principal);
            }
        }

        /// <summary>
        /// CodeExpiryStr is in DramezoUtil.DATE_FORMAT; DATE_NONE when it is missing or unreadable.
        /// </summary>
        private DateTime GetCodeExpiryDate()
        {
            string codeExpiryStr = m_syncProps.CodeExpiryStr;
            if (String.IsNullOrEmpty(codeExpiryStr))
            {
                return DramezoUtil.DATE_NONE;
            }
            return DramezoUtil.ExtractDateFromString(codeExpiryStr).Date;
        }
    }
}
