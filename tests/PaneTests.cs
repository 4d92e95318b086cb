/*
 * Drives the main pane form the way a user would, through its context menu items, list selection
 * and a double-click, on the seeded starter projects. Results are checked in the data model,
 * Outlook's displayed items, the exported Word lines, composed mails and visited URLs. Each test
 * starts fresh and opens the pane in a using block, so the pane is disposed before any checks that
 * follow the block. Helpers find controls by name anywhere in the pane. Filed, LastShown and Saved
 * are reused from OutlookJobsTests, and ListItems and the project name from StartupTests.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using TasksAndProjectsOutlookAddin;
using Tests.Support;
using Xunit;
using Task = TasksAndProjectsOutlookAddin.Task;

namespace Tests
{
    /// <summary>
    /// The task and project jobs started from the pane's menus, double-click and selection, on the
    /// seeded Get Started and Explore Features projects.
    /// </summary>
    public class PaneTests
    {
        private const string GET_STARTED = StartupTests.GET_STARTED;

        private static VOSMainForm ShowPane()
        {
            VOSMainForm pane = new VOSMainForm();
            pane.Show();
            return pane;
        }

        private static ListBox List(Control pane, string name)
        {
            // Searches all child controls; Single throws unless exactly one control has that name.
            return (ListBox)pane.Controls.Find(name, true).Single();
        }

        private static ToolStripItem MenuItem(Control pane, string listName, string itemName)
        {
            // Menu items are reached through the list's context menu and looked up by item name.
            return List(pane, listName).ContextMenuStrip.Items[itemName];
        }

        private static void Select(Control pane, string listName, string itemText)
        {
            ListBox list = List(pane, listName);
            // FindStringExact returns -1 when no item matches, which clears the selection instead
            // of throwing.
            list.SelectedIndex = list.FindStringExact(itemText);
        }

        private static void CompleteTask(string name)
        {
            // Single requires exactly one task with this name in the model; saving with false goes
            // through the model's update only.
            Task task = DataModelStore.GetDataModel().GetTasks().Single(t => t.Name == name);
            task.Completed = true;
            DataModelStore.GetDataModel().UpdateTaskInDB(task, false);
        }

        /// <summary>Double-clicks the task as the user does, then closes any message it shows.</summary>
        private static string[] DoubleClickTask(Control pane, string name)
        {
            Select(pane, "tasksListBox", name);
            ListBox tasks = List(pane, "tasksListBox");
            // OnDoubleClick is protected, so reflection raises the list's DoubleClick as a real
            // double-click would; the messages closed during it are returned.
            return Dialogs.Run(() => typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(tasks, new object[] { EventArgs.Empty })).ToArray();
        }

        [Fact]
        public void OutlookTasksSettingImportsTheUntrackedTasksIntoTheInBasket()
        {
            Addin.StartFresh();
            string[] names = { "Call Ann", "Fix bike", "Pay rent" };
            foreach (string name in names)
            {
                // Three saved Outlook tasks that the fresh model does not hold.
                OutlookJobsTests.Filed<TaskItem>(OlItemType.olTaskItem, t => t.Subject = name);
            }
            using (VOSMainForm pane = ShowPane())
            {
                // The Outlook tasks item sits in the settings submenu, and its message reports how
                // many tasks were imported.
                Assert.Equal(new[] { "3 Outlook tasks imported." },
                    Dialogs.Run(() => ((ToolStripMenuItem)MenuItem(pane, "tasksListBox", "settingsMenuItem"))
                        .DropDownItems["outlookTasksMenuItem"].PerformClick()));
                Select(pane, "projectsListBox", "In-Basket");
                // Imported tasks land in the In-Basket with their subjects as names.
                Assert.Equal(names, StartupTests.ListItems(pane, "tasksListBox").OrderBy(n => n));
            }
            // Under Mono the importer's closing release throws; the pane logs it and goes on.
            Assert.Contains("Exception while importing Outlook tasks", Logger.GetInstance().GetErrorLogContents());
        }

        [Fact]
        public void HideCompletedOutlastsARestartAndShowCompletedBringsTheTaskBack()
        {
            Addin.StartFresh();
            CompleteTask("Sync");
            using (VOSMainForm pane = ShowPane())
            {
                Assert.Contains("Sync", StartupTests.ListItems(pane, "tasksListBox"));
                // The same menu item toggles between hiding and showing completed tasks.
                MenuItem(pane, "tasksListBox", "hideCompletedMenuItem").PerformClick();
                Assert.DoesNotContain("Sync", StartupTests.ListItems(pane, "tasksListBox"));
            }

            Addin.ForgetSettings();
            Addin.Start();
            using (VOSMainForm pane = ShowPane())
            {
                // After the restart the completed task is still hidden, leaving 4 of the project's
                // tasks, and the toggle reads Show Completed.
                Assert.Equal(4, StartupTests.ListItems(pane, "tasksListBox").Length);
                ToolStripItem showCompleted = MenuItem(pane, "tasksListBox", "hideCompletedMenuItem");
                Assert.Equal("Show Completed", showCompleted.Text);
                showCompleted.PerformClick();
                Assert.Contains("Sync", StartupTests.ListItems(pane, "tasksListBox"));
            }
        }

        [Fact]
        public void ExportToWordWritesTheProjectsNameNoteOpenAndCompletedTasks()
        {
            Addin.StartFresh();
            CompleteTask("Sync");
            // The note set here on the model object is what the export writes under the project
            // name.
            DataModelStore.GetDataModel().GetProjects().Single(p => p.Name == GET_STARTED).Note = "Start here";
            using (VOSMainForm pane = ShowPane())
            {
                MenuItem(pane, "projectsListBox", "exportToWordMenuItem").PerformClick();
            }
            // The project's open tasks are written in list order, then the completed one under its
            // heading, as in ExportToWord with completed tasks included.
            Assert.Equal(new[] { GET_STARTED, "Start here", "* Login/Register for Sync on Outlook",
                "* Download Dramezo on your BlackBerry 10", "* Import Old Outlook Tasks", "* Find more info online",
                "Completed Tasks", "* Sync", "" }, OutlookJobsTests.Saved());
        }

        [Fact]
        public void DelegateComposesTheMailWithTheProjectsOpenTasks()
        {
            Addin.StartFresh();
            CompleteTask("Sync");
            using (VOSMainForm pane = ShowPane())
            {
                MenuItem(pane, "projectsListBox", "delegateMenuItem").PerformClick();
            }
            MailItem mail = (MailItem)OutlookJobsTests.LastShown();
            Assert.Equal(GET_STARTED, mail.Subject);
            // The completed Sync task is left out of the mail body.
            Assert.Equal(Environment.NewLine + Environment.NewLine + GET_STARTED + ":\r\n\tLogin/Register for Sync on Outlook"
                + "\r\n\tDownload Dramezo on your BlackBerry 10\r\n\tImport Old Outlook Tasks\r\n\tFind more info online"
                + "\r\n\r\n-----\r\nSent from the Dramezo Outlook Add-In\r\n", mail.Body);
        }

        [Fact]
        public void DoubleClickOpensTheTasksEmailOrContactAndSelectionShowsTheNote()
        {
            Addin.StartFresh();
            // These names match the seeded contact task's attachment, which has no entry id, so
            // the double-click finds this contact by name.
            ContactItem contact = OutlookJobsTests.Filed<ContactItem>(OlItemType.olContactItem,
                c => { c.FirstName = "Contact"; c.LastName = "Name"; c.CompanyName = "Example Inc."; });

            using (VOSMainForm pane = ShowPane())
            {
                Assert.Empty(DoubleClickTask(pane, "Sync"));
                // Double-clicking shows no message, and selecting the task fills the note box with
                // its note.
                Assert.Equal("Click on the blue Sync button to perform a sync.", pane.Controls.Find("noteTextBox", true).Single().Text);

                Select(pane, "projectsListBox", "Dramezo Outlook Add-In: Explore Features");
                Assert.Empty(DoubleClickTask(pane, "How-To: Create Contact Tasks"));
                Assert.Same(contact, OutlookJobsTests.LastShown());
                // The seeded email task's mail does not exist, so the locate message is shown
                // instead.
                Assert.Equal(new[] { "Unable to locate email. Email may have been moved or deleted." },
                    DoubleClickTask(pane, "How-To: Create Email Tasks"));
            }
        }

        [Fact]
        public void CreateDramezoTaskLinksATaskInTheInBasketToEachSelectedEmailAndContact()
        {
            AddinModule module = Addin.StartFresh();
            MailItem mail = OutlookJobsTests.Filed<MailItem>(OlItemType.olMailItem, m => { m.Subject = "Invoice 42"; m.SenderName = "Ann Lee"; });
            ContactItem contact = OutlookJobsTests.Filed<ContactItem>(OlItemType.olContactItem, c => { c.FirstName = "Grace"; c.LastName = "Hopper"; });
            TaskItem outlookTask = OutlookJobsTests.Filed<TaskItem>(OlItemType.olTaskItem, t => t.Subject = "Not a mail");
            int seeded = DataModelStore.GetDataModel().GetTasks().Count;
            module.RaiseContextMenuClick("Outlook.Explorer.ContextMenuMailItem", "Create Dramezo Task", new Selection());
            // An empty selection creates no task.
            Assert.Equal(seeded, DataModelStore.GetDataModel().GetTasks().Count);
            // The Outlook task in the selection is skipped; the mail and the contact each get a
            // task.
            module.RaiseContextMenuClick("Outlook.Explorer.ContextMenuMailItem", "Create Dramezo Task", new Selection(mail, contact, outlookTask));

            Addin.Start();
            // After the restart the two created tasks are loaded back from storage.
            Assert.Equal(seeded + 2, DataModelStore.GetDataModel().GetTasks().Count);
            // Created tasks have no project, which is how they appear under the In-Basket.
            Task[] created = DataModelStore.GetDataModel().GetTasks().Where(t => t.Project == null).OrderBy(t => t.Name).ToArray();
            // The contact's task is named from first and last name, and the mail's task from its
            // subject.
            Assert.Equal(new[] { "Grace Hopper", "Invoice 42" }, created.Select(t => t.Name));
            Assert.Equal(new[] { "Grace", "Hopper", "Grace Hopper" },
                new[] { created[0].ContactAttachment.FirstName, created[0].ContactAttachment.LastName, created[0].ContactAttachment.ContactName });
            Assert.Equal(new[] { "Invoice 42", "Ann Lee" }, new[] { created[1].EmailAttachment.Subject, created[1].EmailAttachment.FromName });

            using (VOSMainForm pane = ShowPane())
            {
                Select(pane, "projectsListBox", "In-Basket");
                Assert.Equal(new[] { "Grace Hopper", "Invoice 42" }, StartupTests.ListItems(pane, "tasksListBox").OrderBy(n => n));
                Assert.Empty(DoubleClickTask(pane, "Invoice 42"));
                // Double-clicking opens the very mail and contact objects that were filed, found
                // through the attachments' stored ids.
                Assert.Same(mail, OutlookJobsTests.LastShown());
                Assert.Empty(DoubleClickTask(pane, "Grace Hopper"));
                Assert.Same(contact, OutlookJobsTests.LastShown());
            }
        }

        [Fact]
        public void SendFeedbackComposesTheMailAndManageSubscriptionOpensTheAccountPage()
        {
            Addin.StartFresh();
            string log = Addin.UseStandInBrowser();
            DramezoApp.Instance.SyncProps.SyncUsername = "ann@example.com";
            using (VOSMainForm pane = ShowPane())
            {
                MenuItem(pane, "tasksListBox", "sendFeedbackMenuItem").PerformClick();
                Assert.Equal("feedback@tasks-addin.example", ((MailItem)OutlookJobsTests.LastShown()).To);
                MenuItem(pane, "tasksListBox", "manageSubscriptionMenuItem").PerformClick();
            }
            // The account link carries the sync username with "@" escaped as %40.
            Assert.Equal(new[] { "https://www.tasks-addin.example/my_account.php?email=ann%40example.com" }, Addin.VisitedUrls(log, 1));
        }
    }
}
