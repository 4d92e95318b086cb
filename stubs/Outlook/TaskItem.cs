// Stand-in for Outlook's interop (Microsoft.Office.Interop.Outlook): a task item.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Text properties start as "" (as Outlook's do). Complete and Status stay in step; DueDate and
    /// ReminderTime start as 4501-01-01, Outlook's "none".
    /// </summary>
    public class TaskItem : OutlookItem
    {
        private string m_subject = "";
        private string m_body = "";
        private OlTaskStatus m_status = OlTaskStatus.olTaskNotStarted;
        private DateTime m_dueDate = new DateTime(4501, 1, 1);
        private bool m_reminderSet = false;
        private DateTime m_reminderTime = new DateTime(4501, 1, 1);

        internal TaskItem(MAPIFolder parent) : base(parent)
        {
        }

        public string Subject
        {
            get { return m_subject; }
            set { m_subject = value; }
        }

        public string Body
        {
            get { return m_body; }
            set { m_body = value; }
        }

        /// <summary>True exactly when Status is olTaskComplete; clearing it makes the task not started.</summary>
        public bool Complete
        {
            get { return m_status == OlTaskStatus.olTaskComplete; }
            set
            {
                if (value)
                {
                    m_status = OlTaskStatus.olTaskComplete;
                }
                else if (m_status == OlTaskStatus.olTaskComplete)
                {
                    m_status = OlTaskStatus.olTaskNotStarted;
                }
            }
        }

        public OlTaskStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public DateTime DueDate
        {
            get { return m_dueDate; }
            set { m_dueDate = value; }
        }

        public bool ReminderSet
        {
            get { return m_reminderSet; }
            set { m_reminderSet = value; }
        }

        public DateTime ReminderTime
        {
            get { return m_reminderTime; }
            set { m_reminderTime = value; }
        }

        internal override string KindName
        {
            get { return "task"; }
        }

        internal override string DisplayName
        {
            get { return m_subject; }
        }
    }
}
