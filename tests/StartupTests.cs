/*
 * Tests what the add-in does at start-up on a fresh data folder or on one altered beforehand:
 * seeding, upgrades of older databases and settings, the choice between trial-expired view and
 * task pane, trial messages, the settings file and the log viewer. Each test first prepares a data
 * folder through the Addin helpers, changes stored data with SQL or adapters, then calls
 * Addin.Start to repeat start-up and checks the result. The SQL helpers run on the shared
 * connection from DBController and dispose only their commands.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TasksAndProjectsOutlookAddin;
using Tests.Support;
using Xunit;
using Task = TasksAndProjectsOutlookAddin.Task;

namespace Tests
{
    public class StartupTests
    {
        /// <summary>
        /// Name of the first seeded project, also used by other test classes.
        /// </summary>
        internal const string GET_STARTED = "Dramezo Outlook Add-In: Get Started";

        /// <summary>
        /// Seeded task names in the order the task list shows them.
        /// </summary>
        private static readonly string[] GET_STARTED_TASKS = { "Login/Register for Sync on Outlook", "Sync",
            "Download Dramezo on your BlackBerry 10", "Import Old Outlook Tasks", "Find more info online" };

        private static object Scalar(string sql)
        {
            using (SqlCeCommand cmd = new SqlCeCommand(sql, DBController.GetSqlCeConnection()))
            {
                return cmd.ExecuteScalar();
            }
        }

        private static void Exec(string sql)
        {
            using (SqlCeCommand cmd = new SqlCeCommand(sql, DBController.GetSqlCeConnection()))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The argument is added after "from", so it can carry a where clause, as in "Trickle_Log
        /// where committed = 1".
        /// </summary>
        private static long Count(string from)
        {
            return Convert.ToInt64(Scalar("select count(*) from " + from));
        }

        internal static string[] ListItems(Control pane, string listName)
        {
            ListBox list = (ListBox)pane.Controls.Find(listName, true).Single();
            // GetItemText returns the text the list box displays for each item, not necessarily
            // ToString.
            return list.Items.Cast<object>().Select(list.GetItemText).ToArray();
        }

        private static ToolStripItem StatusItem(Control pane, string name)
        {
            return ((StatusStrip)pane.Controls.Find("statusStrip1", true).Single()).Items[name];
        }

        /// <summary>
        /// Starts the add-in again as the host does and returns the types of the pane's direct controls.
        /// </summary>
        private static Type[] StartAndShowPane()
        {
            // The pane is disposed right after its top-level control types are read. Callers only
            // check whether the trial-expired view or the task control was placed.
            Addin.Start();
            using (VOSMainForm pane = new VOSMainForm())
            {
                return pane.Controls.Cast<Control>().Select(c => c.GetType()).ToArray();
            }
        }

        [Fact]
        public void FirstStartCreatesTheDatabaseSeedsItAndOpensThePaneOnGetStarted()
        {
            string dataFolder = Addin.NewDataFolder();
            Addin.Start();

            Assert.True(File.Exists(Path.Combine(dataFolder, "CalraDexSuite.sdf")));
            // A first start seeds two projects, one context and seventeen tasks.
            Assert.Equal(new long[] { 2, 1, 17 }, new[] { Count("Projects"), Count("Contexts"), Count("Tasks") });
            using (VOSMainForm pane = new VOSMainForm())
            {
                pane.Show();
                // The list shows three entries while the Projects table holds two rows, so one
                // entry does not come from that table.
                Assert.Equal(new[] { GET_STARTED, "Dramezo Outlook Add-In: Explore Features", "In-Basket" }, ListItems(pane, "projectsListBox"));
                Assert.Equal(GET_STARTED_TASKS, ListItems(pane, "tasksListBox"));
                Assert.Equal("Last Sync:", StatusItem(pane, "lastSyncLabel").Text);
                Assert.Equal("", StatusItem(pane, "syncStatusLabel").Text);
            }
        }

        [Fact]
        public void SecondStartSeedsNothingLoadsTheSameDataAndStoresTheCurrentVersion()
        {
            Addin.StartFresh();
            string[] firstTasks = DataModelStore.GetDataModel().GetTasks().Select(t => t.Id + " " + t.Name).ToArray();
            DataModelStore.GetDataModel().AddProjectInDB(new Project("A project"));
            // An older stored settings version makes the next start run the settings upgrade and
            // then store 5.5.10.
            new DramezoSettingsDBAdapter().Version = "5.5.9";

            Addin.Start();

            DataModel model = DataModelStore.GetDataModel();
            Assert.Equal(firstTasks, model.GetTasks().Select(t => t.Id + " " + t.Name).ToArray());
            // Only the added project is new, so the second start seeds nothing.
            Assert.Equal(new long[] { 3, 1, 17 }, new[] { Count("Projects"), Count("Contexts"), Count("Tasks") });
            Assert.Equal("5.5.10", new DramezoSettingsDBAdapter().Version);
            using (VOSMainForm pane = new VOSMainForm())
            {
                pane.Show();
                Assert.Equal(new[] { GET_STARTED, "A project", "Dramezo Outlook Add-In: Explore Features", "In-Basket" }, ListItems(pane, "projectsListBox"));
                Assert.Equal(GET_STARTED_TASKS, ListItems(pane, "tasksListBox"));
            }
        }

        [Fact]
        public void StartFrom_5_4_5_AddsTheOrderColumnsBeforeLoadingAndOrdersAttachmentsByTaskId()
        {
            Addin.StartFresh();
            // The 5.4.5 layout: no order columns. Extra attachments go to lower task ids, stored after the seeded ones.
            Exec("alter table Email_Attachments drop column email_task_order");
            Exec("alter table Contact_Attachments drop column contact_task_order");
            Exec("insert into Email_Attachments (task_id, subject) values (5, 'five')");
            Exec("insert into Email_Attachments (task_id, subject) values (2, 'two')");
            Exec("insert into Contact_Attachments (task_id, contact_name) values (4, 'four')");
            Exec("insert into Contact_Attachments (task_id, contact_name) values (1, 'one')");
            // The old database version plus missing settings make start-up run the database
            // upgrade and the settings upgrade.
            Exec("update DB_Version set version = '5.4.5'");
            Exec("delete from Dramezo_Settings");

            Addin.Start();

            // A separate model is loaded, so the orders are read back from the database rather
            // than from the model start-up built.
            DataModel reloaded = new DataModel();
            reloaded.LoadFromDB();
            List<Task> emailTasks = reloaded.GetEmailTasks().OrderBy(t => t.Id).ToList();
            List<Task> contactTasks = reloaded.GetContactTasks().OrderBy(t => t.Id).ToList();
            Assert.Equal(new[] { 2, 5, 11 }, emailTasks.Select(t => t.Id).ToArray());
            // Orders follow ascending task id, not insertion order: tasks 2, 5 and 11 get 1, 2 and
            // 3, although task 11's row was stored first.
            Assert.Equal(new[] { 1, 2, 3 }, emailTasks.Select(t => t.EmailAttachment.Order).ToArray());
            Assert.Equal(new[] { 1, 4, 10 }, contactTasks.Select(t => t.Id).ToArray());
            Assert.Equal(new[] { 1, 2, 3 }, contactTasks.Select(t => t.ContactAttachment.Order).ToArray());
            // The database version and the settings version are separate records: the first
            // becomes 5.5.0, the second 5.5.10.
            Assert.Equal("5.5.0", Scalar("select version from DB_Version"));
            Assert.Equal("5.5.10", new DramezoSettingsDBAdapter().Version);
        }

        [Fact]
        public void SettingsVersionBefore_5_5_6_RestartsTheTrialAndBefore_5_5_9_DeletesCommittedTrickles()
        {
            DateTime oldTrialStart = DateTime.Today.AddDays(-30);
            // Each case holds the stored settings version, whether the trial restarts today, and
            // whether committed trickle entries are deleted.
            foreach (var upgrade in new[] { ("5.5.5", true, true), ("5.5.8", false, true), ("5.5.10", false, false) })
            {
                Addin.StartFresh();
                DramezoSettingsDBAdapter settings = new DramezoSettingsDBAdapter();
                settings.Version = upgrade.Item1;
                settings.FreeTrialStart = oldTrialStart;
                TrickleLogDBAdapter trickles = new TrickleLogDBAdapter();
                // One entry is marked committed, so a deletion shows as the total dropping by
                // exactly one.
                trickles.MarkCommitted(trickles.GetUncommitted()[0]);
                long trickleCount = Count("Trickle_Log");

                Addin.Start();

                Assert.Equal(upgrade.Item2 ? DateTime.Today : oldTrialStart, settings.FreeTrialStart);
                Assert.Equal(upgrade.Item3 ? trickleCount - 1 : trickleCount, Count("Trickle_Log"));
                Assert.Equal(upgrade.Item3 ? 0L : 1L, Count("Trickle_Log where committed = 1"));
                Assert.Equal("5.5.10", settings.Version);
            }
        }

        [Fact]
        public void StartFromBefore_5_4_2_ResavesDayTasksOnlyWhenTodayFormatsWithoutASlash()
        {
            // Each case holds a culture and the expected count of rewritten day tasks. Today's
            // de-DE short date uses dots, the en-US one uses slashes.
            foreach (var culture in new[] { ("de-DE", 2L), ("en-US", 0L) })
            {
                Addin.StartFresh();
                Exec("update DB_Version set version = '5.4.1'");
                // The trickle log is emptied, so every entry counted afterwards comes from
                // start-up.
                Exec("delete from Trickle_Log");
                CultureInfo saved = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture.Item1);
                try
                {
                    Addin.Start();
                }
                finally
                {
                    // The culture is restored even when start-up throws, so later tests run under
                    // the usual culture.
                    Thread.CurrentThread.CurrentCulture = saved;
                }

                int[] dayTaskIds = DataModelStore.GetDataModel().GetTasks().Where(t => t.isDayTask()).Select(t => t.Id).ToArray();
                Assert.Equal(2, dayTaskIds.Length);
                Assert.Equal(culture.Item2, Count("Trickle_Log where object_type = 1 and operation_type = 2 and object_id in (" + string.Join(",", dayTaskIds) + ")"));
                // Every new trickle entry belongs to the two day tasks, with nothing else logged.
                Assert.Equal(culture.Item2, Count("Trickle_Log"));
            }
        }

        [Fact]
        public void ExpiredTrialWithoutSubscriptionShowsBetaExpiredInsteadOfTheTaskPane()
        {
            Addin.StartFresh();
            DramezoSettingsDBAdapter settings = new DramezoSettingsDBAdapter();
            SyncPropsDBAdapter syncProps = new SyncPropsDBAdapter();
            settings.Version = "5.5.10";
            // A trial that began one day past the limit, with no subscription, puts the
            // trial-expired view in place of the task control.
            settings.FreeTrialStart = DateTime.Today.AddDays(-(StateManager.FREE_TRIAL_LIMIT_DAYS + 1));

            Type[] shown = StartAndShowPane();
            Assert.Contains(typeof(BetaExpired), shown);
            Assert.DoesNotContain(typeof(VOSControl), shown);

            // A full subscription shows the task control despite the expired trial.
            syncProps.SyncSubscriptionStatus = SyncPropsDBAdapter.SubscriptionStatus.SubscriptionFull;
            shown = StartAndShowPane();
            Assert.Contains(typeof(VOSControl), shown);
            Assert.DoesNotContain(typeof(BetaExpired), shown);

            syncProps.SyncSubscriptionStatus = SyncPropsDBAdapter.SubscriptionStatus.SubscriptionNone;
            // One day inside the limit, the trial alone is enough for the task control.
            settings.FreeTrialStart = DateTime.Today.AddDays(-(StateManager.FREE_TRIAL_LIMIT_DAYS - 1));
            shown = StartAndShowPane();
            Assert.Contains(typeof(VOSControl), shown);
            Assert.DoesNotContain(typeof(BetaExpired), shown);
        }

        [Fact]
        public void StateManagerReportsTheTrialFromSettingsAndRefusesKeys()
        {
            Addin.StartFresh();
            // Forgetting the settings makes the next GetInstance build a new instance. A trial
            // that began five days ago leaves the limit minus six days, and one that begins today
            // leaves the limit minus one.
            Addin.ForgetSettings();
            VOSSettings vosSettings = VOSSettings.GetInstance();
            vosSettings.Init = DateTime.Today.AddDays(-5).ToString(VOSSettings.DATE_FORMAT);
            vosSettings.Principal = "someone@example.com";
            vosSettings.LicenseKey = "MADE-UP-KEY-0000";

            Assert.Equal(StateManager.FREE_TRIAL_LIMIT_DAYS - 6, StateManager.GetTrialExpiryDaysLeft());
            Assert.Equal("Free trial expires in " + (StateManager.FREE_TRIAL_LIMIT_DAYS - 6) + " days", StateManager.GetStatusMessage());
            // No key is accepted here, whether made up, empty or null.
            Assert.False(StateManager.isLicenseKeyValid("MADE-UP-KEY-0000", "someone@example.com"));
            Assert.False(StateManager.isLicenseKeyValid("", "someone@example.com"));
            Assert.False(StateManager.isLicenseKeyValid("MADE-UP-KEY-0000", ""));
            Assert.False(StateManager.isLicenseKeyValid(null, null));

            DramezoApp.Instance.SyncProps.SyncSubscriptionStatus = SyncPropsDBAdapter.SubscriptionStatus.SubscriptionFull;
            Assert.Equal("Full version activated", StateManager.GetStatusMessage());
        }

        [Fact]
        public void SettingsDefaultsAreWrittenOnFirstUseAndHideCompletedSurvivesAReload()
        {
            string dataFolder = Addin.NewDataFolder();
            Addin.Start();
            Addin.ForgetSettings();

            Assert.Equal("Free trial expires in " + (StateManager.FREE_TRIAL_LIMIT_DAYS - 1) + " days", StateManager.GetStatusMessage());
            Assert.True(File.Exists(Path.Combine(dataFolder, "vos2Settings.xml")));
            VOSSettings settings = VOSSettings.GetInstance();
            // Defaults are written on first use: empty principal and key, version 5.5.10, and
            // today's date with literal slashes whatever the culture.
            Assert.Equal(new[] { "", "", "5.5.10", DateTime.Today.ToString("dd'/'MM'/'yyyy") },
                new[] { settings.Principal, settings.LicenseKey, settings.Version, settings.Init });
            Assert.False(settings.HideCompleted);

            settings.Principal = "someone@example.com";
            settings.ToggleHideCompleted();
            settings.Save();
            // After saving and forgetting, the next instance is read back from the file and keeps
            // the toggled flag and the principal.
            Addin.ForgetSettings();

            VOSSettings reloaded = VOSSettings.GetInstance();
            Assert.NotSame(settings, reloaded);
            Assert.True(reloaded.HideCompleted);
            Assert.Equal("someone@example.com", reloaded.Principal);
            Assert.Equal(settings.Init, reloaded.Init);
        }

        [Fact]
        public void ViewLogAfterASyncErrorShowsTheLoggedError()
        {
            Addin.StartFresh();
            // A GUID makes the text unique, so a match cannot come from earlier log content.
            string error = "Start-up test error " + Guid.NewGuid().ToString("N");
            Logger.GetInstance().Error(error);

            string logText = null;
            List<string> opened;
            using (VOSMainForm pane = new VOSMainForm())
            {
                pane.Show();
                // Calls the pane's status handler directly, with no server involved, to put it in
                // the error state.
                pane.syncController_SyncStatus(new SyncStatusUpdate(SyncStatusUpdate.STATUS_ERROR));
                Assert.Equal("Sync Error", StatusItem(pane, "syncStatusLabel").Text);
                // Clicking the link opens the log viewer. The handler reads its text box while it
                // is open.
                opened = Dialogs.Run(() => StatusItem(pane, "viewLogLink").PerformClick(),
                    viewer => logText = viewer.Controls.Find("logTextBox", true).Single().Text);
            }

            Assert.Equal(new[] { "DramezoLogViewer" }, opened);
            Assert.Contains(error, logText);
        }
    }
}
