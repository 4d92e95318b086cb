/*
 * Exercises the add-in's Outlook item jobs, Word export, mail composing, browser links and grid
 * hover helpers against items created through the static Outlook application and saved before use.
 * Every test begins with Addin.StartFresh, so the data model, displayed-item list and error log
 * start from the seeded state. Filed and Contact create saved items. ShownBeforeRelease isolates
 * what one job displayed. Saved reads back and deletes the newest exported Word file. Results are
 * checked through OutlookSession.Displayed, the messages Dialogs.Run collects, the error log and
 * the data model, because several jobs end by throwing or logging rather than returning a value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Tests.Support;
using TasksAndProjectsOutlookAddin;
using Xunit;
using Task = TasksAndProjectsOutlookAddin.Task;
using VOS = TasksAndProjectsOutlookAddin.VOS;

namespace Tests
{
    /// <summary>
    /// The Outlook, Word and browser jobs, run on items filed in the Outlook stand-in. Under Mono the
    /// stand-in's items are not COM objects, so a job that ends in Marshal.ReleaseComObject throws
    /// ArgumentException there (or logs it where the job catches it): what it did before is asserted.
    /// </summary>
    public class OutlookJobsTests
    {
        /// <summary>
        /// Fetched anew on each access from the static application; used for default folders and
        /// lookups by entry id.
        /// </summary>
        private static NameSpace Mapi
        {
            get { return AddinModule.OutlookAppStatic.GetNamespace("MAPI"); }
        }

        /// <summary>
        /// Saving before returning gives the item an entry id, which the attachment jobs and
        /// lookups need. The cast fails at run time if type and T do not agree. The method is
        /// internal so PaneTests can file items too.
        /// </summary>
        internal static T Filed<T>(OlItemType type, Action<T> fill) where T : OutlookItem
        {
            T item = (T)AddinModule.OutlookAppStatic.CreateItem(type);
            fill(item);
            item.Save();
            return item;
        }

        /// <summary>
        /// Fills only the three names that the contact-attachment name searches compare, leaving
        /// every other field unset.
        /// </summary>
        private static ContactItem Contact(string first, string last, string company)
        {
            return Filed<ContactItem>(OlItemType.olContactItem, c => { c.FirstName = first; c.LastName = last; c.CompanyName = company; });
        }

        /// <summary>The items the job displayed, asserting it ended in the release's ArgumentException.</summary>
        private static List<object> ShownBeforeRelease(Action job)
        {
            // Displayed keeps growing across jobs, so the count before the job is skipped
            // afterwards: with 3 items shown earlier and 1 shown by this job, Skip(3) leaves just
            // that one.
            int before = OutlookSession.Displayed.Count;
            // Fails the test if the job returns normally or throws another type, so every caller
            // also asserts that the job reached its final step.
            Assert.Throws<ArgumentException>(job);
            return OutlookSession.Displayed.Skip(before).ToList();
        }

        /// <summary>
        /// Null when nothing has been displayed yet; used where the job returns normally and its
        /// last display is what matters.
        /// </summary>
        internal static object LastShown()
        {
            return OutlookSession.Displayed.LastOrDefault();
        }

        [Fact]
        public void ContactAttachmentsShowTheContactByEntryIdOrByName()
        {
            Addin.StartFresh();
            ContactItem full = Filed<ContactItem>(OlItemType.olContactItem, c =>
            {
                c.FirstName = "Ann"; c.LastName = "Lee"; c.CompanyName = "Acme"; c.Email1Address = "ann@acme.example";
                c.Email2Address = "ann@home.example"; c.HomeTelephoneNumber = "1"; c.MobileTelephoneNumber = "2"; c.BusinessTelephoneNumber = "3";
            });
            // ContactName joins the first and last names with a space, and the two emails and
            // three phones are copied field by field.
            TaskContactAttachment copy = TaskContactAttachment.createFromContact(full);
            Assert.Equal(new[] { full.EntryID, "Ann", "Lee", "Acme", "Ann Lee", "ann@acme.example", "ann@home.example", "1", "2", "3" },
                new[] { copy.EntryId, copy.FirstName, copy.LastName, copy.CompanyName, copy.ContactName, copy.EmailAddress, copy.EmailAddress2,
                    copy.PhoneNumberHome, copy.PhoneNumberMobile, copy.PhoneNumberWork });
            // The VOS variant is checked on a subset of the same fields.
            VOS.TaskContactAttachment vosCopy = VOS.TaskContactAttachment.createFromContact(full);
            Assert.Equal(new[] { full.EntryID, "Ann", "Acme", "ann@home.example", "3" },
                new[] { vosCopy.EntryId, vosCopy.FirstName, vosCopy.CompanyName, vosCopy.EmailAddress2, vosCopy.PhoneNumberWork });

            // By entry id: shown; the contact's release is caught and logged, the namespace's throws.
            Assert.Equal(new object[] { full }, ShownBeforeRelease(copy.DisplayContact));
            Assert.Equal(new object[] { full }, ShownBeforeRelease(vosCopy.DisplayContact));
            // The catch in the display path writes this line, so it must be present once the
            // contact has been shown.
            Assert.Contains("Error displaying contact", Logger.GetInstance().GetErrorLogContents());

            // No entry id: the starter task's contact, found by first, last and company name.
            ContactItem starter = Contact("Contact", "Name", "Example Inc.");
            // Single fails unless the fresh model holds exactly one contact task; its attachment
            // has no entry id, so the contact filed just above is matched by its three names.
            TaskContactAttachment linked = DataModelStore.GetDataModel().GetContactTasks().Single().ContactAttachment;
            Assert.Equal(new object[] { starter }, ShownBeforeRelease(linked.DisplayContact));
            // A successful name search stores the found contact's entry id in the attachment, so
            // later displays can go by id.
            Assert.Equal(starter.EntryID, linked.EntryId);

            // Then by first and last name only; of two matches the first is shown.
            ContactItem bob = Contact("Bob", "Ray", "Old Co");
            Contact("Bob", "Ray", "New Co");
            TaskContactAttachment moved = new TaskContactAttachment { FirstName = "Ann", LastName = "Lee", CompanyName = "Gone Co" };
            // The company matches no contact, so the search falls back to first and last name and
            // finds the first contact, then stores its id.
            Assert.Equal(new object[] { full }, ShownBeforeRelease(moved.DisplayContact));
            Assert.Equal(full.EntryID, moved.EntryId);
            VOS.TaskContactAttachment twice = new VOS.TaskContactAttachment { FirstName = "Bob", LastName = "Ray", CompanyName = "" };
            Assert.Equal(new object[] { bob }, ShownBeforeRelease(twice.DisplayContact));
            // The VOS variant also stores the entry id of the contact it showed.
            Assert.Equal(bob.EntryID, twice.EntryId);

            // None found: nothing shown, no entry id.
            TaskContactAttachment nobody = new TaskContactAttachment { FirstName = "No", LastName = "Body" };
            // Even with no match the job still ends in the ArgumentException, and EntryId stays
            // null.
            Assert.Empty(ShownBeforeRelease(nobody.DisplayContact));
            Assert.Null(nobody.EntryId);
            VOS.TaskContactAttachment vosNobody = new VOS.TaskContactAttachment { FirstName = "No", LastName = "Body" };
            Assert.Empty(ShownBeforeRelease(vosNobody.DisplayContact));

            // The contact was deleted and filed anew: the stale entry id gives way to a search by name.
            full.Delete();
            ContactItem refiled = Contact("Ann", "Lee", "Acme");
            // copy still holds the deleted contact's id; once that lookup fails, the name search
            // finds the refiled contact and replaces the stored id.
            Assert.Equal(new object[] { refiled }, ShownBeforeRelease(copy.DisplayContact));
            Assert.Equal(refiled.EntryID, copy.EntryId);
        }

        [Fact]
        public void NoteAttachmentsShowTheNoteByEntryIdOrByTitleAndSummary()
        {
            Addin.StartFresh();
            string subject = "Quarterly planning notes for the whole team, second draft";
            // The first body line becomes the subject-like title and the 200 'b' characters make
            // the summary long enough to be cut.
            NoteItem note = Filed<NoteItem>(OlItemType.olNoteItem, n => n.Body = subject + "\r\n" + new string('b', 200));
            // A second note that none of the searches below may match.
            Filed<NoteItem>(OlItemType.olNoteItem, n => n.Body = "Other note");

            TaskNoteAttachment link = TaskNoteAttachment.CreateFromNoteItem(note);
            // The first line is longer than 40 characters, so the title keeps the first 40 and
            // appends " ...".
            Assert.Equal(subject.Substring(0, 40) + " ...", link.Title);
            // The summary is cut to 154 characters for a body this long.
            Assert.Equal(154, link.Summary.Length);
            VOS.TaskNoteAttachment vosLink = VOS.TaskNoteAttachment.CreateFromNoteItem(note);

            Assert.Equal(new object[] { note }, ShownBeforeRelease(link.DisplayNote));
            Assert.Equal(new object[] { note }, ShownBeforeRelease(vosLink.DisplayNote));

            link.EntryId = null;
            // A null entry id makes the job search by title and summary and store the found note's
            // id.
            Assert.Equal(new object[] { note }, ShownBeforeRelease(link.DisplayNote));
            Assert.Equal(note.EntryID, link.EntryId);
            vosLink.EntryId = "";
            // An empty entry id is treated like null: the note is found by title and summary and
            // its id is stored.
            Assert.Equal(new object[] { note }, ShownBeforeRelease(vosLink.DisplayNote));
            Assert.Equal(note.EntryID, vosLink.EntryId);

            TaskNoteAttachment lost = new TaskNoteAttachment { Title = "Lost", Summary = "Lost" };
            Assert.Empty(ShownBeforeRelease(lost.DisplayNote));
            // Nothing matches either text, so nothing is shown and the id stays null.
            Assert.Null(lost.EntryId);

            // An entry id that is not a note's.
            lost.EntryId = Contact("A", "B", "").EntryID;
            // The id resolves to a contact, not a note, so the job shows the locate message and
            // still ends in the ArgumentException; Dialogs.Run returns the messages shown during
            // the call.
            Assert.Equal(new[] { "Unable to locate note." }, Dialogs.Run(() => Assert.Throws<ArgumentException>(lost.DisplayNote)));
        }

        [Fact]
        public void EmailAttachmentIsMadeFromTheMailAndShowsItAgain()
        {
            Addin.StartFresh();
            string body = "Hi,\r\n\r\n" + new string('x', 300);
            DateTime sent = new DateTime(2014, 10, 21, 10, 35, 11);
            MailItem mail = Filed<MailItem>(OlItemType.olMailItem, m => { m.Subject = "Plan"; m.SenderName = "Ann"; m.SentOn = sent; m.Body = body; });

            TaskEmailAttachment link = TaskEmailAttachment.CreateFromMailItem(mail);
            // StoreId comes from the parent folder's StoreID, and Timestamp is SentOn formatted
            // with DateTime.ToString in the current culture.
            Assert.Equal(new[] { ((MAPIFolder)mail.Parent).StoreID, mail.EntryID, "Plan", "Ann", sent.ToString() },
                new[] { link.StoreId, link.EntryId, link.Subject, link.FromName, link.Timestamp });
            // Each CRLF becomes a lone newline and the blank line is dropped, giving "Hi,\n" (4
            // characters) plus 193 'x' characters; "  ...." is then appended because text was cut.
            Assert.Equal("Hi,\n" + new string('x', 193) + "  ....", link.Summary);
            MailItem shortMail = Filed<MailItem>(OlItemType.olMailItem, m => m.Body = "Short\r\n\r\nmail");
            // A short body is not cut and gets no trailing dots, but its blank line is still
            // dropped.
            Assert.Equal("Short\nmail", TaskEmailAttachment.CreateFromMailItem(shortMail).Summary);

            // The mail is found again by its stored store id and entry id.
            Assert.Equal(new object[] { mail }, ShownBeforeRelease(link.FindAndDisplayEmailItem));

            mail.Delete();
            // With the mail deleted the job shows the message and returns normally, so no
            // Assert.Throws wraps it here.
            Assert.Equal(new[] { "Unable to locate email. Email may have been moved or deleted." }, Dialogs.Run(link.FindAndDisplayEmailItem));
        }

        [Fact]
        public void ImporterTakesInTheUntrackedOutlookTasksAndReportsProgress()
        {
            Addin.StartFresh();
            DataModel model = DataModelStore.GetDataModel();
            int starters = model.GetTasks().Count;
            // Each seeded task already has an item in the Outlook tasks folder, so the folder
            // starts with the same count.
            Assert.Equal(starters, Mapi.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items.Count);
            List<TaskItem> untracked = Enumerable.Range(0, 55)
                .Select(i => Filed<TaskItem>(OlItemType.olTaskItem, t => t.Subject = "Outlook task " + i)).ToList();
            // Both items below carry a serialized project block, at the start of the body and
            // after a first line; neither is imported.
            string block = VOS.DataModelParser.getProjectSyncXmlStr(new VOS.Project());
            Filed<TaskItem>(OlItemType.olTaskItem, t => { t.Subject = "Old project 1"; t.Body = block; });
            Filed<TaskItem>(OlItemType.olTaskItem, t => { t.Subject = "Old project 2"; t.Body = "Notes\r\n" + block; });
            // 55 untracked tasks plus the 2 project items make 57 new items in the folder.
            int total = starters + 57;

            OutlookTaskImporter importer = new OutlookTaskImporter();
            List<string> events = new List<string>();
            importer.TaskImportProgress += (processed, imported, all) => events.Add(processed + "/" + imported + "/" + all);
            importer.TaskImportComplete += () => events.Add("complete");
            Assert.Throws<ArgumentException>(() => importer.ImportOutlookTasks());

            // One report comes after 50 items processed, with 49 minus starters imported so far,
            // and one comes after all of them, with 55 imported; completion fires last, before the
            // closing ArgumentException.
            Assert.Equal(new[] { "50/" + (49 - starters) + "/" + total, total + "/55/" + total, "complete" }, events);
            Assert.Equal(55, importer.ImportedTasksCount);
            // Both the seeded tasks and the two project items count as already tracked.
            Assert.Equal(starters + 2, importer.TasksAlreadyInDramezoCount);
            // The ArgumentException from the final release does not set this flag.
            Assert.False(importer.EncounteredException);
            Assert.Equal(starters + 55, model.GetTasks().Count);
            // An imported task keeps its Outlook item's entry id and takes its subject as its
            // name.
            Assert.Equal("Outlook task 54", model.FindTaskByEntryId(untracked[54].EntryID).Name);
        }

        [Fact]
        public void NativeTaskMirrorFollowsAddUpdateAndDelete()
        {
            Addin.StartFresh();
            DataModel model = DataModelStore.GetDataModel();
            Task task = new Task("Call Ann");
            task.Note = "About the plan";
            model.AddNewTask(task);
            // AddNewTask creates the Outlook item and stores its entry id on the task; subject and
            // body come from name and note.
            TaskItem item = (TaskItem)Mapi.GetItemFromID(task.EntryId);
            Assert.Equal(new[] { "Call Ann", "About the plan" }, new[] { item.Subject, item.Body });
            // The newly-added list is private, so reflection reads it to check that the new entry
            // id was recorded.
            List<string> recent = (List<string>)typeof(RecentOperations)
                .GetField("m_newlyAdded", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(model.RecentOperations);
            Assert.Contains(task.EntryId, recent);

            task.Name = "Call Ann back";
            task.Completed = true;
            task.DueDate = new DateTime(2030, 5, 6);
            // Passing true pushes the change to Outlook; item is the object read earlier, so the
            // asserts below see the same item updated in place.
            model.UpdateTaskInDB(task, true);
            Assert.Equal("Call Ann back", item.Subject);
            Assert.True(item.Complete);
            Assert.Equal(new DateTime(2030, 5, 6), item.DueDate);

            Items tasks = Mapi.GetDefaultFolder(OlDefaultFolders.olFolderTasks).Items;
            int count = tasks.Count;
            TaskItemSynchronizer synchronizer = new TaskItemSynchronizer();
            Task unlinked = new Task("Not in Outlook");
            // A task with no Outlook item: update and delete must leave the folder count unchanged
            // and log no lookup error.
            synchronizer.UpdateNativeTask(unlinked);
            synchronizer.DeleteNativeTask(unlinked);
            Assert.Equal(count, tasks.Count);
            Assert.DoesNotContain("LoadFromEntryId", Logger.GetInstance().GetErrorLogContents());

            synchronizer.DeleteNativeTask(task);
            Assert.Equal(count - 1, tasks.Count);
            // After deletion the entry id no longer resolves, and the lookup throws COMException.
            Assert.Throws<COMException>(() => Mapi.GetItemFromID(task.EntryId));
        }

        [Fact]
        public void ExportToWordWritesHeaderNotesAndBulletedTasks()
        {
            Addin.StartFresh();
            Task done = new Task("Book room");
            done.Completed = true;
            List<Task> tasks = new List<Task> { new Task("Write agenda"), done, new Task("Send invites") };

            ExportUtil.ExportToWord("Meeting", "Friday 10:00", tasks, true);
            // Open tasks keep their list order; with true, completed tasks follow under a
            // "Completed Tasks" heading. Each task is written as "* " plus its name, and the file
            // ends with an empty line.
            Assert.Equal(new[] { "Meeting", "Friday 10:00", "* Write agenda", "* Send invites", "Completed Tasks", "* Book room", "" }, Saved());
            ExportUtil.ExportToWord("Meeting", null, tasks, false);
            // With false, completed tasks are left out, and a null note writes no line.
            Assert.Equal(new[] { "Meeting", "* Write agenda", "* Send invites", "" }, Saved());
        }

        /// <summary>
        /// The lines of the .docx the export saved in the temp folder (Mono reads TMPDIR once per
        /// process, so the temp folder cannot be moved for one test); the file is then removed.
        /// </summary>
        internal static string[] Saved()
        {
            // Picks the newest matching file by last write time; Last throws if the export wrote
            // none.
            string file = Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp.docx").OrderBy(File.GetLastWriteTimeUtc).Last();
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            return lines;
        }

        [Fact]
        public void EmailsAreComposedAndWebLinksOpenInTheDefaultBrowser()
        {
            Addin.StartFresh();
            Task done = new Task("Done already");
            done.Completed = true;
            DramezoUtil.delegateObject("For Bob", new Collection<Task> { new Task("Print slides"), done, new Task("Book room") });
            MailItem mail = (MailItem)LastShown();
            Assert.Equal("For Bob", mail.Subject);
            // The body opens with two newlines, then the subject and a colon, one tab-indented
            // line per open task, and a signature; the completed task is skipped.
            Assert.Equal(Environment.NewLine + Environment.NewLine + "For Bob:\r\n\tPrint slides\r\n\tBook room\r\n\r\n-----\r\nSent from the Dramezo Outlook Add-In\r\n", mail.Body);

            DramezoUtil.sendFeedbackEmail();
            mail = (MailItem)LastShown();
            Assert.Equal("feedback@tasks-addin.example", mail.To);
            // The feedback mail ends with the version line built from DataModel.VERSION.
            Assert.EndsWith("I am using Dramezo Outlook Add-In " + DataModel.VERSION, mail.Body);

            Logger.GetInstance().Error("Disk full");
            DramezoUtil.emailErrorLogToSupport();
            mail = (MailItem)LastShown();
            Assert.Equal("support@tasks-addin.example", mail.To);
            Assert.Contains("ERROR Disk full", mail.Body);
            // The support mail body is the whole error log, so a freshly logged error appears in
            // it.
            Assert.Equal(Logger.GetInstance().GetErrorLogContents(), mail.Body);

            // The returned value is later passed to VisitedUrls to read back the URLs the browser
            // was asked to open.
            string log = Addin.UseStandInBrowser();
            // The plus and at signs show the query escaping: "+" becomes %2b and "@" becomes %40
            // in the renew and account links, while buy and forgot-password take no email.
            DramezoApp.Instance.SyncProps.SyncUsername = "ann+b@example.com";

            DramezoUtil.OnBuyDramezo();
            DramezoUtil.OpenForgotPassword();
            DramezoUtil.OnRenewDramezoPro();
            DramezoUtil.OnManageSubscription();
            string[] expected =
            {
                "https://www.tasks-addin.example/gtdoutlook/buy.php",
                "https://sync.tasks-addin.example/user/forgotpassword",
                "https://www.tasks-addin.example/gtdoutlook/renew.php?email=ann%2bb%40example.com",
                "https://www.tasks-addin.example/my_account.php?email=ann%2bb%40example.com"
            };
            // The four browsers run at once, so their lines may come in any order.
            Assert.Equal(expected.OrderBy(u => u), Addin.VisitedUrls(log, expected.Length).OrderBy(u => u));

            // With no browser command registered the user is told, and the caller goes on.
            Registry.ClassesRoot.DeleteSubKeyTree("htmlfile");
            // Exactly one message is shown, and the call returns without throwing.
            Assert.Single(Dialogs.Run(DramezoUtil.OnBuyDramezo));
        }

        [Fact]
        public void DatesProductIdAndGridHover()
        {
            Addin.StartFresh();
            Assert.Equal(new DateTime(2014, 10, 21), DramezoUtil.ExtractDateFromString("2014/10/21"));
            Assert.Equal(new DateTime(2014, 10, 21), DramezoUtil.ExtractDateFromString("2014-10-21"));
            // Text that parses as neither date form gives DATE_NONE instead of throwing.
            Assert.Equal(DramezoUtil.DATE_NONE, DramezoUtil.ExtractDateFromString("soon"));
            // The product id is expected to be empty in this environment.
            Assert.Equal("", DramezoUtil.getWindowsProductId());

            DataGridView grid = new DataGridView();
            grid.Columns.Add(new DataGridViewTextBoxColumn());
            grid.Columns.Add(new DataGridViewImageColumn());
            grid.Columns.Add(new DataGridViewImageColumn());
            grid.Rows.Add("Task", null, null);
            Color highlight = Color.FromArgb(255, 231, 162);
            // The style objects are taken before hovering, so the asserts require the handlers to
            // change these same cell styles.
            DataGridViewCellStyle star = grid.Rows[0].Cells[1].Style;
            DataGridViewCellStyle button = grid.Rows[0].Cells[2].Style;

            DramezoUtil.gridView_ImageButton_CellMouseEnter(grid, new DataGridViewCellEventArgs(1, 0));
            DramezoUtil.gridView_ImageButton_CellMouseEnter(grid, new DataGridViewCellEventArgs(0, 0));
            // Entering the first image column or the text column changes no colour and no cursor;
            // only column 2 reacts.
            Assert.NotEqual(highlight, star.BackColor);
            Assert.NotEqual(highlight, grid.Rows[0].Cells[0].Style.BackColor);
            Assert.NotEqual(Cursors.Hand, grid.Cursor);

            DramezoUtil.gridView_ImageButton_CellMouseEnter(grid, new DataGridViewCellEventArgs(2, 0));
            // Both the back colour and the selection back colour take the highlight, so the cell
            // looks the same whether or not it is selected.
            Assert.Equal(new[] { highlight, highlight }, new[] { button.BackColor, button.SelectionBackColor });
            Assert.Equal(Cursors.Hand, grid.Cursor);

            DramezoUtil.gridView_ImageButton_CellMouseLeave(grid, new DataGridViewCellEventArgs(2, 0));
            // Leaving restores the back colour to the grid background and the selection colour to
            // the grid default, not to earlier values.
            Assert.Equal(new[] { grid.BackgroundColor, grid.DefaultCellStyle.SelectionBackColor }, new[] { button.BackColor, button.SelectionBackColor });
            Assert.Equal(Cursors.Arrow, grid.Cursor);
        }
    }
}
