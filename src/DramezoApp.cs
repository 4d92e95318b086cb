using System;
using TasksAndProjectsOutlookAddin;
using System.Windows.Forms;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Start-up object for the add-in. Its constructor runs the database, model, upgrade and sync
    /// steps in a fixed order. Instance is assigned from outside.
    /// </summary>
    class DramezoApp
    {
        private static DramezoApp _instance;
        private SyncPropsDBAdapter m_syncProps;
        private DramezoSettingsDBAdapter m_dramezoSettings;
        private DramezoStateController m_stateController;

        public DramezoApp()
        {
            DBController c = new DBController();
            Boolean initialized = c.initialize();
            // The schema upgrade must run before LoadFromDB, so that the model is read from tables
            // in the 5.5 layout.
            if (!c.IsFirstRun && c.PreviousDbVersion.CompareTo("5.5") < 0)
            {
                c.UpgradeDBFrom_5_4_5_to_5_5();
            }

            DataModel dataModel = new DataModel();
            dataModel.LoadFromDB();
            DataModelStore.SetDataModel(dataModel);

            // Starter tasks are added only when initialize() reported a newly set-up database.
            if (initialized)
            {

                if (ApplicationProperties.IS_OUTLOOK_ADDIN)
                {
                    Prepopulator prepopulator = new Prepopulator(dataModel);
                    prepopulator.PrepopulateInitialTasks();
                }
            }

            m_syncProps = new SyncPropsDBAdapter();
            m_dramezoSettings = new DramezoSettingsDBAdapter();
            m_stateController = new DramezoStateController(m_syncProps, m_dramezoSettings);

            // Perform some version upgrades inline within the app.
            // A "proper" upgrade from a previous version to the current will be triggered when
            // Upgrader.Upgrade() is called.
            if (!c.IsFirstRun)
            {
                // Everything in this block reads PreviousDbVersion or the stored settings Version,
                // so it must run before Version is overwritten below.
                DataModelUpgrader upgrader = new DataModelUpgrader(dataModel);
                upgrader.Upgrade(c.PreviousDbVersion, c.CurrentDbVersion);
                //          - upgrade from anything prior to 5.5 (restart an expired free trial)
                if (!string.IsNullOrEmpty(c.PreviousDbVersion) && c.PreviousDbVersion.CompareTo("5.5") < 0 && m_stateController.FreeTrialExpired)
                {
                    m_stateController.StartFreeTrial();
                }
                //          - upgrade from anything prior to 5.4.2 (due to contact attachment table changes)
                if (!string.IsNullOrEmpty(c.PreviousDbVersion) && c.PreviousDbVersion.CompareTo("5.4.2") < 0)
                {
                    DateTime today = DateTime.Now;
                    string todayPattern = today.ToString("yyyy/MM/dd");
                    // The day-task resave runs only when today's date formats without a '/'
                    // separator, as happens with cultures whose date separator is another
                    // character.
                    if (!todayPattern.Contains("/"))
                    {
                        System.Collections.Generic.List<Task> tasks = dataModel.GetTasks();
                        foreach (Task task in tasks)
                        {
                            if (task.isDayTask())
                            {
                                dataModel.UpdateTaskInDB(task, true);
                            }
                        }
                    }
                }
                //          - upgrade from anything prior to 5.5.0 (due to email/contact attachment changes)
                if (!string.IsNullOrEmpty(c.PreviousDbVersion) && c.PreviousDbVersion.CompareTo("5.5") < 0)
                {
                    UpgradeDataModelFrom_5_4_5_to_5_5();
                }
                //          - upgrade from anything prior to 5.5.6 (due to new subscription model)
                if (m_dramezoSettings.Version == null || new Version(m_dramezoSettings.Version) < new Version("5.5.6"))
                {
                    m_stateController.StartFreeTrial();
                }
                //          - upgrade from anything prior to 5.5.9 (to clean up the sync log)
                if (m_dramezoSettings.Version == null || new Version(m_dramezoSettings.Version) < new Version("5.5.9"))
                {
                    TrickleLogDBAdapter trlAdapter = dataModel.GetTrickleLogDBAdapter();
                    trlAdapter.DeleteCommittedTrickles();
                }
            }

            // initialize (or re-set) Dramezo Settings
            m_dramezoSettings.Version = ApplicationProperties.APPLICATION_VERSION;

            SyncController.GetInstance().Initialize(dataModel);
        }

        public static DramezoApp Instance
        {
            get
            {
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        public SyncPropsDBAdapter SyncProps
        {
            get
            {
                return m_syncProps;
            }
        }

        public DramezoSettingsDBAdapter DramezoSettings
        {
            get
            {
                return m_dramezoSettings;
            }
        }

        public DramezoStateController StateController
        {
            get
            {
                return m_stateController;
            }
        }

        /// <summary>
        /// An expired subscription is always rechecked. An active recurring one is rechecked when
        /// the last check is more than 7 days old, for example last check on the 1st, recheck from
        /// the 9th. An active activation-code subscription that expires soon is rechecked on every
        /// call.
        /// </summary>
        public void PerformSubscriptionStatusInit()
        {
            // Make sure our best known state about the subscription status is up-to-date on the server.
            //   For example, a previously paid for subscription may not be active yet, but will be made
            //   active by the time this subscription check completes. This is done in the background thread
            //   so as not to hold up the UI while we get an answer from the server.
            if (m_stateController.SyncSubscriptionExpired)
            {
                CheckSubscriptionInBackground(true, false);
            }
            else if (m_stateController.SyncSubscriptionActivated)
            {
                // Check with server weekly if the subscription is recurring, and subscription status is valid.
                if (m_stateController.RecurringSubscriptionStatus == SyncPropsDBAdapter.SubscriptionStatus.SubscriptionFull)
                {
                    DateTime lastSubCheck = m_syncProps.LastSubscriptionCheck;

                    if (lastSubCheck == DramezoUtil.DATE_NONE || lastSubCheck.AddDays(7) < DateTime.Now.Date)
                    {
                        CheckSubscriptionInBackground(false, true); // announce a successful recurring subscription renewal (if it happens)
                    }
                }
                else if (m_stateController.AcivationCodeSubscriptionStatus == SyncPropsDBAdapter.SubscriptionStatus.SubscriptionFull)
                {
                    // Check with server if user has a non-recurring pro license that expires soon.
                    if (m_stateController.IsSyncSubscriptionExpiringSoon())
                    {
                        CheckSubscriptionInBackground(true, false);

                        DateTime lastRenewReminderNag = m_syncProps.LastRenewReminderNag;

                        // Up to one "time to renew" nag every three days
                        if (lastRenewReminderNag == DramezoUtil.DATE_NONE || lastRenewReminderNag.AddDays(3) < DateTime.Now.Date)
                        {
                            ShowSubscriptionAboutToExpireReminderDlg();
                        }
                    }
                }
            }
        }

        private void ShowSubscriptionAboutToExpireReminderDlg()
        {
            // The nag date is stored before the modal dialog opens, so it is recorded even if the
            // dialog ends abnormally.
            m_syncProps.LastRenewReminderNag = DateTime.Now.Date;
            RenewSubscriptionForm dialog = new RenewSubscriptionForm();
            dialog.TitleText = "Your Dramezo Pro subscription expires soon!";
            dialog.ShowDialog();
        }

        private void CheckSubscriptionInBackground(bool announceActivation, bool announceExpiry)
        {
            // These flags are shared by all checks. If a second check starts before the first one
            // reports back, the first will use the second's flags.
            subsCheck_announceActivation = announceActivation;
            subsCheck_announceExpiry = announceExpiry;
            SubscriptionStatusChecker checkSubscription = new SubscriptionStatusChecker(DataModelStore.GetDataModel());
            checkSubscription.DoWork += new System.ComponentModel.DoWorkEventHandler(checkSubscription.CheckSubscription);
            checkSubscription.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(checkSubscription.PostProcessSubscriptionStatusResponse);
            checkSubscription.SubscriptionStatusRetrieved += new SubscriptionStatusChecker.SubscriptionStatusRetrievedHandler(checkSubscription_SubscriptionStatusRetrieved);
            checkSubscription.WorkerSupportsCancellation = true;
            checkSubscription.RunWorkerAsync();
        }

        private Boolean subsCheck_announceActivation;
        private Boolean subsCheck_announceExpiry;

        private void checkSubscription_SubscriptionStatusRetrieved(SyncPropsDBAdapter.SubscriptionStatus subsStatus)
        {
            switch (subsStatus)
            {
                case SyncPropsDBAdapter.SubscriptionStatus.SubscriptionFull:
                    if (subsCheck_announceActivation)
                    {
                        MessageBox.Show("Your recent Dramezo Pro upgrade or renewal was activated successfully.", "Activation Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    break;
                case SyncPropsDBAdapter.SubscriptionStatus.SubscriptionExpired:
                    if (subsCheck_announceExpiry)
                    {
                        RenewSubscriptionForm dialog = new RenewSubscriptionForm();
                        dialog.ShowDialog();
                    }
                    break;
            }
        }

        /**
         * A bunch of edge cases appeared in how tasks with emails and contact attachments are
         * represented and created in Dramezo. This upgrade reworks and rebuilds the datamodel
         * so the edge cases are no longer there. It is assumed that these edge cases are already
         * repaired when this method is called, so no defensive programming against said edge
         * cases is conducted.
         */
        private void UpgradeDataModelFrom_5_4_5_to_5_5()
        {
            DataModel dataModel = DataModelStore.GetDataModel();

            // Gives email attachments orders 1..n in ascending task-id order, then does the same
            // for contact attachments. Every task in these lists must have its attachment set.
            System.Collections.Generic.List<Task> emailTasks = dataModel.GetEmailTasks();
            emailTasks.Sort(new TaskIdComparer());
            EmailAttachmentsDBAdapter emailAttachDbAdapter = dataModel.GetEmailAttachmentsDBAdapter();
            for (int i = 0; i < emailTasks.Count; ++i)
            {
                TaskEmailAttachment emailAttach = emailTasks[i].EmailAttachment;
                emailAttach.Order = (i + 1);
                emailAttachDbAdapter.UpdateOrder(emailAttach);
            }

            System.Collections.Generic.List<Task> contactTasks = dataModel.GetContactTasks();
            contactTasks.Sort(new TaskIdComparer());
            ContactAttachmentsDBAdapter contactAttachDbAdapter = dataModel.GetContactAttachmentsDBAdapter();
            for (int i = 0; i < contactTasks.Count; ++i)
            {
                TaskContactAttachment contactAttach = contactTasks[i].ContactAttachment;
                contactAttach.Order = (i + 1);
                contactAttachDbAdapter.UpdateOrder(contactAttach);
            }
        }
    }
}
