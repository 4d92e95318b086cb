/*
 * Holds a reference to an Outlook email linked to a task. It keeps the store and entry IDs that
 * locate the message, plus the sender, subject, sent time and a shortened body, so these can be
 * shown without reopening the mail. CreateFromMailItem builds one from a live MailItem.
 * FindMailItem later resolves the saved IDs back to a MailItem, and FindAndDisplayEmailItem opens
 * it for the user or reports that it can't be found. The IDs must be set before either lookup,
 * since both depend on them.
 */
using System;
using TasksAndProjectsOutlookAddin.VOS;

using System.Runtime.InteropServices;
using System.Windows.Forms;

using Outlook = Microsoft.Office.Interop.Outlook;
using System.Reflection;

namespace TasksAndProjectsOutlookAddin
{
    public class TaskEmailAttachment : DramezoObject, ITaskAttachment {

        private string _storeId = "";
        private string _entryId = "";
        private string _fromEmail = "";
        private string _fromName = "";
        private string _subject = "";
        private string _timestamp = "";
        private string _summary="";
        private int? _messageId = null;
        private int _order;
        private int _rawTaskId;
        private int _rawTaskGlobalId;
        private Task _task;

        /// <summary>
        /// Length cap for Summary before the ellipsis is added; it is used only in
        /// CreateFromMailItem.
        /// </summary>
        private static int MAX_SUMMARY_LENGTH = 200;

        public TaskEmailAttachment() {
            
        }

        /// <summary>
        /// Takes the pair FindMailItem needs: the message's entry ID and the ID of the store
        /// holding it.
        /// </summary>
        public TaskEmailAttachment(string storeId, string entryId) {
            this.StoreId = storeId;
            this.EntryId = entryId;
        }

        /// <summary>
        /// Returns null for a null item. The store ID comes from the item's parent folder, cast to
        /// MAPIFolder. Timestamp is SentOn formatted by DateTime.ToString with the current culture.
        /// </summary>
        public static TaskEmailAttachment CreateFromMailItem(Outlook.MailItem mailItem) {
            if (mailItem == null){
                return null;
            }
            Outlook.MAPIFolder mailboxFolder = (Outlook.MAPIFolder)mailItem.Parent;
            TaskEmailAttachment emailAttachment = new TaskEmailAttachment(mailboxFolder.StoreID, mailItem.EntryID);
            emailAttachment.Subject = mailItem.Subject;
            emailAttachment.FromName = mailItem.SenderName;
            emailAttachment.Timestamp = mailItem.SentOn.ToString();

            emailAttachment.Summary = "";
            // Example: a 250-character body keeps its first 200 characters and gets "  ...."
            // appended. A 150-character body is kept whole with no suffix. A null body leaves
            // Summary empty.
            if (mailItem.Body!= null){
                emailAttachment.Summary = mailItem.Body;
                if (emailAttachment.Summary.Length > MAX_SUMMARY_LENGTH)
                {
                    emailAttachment.Summary = emailAttachment.Summary.Substring(0, MAX_SUMMARY_LENGTH);
                }
            }
            if (mailItem.Body != null && mailItem.Body.Length > MAX_SUMMARY_LENGTH)
            {
                emailAttachment.Summary += "  ....";
            }

            // Collapsing blank lines runs after the cut, so the final Summary can be shorter than
            // 200 characters plus the suffix.
            emailAttachment.Summary = emailAttachment.Summary.Replace("\r\n\r\n", "\n");

            return emailAttachment;
        }

        public string StoreId {
            get { return _storeId; }
            set { _storeId = value; }
        }

        public string EntryId {
            get { return _entryId; }
            set { _entryId = value; }
        }

        public string FromEmail {
            get { return _fromEmail; }
            set { _fromEmail = value; }
        }

        public string Timestamp {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        public string Summary {
            get { return _summary; }
            set { _summary = value; }
        }

        public string Subject {
            get { return _subject; }
            set { _subject = value; }
        }

        public string FromName {
            get { return _fromName; }
            set { _fromName = value; }
        }

        public int? MessageId {
            get { return _messageId; }
            set { _messageId = value; }
        }

        public int Order {
            get { return _order; }
            set { _order = value; }
        }

        public int RawTaskId {
            get { return _rawTaskId; }
            set { _rawTaskId = value; }
        }

        public int RawTaskGlobalId {
            get { return _rawTaskGlobalId; }
            set { _rawTaskGlobalId = value; }
        }

        public Task AttachmentTask {
            get { return _task; }
            set { _task = value; }
        }

        private bool _createdOnBlackBerry = false;
        public bool CreatedOnBlackBerry {
            get { return _createdOnBlackBerry; }
            set { _createdOnBlackBerry = value; }
        }

        /// <summary>
        /// Tries the entry ID alone first, then again with the saved store ID as a second chance,
        /// and swallows exceptions from each lookup. Returns null if neither lookup finds the item
        /// or the item is not a MailItem; the caller must release any object it returns.
        /// </summary>
        public Outlook.MailItem FindMailItem() {
            Outlook.NameSpace session = AddinModule.OutlookAppStatic.GetNamespace("MAPI");
            Outlook.MailItem mailItem = null;

            try
            {
                mailItem = session.GetItemFromID(this.EntryId, Type.Missing) as Outlook.MailItem;
            }
            catch
            {
                mailItem = null;
            }

            if (mailItem == null)
            {
                try
                {
                    mailItem = session.GetItemFromID(this.EntryId, this.StoreId) as Outlook.MailItem;
                }
                catch
                {
                    mailItem = null;
                }
            }
            
            return mailItem;
        }

        public void FindAndDisplayEmailItem() {
            Outlook.MailItem mailItem = FindMailItem();
            if (mailItem == null){
                // A null here covers both a missing item and an item that is no longer a mail
                // message.
                MessageBox.Show("Unable to locate email. Email may have been moved or deleted.");                
                return;
            }
            try
            {
                // Display(false) opens the item without blocking; the finally releases the COM
                // reference even if Display throws.
                mailItem.Display(false);
            }
            finally
            {
                Marshal.ReleaseComObject(mailItem);
            }
        }
        
    }
}
