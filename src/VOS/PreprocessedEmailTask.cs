/*
 * Carries email-derived details for a task alongside what the base class keeps, as plain get/set
 * properties over private fields with no checks. The constructor only hands the Outlook task item
 * and id to the base, so callers fill these properties afterwards.
 */
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin.VOS
{
    public class PreprocessedEmailTask : PreprocessedTask
    {
        private bool _createdOnBlackBerry = false;
        private string _entryId = "";
        private string _fromEmail = "";
        private string _fromName = "";
        private string _subject = "";
        private string _timestamp = "";
        private string _summary = "";
        /// <summary>
        /// Null, unlike the empty-string defaults above, marks that no message id has been assigned
        /// yet.
        /// </summary>
        private int? _messageId = null;

        public PreprocessedEmailTask(Outlook.TaskItem taskItem, long id)
            : base(taskItem, id)
        {
        }

        public string EntryId
        {
            get { return _entryId; }
            set { _entryId = value; }
        }

        public string FromEmail
        {
            get { return _fromEmail; }
            set { _fromEmail = value; }
        }

        public string FromName
        {
            get { return _fromName; }
            set { _fromName = value; }
        }

        public string Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        public string Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }

        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        public int? MessageId
        {
            get { return _messageId; }
            set { _messageId = value; }
        }

        /// <summary>
        /// Defaults to false, and the setter stores whatever a caller assigns without any other
        /// effect.
        /// </summary>
        public bool CreatedOnBlackBerry
        {
            get { return _createdOnBlackBerry; }
            set { _createdOnBlackBerry = value; }
        }
    }
}
