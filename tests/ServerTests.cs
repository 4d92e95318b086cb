/*
 * Tests run the add-in's sign-in, sync and subscription code against a stub sync server started in
 * the same process. StartServer registers one account and writes the stub's address into the
 * static ApplicationProperties.SYNC_SERVER_URL, so it is called after the add-in is started fresh
 * and before any sync. Dialogs.Run records which dialogs a step opens and passes each one to an
 * optional handler. Inside the handler, FillAndClick types into the dialog's private text boxes,
 * which it reaches through Field by reflection. Pump keeps the UI message loop running until a
 * condition holds, so results that arrive later can be checked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using SyncServerStub;
using TasksAndProjectsOutlookAddin;
using Tests.Support;
using Xunit;
using Status = TasksAndProjectsOutlookAddin.SyncPropsDBAdapter.SubscriptionStatus;

namespace Tests
{
    public class ServerTests
    {
        /// <summary>
        /// The only account the stub knows uses this address with the password "pw", so any other
        /// password is refused.
        /// </summary>
        private const string Email = "a@example.com";
        /// <summary>
        /// Exact text of the notice shown when the start-up check finds that a subscription
        /// previously stored as expired is now paid.
        /// </summary>
        private const string ActivatedMessage = "Your recent Dramezo Pro upgrade or renewal was activated successfully.";

        /// <summary>
        /// The URL is written into a static property, so every later sync or registration call in
        /// the process goes to this server until another test starts one. The tests stop the server
        /// themselves.
        /// </summary>
        private static SyncServer StartServer()
        {
            // Accounts are passed as "email:password" strings.
            SyncServer server = new SyncServer(0, new[] { Email + ":pw" });
            server.Start();
            ApplicationProperties.SYNC_SERVER_URL = server.Url;
            return server;
        }

        private static T Field<T>(object owner, string name)
        {
            // GetField returns null for an unknown or non-instance field name, and the GetValue
            // call then throws a NullReferenceException. The cast throws if the field has a
            // different type.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs the message loop until done() holds (at most 10 s) and returns whether it does.
        /// </summary>
        private static bool Pump(Func<bool> done, int milliseconds = 10000)
        {
            // The deadline uses wall-clock time. After the loop, done() is checked once more, so a
            // condition that becomes true on the last pass still counts. With done always false
            // and 500 ms, the loop runs about fifty 10 ms sleeps and then returns false.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                // Handles pending window messages on the test thread, so UI-thread work the add-in
                // queues can run while the test waits.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// Types the email and password into a login-style dialog and clicks the button; returns
        /// what the click showed (the dialog itself is listed first when it was still open).
        /// </summary>
        private static List<string> FillAndClick(Form form, string password, string button)
        {
            // Both ReloginForm and formActivate are filled through this helper, so each must have
            // private fields with exactly these names.
            Field<TextBox>(form, "emailTextBox").Text = Email;
            Field<TextBox>(form, "passwordTextBox").Text = password;
            // The click runs inside its own Dialogs.Run, so a message box raised by the click is
            // recorded here, not in the caller's list.
            return Dialogs.Run(() => Field<Button>(form, button).PerformClick());
        }

        // Logged out, Sync brings up the login; the second Sync uploads the queued changes.
        [Fact]
        public void SyncFromThePaneLogsInThenUploadsTheQueuedChanges()
        {
            Addin.StartFresh();
            SyncServer server = StartServer();
            TrickleLogDBAdapter trickleLog = DataModelStore.GetDataModel().GetTrickleLogDBAdapter();
            // Fresh seeding has to leave uncommitted trickle-log entries. Otherwise there is
            // nothing for the second Sync to upload.
            int queued = trickleLog.GetUncommitted().Count;
            Assert.True(queued > 0);
            using (VOSMainForm pane = new VOSMainForm())
            {
                pane.Show();
                // Find searches nested controls. Single throws if the name matches no control or
                // more than one.
                Button sync = (Button)pane.Controls.Find("syncButton", true).Single();
                ToolStripItemCollection strip = ((StatusStrip)pane.Controls.Find("statusStrip1", true).Single()).Items;
                ToolStripItem status = strip["syncStatusLabel"], lastSync = strip["lastSyncLabel"], viewLog = strip["viewLogLink"];

                // The first Sync meets the login-failure system message; a bad password is refused,
                // the good one is stored, and that Sync ends there. The second Sync uploads.
                List<string> badLogin = null, goodLogin = null;
                // The handler gets the relogin dialog while it is open. It tries the wrong
                // password first, so the refusal message appears while the dialog stays up. The
                // good password then closes the dialog.
                List<string> seen = Dialogs.Run(() =>
                {
                    sync.PerformClick();
                    // Without credentials, the first Sync ends in "Sync Error" once the login
                    // dialog has been dealt with.
                    Assert.True(Pump(() => status.Text == "Sync Error"));
                }, form =>
                {
                    badLogin = FillAndClick(form, "wrong", "loginButton");
                    goodLogin = FillAndClick(form, "pw", "loginButton");
                });
                Assert.Equal(new[] { "ReloginForm" }, seen);
                // The last thing the bad login showed is the text for the login-failed status
                // code.
                Assert.Equal(RegistrationResponse.GetMessageForCode(RegistrationResponse.STATUS_LOGIN_FAILED), badLogin.Last());
                Assert.Empty(goodLogin);
                Assert.Equal(Email, DramezoApp.Instance.SyncProps.SyncUsername);
                // A successful login alone sends no changes. Only the next Sync uploads them.
                Assert.Empty(server.ReceivedChanges(Email));

                sync.PerformClick();
                // "Syncing ..." is set before the click returns, so it is checked without pumping.
                Assert.Equal("Syncing ...", status.Text);
                Assert.True(Pump(() => status.Text == "Sync Successful"));
                Assert.Equal("Last Sync: " + SyncController.GetInstance().LastSyncTimestamp, lastSync.Text);
                Assert.Equal(Color.Green, status.ForeColor);
                List<ReceivedChange> changes = server.ReceivedChanges(Email);
                // Each queued trickle entry arrives as one change on the server, one for one.
                Assert.Equal(queued, changes.Count);
                Assert.Contains(changes, c => c.ObjectType == "Task" && c.Operation == "Add" && c.Fields["Name"] == "Sync");
                // A successful sync marks every uploaded entry committed, so none stay
                // uncommitted.
                Assert.Empty(trickleLog.GetUncommitted());

                // With the server stopped, the third Sync ends as a network failure in red. The
                // view-log link then becomes visible.
                server.Stop();
                sync.PerformClick();
                Assert.True(Pump(() => status.Text == "Network Connection Failure"));
                Assert.Equal(Color.Red, status.ForeColor);
                Assert.True(viewLog.Visible);
            }
        }

        // The registration reply parser on written replies.
        [Fact]
        public void RegistrationResponseParserReadsRepliesAndRejectsBadOnes()
        {
            // Only a data folder is needed. The parser works on strings and contacts no server.
            Addin.NewDataFolder();
            RegistrationResponseParser parser = new RegistrationResponseParser();

            // Status "1" means OK. The subscription texts "full" and "expired" map to enum values.
            // CodeExpiry is kept as the raw string, and Recurring "true" sets the flag.
            RegistrationResponse ok = parser.ParseResponse("<RegistrationResponse Status=\"1\"><Message>Hi</Message>"
                + "<ClientToken>T1</ClientToken><Subscription><Status>full</Status><ActivationCode>C</ActivationCode>"
                + "<CodeExpiry>2030/01/02</CodeExpiry><Recurring>true</Recurring><RecurringStatus>expired</RecurringStatus>"
                + "</Subscription></RegistrationResponse>");
            Assert.True(ok.IsStatusOK());
            Assert.Equal("Hi", ok.Message);
            Assert.Equal("T1", ok.ClientToken);
            Assert.Equal(Status.SubscriptionFull, ok.SubscriptionStatus.SubscriptionStatus);
            Assert.Equal("C", ok.SubscriptionStatus.ActivationCode);
            Assert.Equal("2030/01/02", ok.SubscriptionStatus.CodeExpiryStr);
            Assert.True(ok.SubscriptionStatus.HasRecurringSubscription);
            Assert.Equal(Status.SubscriptionExpired, ok.SubscriptionStatus.RecurringSubscriptionStatus);

            // Status -3 is the login-failed code. The Message is still read, but an unrecognised
            // subscription status such as "paid?" leaves SubscriptionStatus null.
            RegistrationResponse dropped = parser.ParseResponse("<RegistrationResponse Status=\"-3\"><Message>No</Message>"
                + "<Subscription><Status>paid?</Status></Subscription></RegistrationResponse>");
            Assert.Equal(RegistrationResponse.STATUS_LOGIN_FAILED, dropped.Status);
            Assert.Equal("No", dropped.Message);
            Assert.Null(dropped.SubscriptionStatus);

            // For system messages, types -1 and -2 both come out as -1. Only -100 keeps its type
            // and has its ServerMessage read.
            foreach (int type in new[] { -1, -2, -100 })
            {
                RegistrationResponse sys = parser.ParseResponse("<SystemMessage Type=\"" + type
                    + "\"><ServerMessage>Down</ServerMessage></SystemMessage>");
                Assert.True(sys.IsSystemMessage());
                Assert.Null(sys.ClientToken);
                // -2 (invalid token) is read as a login failure, so it too leads to the login dialog.
                Assert.Equal(type == -100 ? -100 : -1, sys.SysMessage.type);
                Assert.Equal(type == -100, sys.SysMessage.serverMessage == "Down");
            }

            // The error cases: a wrong root, a missing Status or an empty Status throws
            // ArgumentException. A non-numeric Status throws FormatException, an unclosed element
            // throws XmlException, and an unknown system-message type throws ArgumentException.
            Assert.Throws<ArgumentException>(() => parser.ParseResponse("<Other Status=\"1\"/>"));
            Assert.Throws<ArgumentException>(() => parser.ParseResponse("<RegistrationResponse/>"));
            Assert.Throws<ArgumentException>(() => parser.ParseResponse("<RegistrationResponse Status=\"\"/>"));
            Assert.Throws<FormatException>(() => parser.ParseResponse("<RegistrationResponse Status=\"ok\"/>"));
            Assert.Throws<XmlException>(() => parser.ParseResponse("<RegistrationResponse Status=\"1\">"));
            Assert.Throws<ArgumentException>(() => parser.ParseResponse("<SystemMessage Type=\"-7\"/>"));
        }

        /// <summary>
        /// Sets the last check, runs the start-up subscription check and pumps until its answer is
        /// stored (LastSubscriptionCheck becomes today); returns the dialogs it showed.
        /// </summary>
        private static List<string> CheckAtStartUp(DateTime lastCheck, Action<Form> handler = null)
        {
            // The wait ends only when the stored check date becomes today. A call that does not
            // ask the server would therefore pump the full ten seconds and fail, so callers use
            // this only where a query is expected.
            SyncPropsDBAdapter props = DramezoApp.Instance.SyncProps;
            props.LastSubscriptionCheck = lastCheck;
            return Dialogs.Run(() =>
            {
                DramezoApp.Instance.PerformSubscriptionStatusInit();
                Assert.True(Pump(() => props.LastSubscriptionCheck == DateTime.Now.Date));
            }, handler);
        }

        // The subscription check at start-up.
        [Fact]
        public void SubscriptionCheckAtStartUpStoresTheAnswerAndRemindsAtMostOnceInThreeDays()
        {
            Addin.StartFresh();
            SyncServer server = StartServer();
            // Logging in through the form's Login method, without showing it, stores the
            // credentials the subscription queries need.
            ReloginForm login = new ReloginForm();
            Field<TextBox>(login, "emailTextBox").Text = Email;
            Field<TextBox>(login, "passwordTextBox").Text = "pw";
            login.Login();
            SyncPropsDBAdapter props = DramezoApp.Instance.SyncProps;
            DateTime today = DateTime.Now.Date;
            try
            {
                // Expired: asked; the unpaid answer is stored and not announced, a paid one is.
                props.SyncSubscriptionStatus = Status.SubscriptionExpired;
                // An expired status checked yesterday is re-queried. The stub's default answer
                // becomes SubscriptionNone without any dialog.
                Assert.Empty(CheckAtStartUp(today.AddDays(-1)));
                Assert.Equal(Status.SubscriptionNone, props.SyncSubscriptionStatus);
                props.SyncSubscriptionStatus = Status.SubscriptionExpired;
                server.SetSubscription(Email, SubscriptionState.Full);
                // Once the server reports Full for the previously expired status, the activation
                // notice is the only dialog shown.
                Assert.Equal(new[] { ActivatedMessage }, CheckAtStartUp(today.AddDays(-1)));
                Assert.Equal(Status.SubscriptionFull, props.SyncSubscriptionStatus);

                // Recurring, checked 7 days ago: not asked. Checked 8 days ago: asked, expiry announced.
                props.HasRecurringSubscription = true;
                props.RecurringSubscriptionStatus = Status.SubscriptionFull;
                props.LastSubscriptionCheck = today.AddDays(-7);
                // Seven days after the last check, a recurring subscription is not queried. A
                // fixed 500 ms pump, together with the unchanged check date, shows that no answer
                // was stored.
                Assert.Empty(Dialogs.Run(() =>
                {
                    DramezoApp.Instance.PerformSubscriptionStatusInit();
                    Pump(() => false, 500);
                }));
                Assert.Equal(today.AddDays(-7), props.LastSubscriptionCheck);
                server.SetSubscription(Email, SubscriptionState.Expired, recurring: true, recurringStatus: SubscriptionState.Expired);
                // At eight days the query runs. An expired recurring answer opens the renewal form
                // and stores both expired statuses.
                Assert.Equal(new[] { "RenewSubscriptionForm" }, CheckAtStartUp(today.AddDays(-8)));
                Assert.Equal(Status.SubscriptionExpired, props.SyncSubscriptionStatus);
                Assert.Equal(Status.SubscriptionExpired, props.RecurringSubscriptionStatus);

                // Activation code expiring in 5 days: asked, and the reminder opens after storing the
                // nag date; not again while the last nag is 3 days old.
                server.SetSubscription(Email, SubscriptionState.None);
                // Sets up a full, non-recurring activation code expiring in five days, with the
                // last reminder the given number of days ago. The server meanwhile answers None.
                Action<int> codeExpiringSoon = nagDaysAgo =>
                {
                    props.SyncSubscriptionStatus = Status.SubscriptionFull;
                    props.HasRecurringSubscription = false;
                    props.ActivationCode = "CODE-1";
                    props.CodeExpiryStr = today.AddDays(5).ToString(DramezoUtil.DATE_FORMAT, CultureInfo.InvariantCulture);
                    props.LastRenewReminderNag = today.AddDays(-nagDaysAgo);
                };
                codeExpiringSoon(4);
                DateTime nagAtOpen = DramezoUtil.DATE_NONE;
                string title = null;
                // The handler reads the reminder date while the form is open. It is already today,
                // so the date is stored before the form appears.
                Assert.Equal(new[] { "RenewSubscriptionForm" }, CheckAtStartUp(today.AddDays(-1), form =>
                {
                    nagAtOpen = props.LastRenewReminderNag;
                    title = ((RenewSubscriptionForm)form).TitleText;
                }));
                Assert.Equal(today, nagAtOpen);
                Assert.Equal("Your Dramezo Pro subscription expires soon!", title);
                // After the reminder, the server's None answer is stored and the activation code
                // is cleared.
                Assert.Equal(Status.SubscriptionNone, props.SyncSubscriptionStatus);
                Assert.Null(props.ActivationCode);

                codeExpiringSoon(3);
                // With the last reminder three days old, no reminder opens and the reminder date
                // stays as it was.
                Assert.Empty(CheckAtStartUp(today.AddDays(-1)));
                Assert.Equal(today.AddDays(-3), props.LastRenewReminderNag);
            }
            finally
            {
                server.Stop();
            }
        }

        // Activation is refused by the server and nothing becomes activated.
        [Fact]
        public void ActivateSendsTheRequestAndShowsTheRefusal()
        {
            Addin.StartFresh();
            SyncServer server = StartServer();
            List<string> shown = null;
            // The activation dialog is shown modally inside Dialogs.Run. The handler fills it in
            // and clicks activate while it is open.
            List<string> seen = Dialogs.Run(() =>
            {
                formActivate activate = new formActivate();
                activate.OutlookVersion = AddinModule.OutlookAppStatic.Version;
                activate.ShowDialog();
            }, form => shown = FillAndClick(form, "pw", "activateButton"));
            server.Stop();

            Assert.Equal(new[] { "formActivate" }, seen);
            // The dialog shows the generic error text, while the server's refusal text is written
            // to the error log.
            Assert.Equal(RegistrationResponse.GetMessageForCode(RegistrationResponse.STATUS_ERROR), shown.Last());
            Assert.Contains("Activation refused: Activation refused: this server issues no licence keys",
                Logger.GetInstance().GetErrorLogContents());
            Assert.False(StateManager.isFullVersionActivated());
        }
    }
}
