/*
 * Tests of the add-in's data model against its database and the Outlook task store. Most tests
 * begin with Addin.StartFresh() and reach the model through DataModelStore.GetDataModel(); the
 * upgrade test instead builds an old-format database by hand. Reload reads the database into a new
 * DataModel, so its assertions check what was stored rather than objects still held in memory.
 * Scalar queries tables directly for facts the model does not expose, such as NULL columns or row
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using TasksAndProjectsOutlookAddin;
using Tests.Support;
using Xunit;
using VOS = TasksAndProjectsOutlookAddin.VOS;

namespace Tests
{
    public class DataModelTests
    {
        /// <summary>
        /// A second DataModel filled only by LoadFromDB, so anything read from it must have gone
        /// through the database, unlike the model held by DataModelStore.
        /// </summary>
        private static DataModel Reload()
        {
            DataModel model = new DataModel();
            model.LoadFromDB();
            return model;
        }

        /// <summary>
        /// Runs raw SQL on the add-in's own connection. Callers wrap the result in Convert.ToInt64
        /// so that their comparisons with long literals hold whatever numeric type the boxed count
        /// has.
        /// </summary>
        private static object Scalar(string sql)
        {
            using (SqlCeCommand cmd = new SqlCeCommand(sql, DBController.GetSqlCeConnection()))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Gives each task in the named project as "order name", sorted by ProjectOrder, so a
        /// single array comparison checks both the numbering and the names. Tasks without a project
        /// are skipped.
        /// </summary>
        private static string[] NamesInProject(DataModel model, string projectName)
        {
            return model.GetTasks().Where(t => t.Project != null && t.Project.Name == projectName)
                .OrderBy(t => t.ProjectOrder).Select(t => t.ProjectOrder + " " + t.Name).ToArray();
        }

        /// <summary>
        /// Checks the sample content of a new database, read back through Reload. The 5 "Get
        /// Started" tasks plus the 12 "Explore Features" tasks make up all 17 tasks, and each has
        /// an Outlook task item under its EntryId with the same subject. The two day tasks are also
        /// next actions, and a third next action makes the next-actions orders 1, 2, 3.
        /// </summary>
        [Fact]
        public void NewDatabaseIsPrepopulatedAndReadsBackLinked()
        {
            Addin.StartFresh();
            DataModel model = Reload();

            Project getStarted = model.GetProjects().Single(p => p.Name == "Dramezo Outlook Add-In: Get Started");
            Project explore = model.GetProjects().Single(p => p.Name == "Dramezo Outlook Add-In: Explore Features");
            Assert.Equal(2, model.GetProjects().Count);
            Assert.True(getStarted.Star);
            Assert.False(explore.Star);
            Context onOutlook = model.GetContexts().Single();
            Assert.Equal("On Outlook", onOutlook.Name);
            Assert.True(onOutlook.Star);

            Assert.Equal(new[] { "1 Login/Register for Sync on Outlook", "2 Sync", "3 Download Dramezo on your BlackBerry 10",
                "4 Import Old Outlook Tasks", "5 Find more info online" }, NamesInProject(model, getStarted.Name));
            string[] explored = NamesInProject(model, explore.Name);
            Assert.Equal(12, explored.Length);
            Assert.Equal("1 Double-click each task below, view instructions in the Notes field", explored[0]);
            Assert.Equal("10 How-To: Create Contact Tasks", explored[9]);
            Assert.Equal("12 Delegate", explored[11]);

            Task contactTask = model.GetContactTasks().Single();
            Assert.Equal("How-To: Create Contact Tasks", contactTask.Name);
            Assert.Equal("[EXAMPLE] Contact Name", contactTask.ContactAttachment.ContactName);
            // Assert.Same shows that loading links the attachment back to the very Task object,
            // not to a copy.
            Assert.Same(contactTask, contactTask.ContactAttachment.AttachmentTask);
            Assert.Equal(1, contactTask.ContactAttachment.Order);
            Task emailTask = model.GetEmailTasks().Single();
            Assert.Equal("How-To: Create Email Tasks", emailTask.Name);
            Assert.Equal("[EXAMPLE] Email Subject", emailTask.EmailAttachment.Subject);
            Assert.Same(emailTask, emailTask.EmailAttachment.AttachmentTask);
            Assert.Equal(1, emailTask.EmailAttachment.Order);

            List<Task> dayTasks = model.GetTasks().Where(t => t.isDayTask()).OrderBy(t => t.DateOrder).ToList();
            Assert.Equal(new[] { "1 Login/Register for Sync on Outlook", "2 Sync" },
                dayTasks.Select(t => t.DateOrder + " " + t.Name).ToArray());
            Assert.All(dayTasks, t => Assert.Equal(DateTime.Today, t.DueDate.Date));
            Assert.All(dayTasks, t => Assert.True(t.IsNextAction));
            Assert.Same(onOutlook, dayTasks[0].TaskContexts.Single().Context);
            Assert.Equal(new[] { 1, 2, 3 }, model.GetTasks().Where(t => t.IsNextAction).Select(t => t.NextActionsOrder).OrderBy(o => o).ToArray());

            NameSpace ns = new ApplicationClass().GetNamespace("MAPI");
            Assert.Equal(17, model.GetTasks().Count);
            Assert.Equal(17, ns.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items.Count);
            Assert.All(model.GetTasks(), t => Assert.Equal(t.Name, ((TaskItem)ns.GetItemFromID(t.EntryId)).Subject));
        }

        /// <summary>
        /// A 250-character name comes back cut to 200 characters. A task with no date, reminder or
        /// project stores NULL in those columns and reads back as DATE_NONE, no reminder and no
        /// project. A dated task keeps both its date and its 9:30 reminder.
        /// </summary>
        [Fact]
        public void TaskRowsCutLongNamesStoreNullsAndKeepDayReminders()
        {
            Addin.StartFresh();
            DataModel model = DataModelStore.GetDataModel();
            Task loose = new Task(new string('x', 250));
            model.AddNewTask(loose);
            Task dayTask = new Task("Call back");
            dayTask.DueDate = new DateTime(2015, 3, 2);
            dayTask.Reminder = new DateTime(2015, 3, 2, 9, 30, 0);
            model.AddNewTask(dayTask);

            // The SQL checks the stored row itself, so the cut and the NULLs are shown to happen
            // on write and not only on load.
            Assert.Equal(1L, Convert.ToInt64(Scalar("select count(*) from Tasks where id = " + loose.Id
                + " and task_date is null and reminder is null and project_id is null and length(name) = 200")));

            DataModel reloaded = Reload();
            Task looseBack = reloaded.FindTaskByEntryId(loose.EntryId);
            Assert.Equal(new string('x', 200), looseBack.Name);
            Assert.Equal(Task.DATE_NONE, looseBack.DueDate);
            Assert.False(looseBack.HasReminder());
            Assert.Null(looseBack.Project);
            Task dayBack = reloaded.FindTaskByEntryId(dayTask.EntryId);
            Assert.Equal(new DateTime(2015, 3, 2), dayBack.DueDate);
            Assert.Equal(new DateTime(2015, 3, 2, 9, 30, 0), dayBack.Reminder);
        }

        /// <summary>
        /// Builds a version 5.4.5 database whose attachment tables lack the order columns, with one
        /// task that has an email and a contact attachment. Then it runs the 5.4.5 to 5.5 upgrade.
        /// </summary>
        [Fact]
        public void UpgradeFrom545AddsTheAttachmentOrderColumns()
        {
            string dataFolder = Addin.NewDataFolder();
            System.IO.Directory.CreateDirectory(dataFolder);
            string dbPath = dataFolder + "\\CalraDexSuite.sdf";
            new SqlCeEngine("Data Source=" + dbPath).CreateDatabase();
            string emailTable = EmailAttachmentsDBAdapter.CREATE_TABLE_SQL.Replace("email_task_order INT, ", "");
            string contactTable = ContactAttachmentsDBAdapter.CREATE_TABLE_SQL.Replace(", contact_task_order INT", "");
            // Guards both Replace calls: if the CREATE_TABLE_SQL text changed, Replace would
            // silently leave the order columns in, and the test would no longer start from an old
            // schema.
            Assert.DoesNotContain("order", emailTable + contactTable);
            using (SqlCeConnection conn = new SqlCeConnection("Data Source=" + dbPath))
            {
                conn.Open();
                foreach (string sql in new[] { TasksDBAdapter.CREATE_TABLE_SQL, ProjectsDBAdapter.CREATE_TABLE_SQL,
                    ContextsDBAdapter.CREATE_TABLE_SQL, TaskContextsDBAdapter.CREATE_TABLE_SQL, emailTable, contactTable,
                    DBController.DB_VERSION_CREATE_TABLE_SQL, "insert into DB_Version (version) values ('5.4.5');",
                    "insert into Tasks (name, status, next_action) values ('Reply to Ann', 0, 0);",
                    "insert into Email_Attachments (task_id, entry_id, subject) values (1, 'm1', 'Invoice');",
                    "insert into Contact_Attachments (task_id, contact_name) values (1, 'Ann Lee');" })
                {
                    using (SqlCeCommand cmd = new SqlCeCommand(sql, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            DBController controller = new DBController();
            // initialize() returns false for this database, and the version it found is kept in
            // PreviousDbVersion for the upgrade step to follow.
            Assert.False(controller.initialize());
            Assert.Equal("5.4.5", controller.PreviousDbVersion);
            controller.UpgradeDBFrom_5_4_5_to_5_5();

            // count(column) fails if the column is missing and counts only non-NULL values, so 0
            // shows the upgrade added the column and left it empty for the existing row. The model
            // then reads those NULLs as Order 0.
            Assert.Equal(0L, Convert.ToInt64(Scalar("select count(email_task_order) from Email_Attachments;")));
            Assert.Equal(0L, Convert.ToInt64(Scalar("select count(contact_task_order) from Contact_Attachments;")));
            Task task = Reload().GetTasks().Single();
            Assert.Equal("Reply to Ann", task.Name);
            Assert.Equal("Invoice", task.EmailAttachment.Subject);
            Assert.Equal("Ann Lee", task.ContactAttachment.ContactName);
            Assert.Equal(new[] { 0, 0 }, new[] { task.EmailAttachment.Order, task.ContactAttachment.Order });
        }

        /// <summary>
        /// Each GetNextAvailable...Order is one more than the count already used in that ordering,
        /// for the sample data. Examples: 5 Get Started tasks give 6, the one context's task gives
        /// 2, and the two day tasks due today give 3. Today plus 23 hours still counts as today,
        /// while tomorrow starts at 1. No sample task holds a TaskOrder, so the next one is 1.
        /// </summary>
        [Fact]
        public void NextOrdersFollowEachOrderingAndInboxTasksTakeATaskOrderOnce()
        {
            Addin.StartFresh();
            DataModel model = DataModelStore.GetDataModel();
            Project getStarted = model.GetProjects().Single(p => p.Star);
            Assert.Equal(6, model.GetNextAvailableProjectOrder(getStarted));
            Assert.Equal(1, model.GetNextAvailableProjectOrder(new Project("Empty")));
            Assert.Equal(2, model.GetNextAvailableContextOrder(model.GetContexts().Single()));
            Assert.Equal(3, model.GetNextAvailableDateOrder(DateTime.Today.AddHours(23)));
            Assert.Equal(1, model.GetNextAvailableDateOrder(DateTime.Today.AddDays(1)));
            Assert.Equal(4, model.GetNextAvailableNextActionsOrder());
            Assert.Equal(2, model.GetNextAvailableEmailTaskOrder());
            Assert.Equal(2, model.GetNextAvailableContactTaskOrder());
            Assert.Equal(1, model.GetNextAvailableTaskOrder());

            OutlookInboxTask inboxTask = new OutlookInboxTask();
            inboxTask.Name = "From Outlook";
            inboxTask.UpdateProject(getStarted);
            // The inbox task holds TaskOrder 1, and joining Get Started gives it ProjectOrder 6,
            // after that project's 5 tasks.
            Assert.Equal(new[] { 1, 6 }, new[] { inboxTask.TaskOrder, inboxTask.ProjectOrder });
            model.AddNewTask(inboxTask);
            Assert.Equal(2, model.GetNextAvailableTaskOrder());
            inboxTask.updateTaskDate(DateTime.Today.AddDays(1));
            inboxTask.DisplayCompleted = true;
            // After being added, redated and shown as completed, the task keeps TaskOrder 1 and is
            // not numbered again.
            Assert.Equal(1, inboxTask.TaskOrder);
            OutlookInboxTask other = new OutlookInboxTask();
            other.DisplayCompleted = true;
            // With order 1 taken by the added task, a second inbox task gets 2.
            Assert.Equal(2, other.TaskOrder);

            TaskItem item = (TaskItem)new ApplicationClass().CreateItem(OlItemType.olTaskItem);
            item.Subject = "Old inbox";
            item.Save();
            VOS.OutlookInboxTask oldTask = new VOS.OutlookInboxTask(item, model);
            oldTask.updateTaskDate(DateTime.Today);
            // The older VOS inbox task, built over an Outlook item, also gets 2, because `other`
            // has not been added yet. It still holds 2 after `other` is added with 2, which shows
            // an order once taken is not recomputed.
            Assert.Equal(2, oldTask.TaskOrder);
            model.AddNewTask(other);
            oldTask.updateProject(new VOS.Project());
            oldTask.DisplayCompleted = true;
            Assert.Equal(2, oldTask.TaskOrder);
        }

        /// <summary>
        /// Changes made through the model queue trickle entries in the order they were made, one
        /// per object. Deleting committed entries removes only the ones marked committed.
        /// </summary>
        [Fact]
        public void AddsAndUpdatesQueueTricklesAndOnlyCommittedOnesAreDeleted()
        {
            Addin.StartFresh();
            DataModel model = DataModelStore.GetDataModel();
            TrickleLogDBAdapter log = model.GetTrickleLogDBAdapter();
            // The sample data may already have queued entries, so the count at the start is
            // skipped before the new entries are compared.
            int before = log.GetUncommitted().Count;

            Project project = new Project("Home");
            model.AddProjectInDB(project);
            Context context = new Context("Phone");
            model.AddContextInDB(context);
            Task task = new Task("Call plumber");
            task.Project = project;
            task.AddContext(context, 1);
            model.AddNewTask(task);
            task.Name = "Call the plumber";
            model.UpdateTaskInDB(task, true);

            // UpdateTaskInDB(task, true) also renames the linked Outlook task item.
            Assert.Equal("Call the plumber", ((TaskItem)new ApplicationClass().GetNamespace("MAPI").GetItemFromID(task.EntryId)).Subject);

            List<TrickleUpdate> queued = log.GetUncommitted();
            Assert.Equal(new[] { "Project Add " + project.Id, "Context Add " + context.Id, "Task Add " + task.Id,
                "TaskContext Add " + task.TaskContexts[0].Id, "Task Update " + task.Id },
                queued.Skip(before).Select(t => t.ObjectType + " " + t.OperationType + " " + t.ObjectId).ToArray());

            // Only the entries queued before this test are marked committed. The five new ones
            // must outlive DeleteCommittedTrickles, with the same ids and in the same order.
            foreach (TrickleUpdate trickle in queued.Take(before))
            {
                log.MarkCommitted(trickle);
            }
            log.DeleteCommittedTrickles();
            Assert.Equal(5L, Convert.ToInt64(Scalar("select count(*) from Trickle_Log;")));
            Assert.Equal(queued.Skip(before).Select(t => t.Id), log.GetUncommitted().Select(t => t.Id));
        }
    }
}
