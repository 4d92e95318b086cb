using System;
using System.Collections.Generic;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// A task of the data model. Its project, contexts and attachments are linked as objects once
    /// loaded; RawProjectId holds the project's id as read from the database until then. A task
    /// with no date has DueDate DATE_NONE, and one with no reminder has Reminder DATE_NONE.
    /// </summary>
    public class Task : DramezoObject
    {
        public static readonly DateTime DATE_NONE = DramezoUtil.DATE_NONE;

        /// <summary>
        /// Literal separators, so the stored text does not depend on the culture's date and time
        /// separators. ExtractTaskDateFromString and ExtractReminderTimeFromString read them back.
        /// </summary>
        public const string TASK_DATE_FORMAT = "yyyy'/'MM'/'dd";
        public const string TASK_REMINDER_FORMAT = "HH':'mm";

        private string m_name = "";
        private string m_note;
        private string m_entryId;
        private TaskStatus m_status = TaskStatus.NotCompleted;
        private int m_rawProjectId;
        private Project m_project;
        private int m_projectOrder;
        private bool m_isNextAction;
        private int m_nextActionsOrder;
        private DateTime m_dueDate = DATE_NONE;
        private int m_dateOrder;
        private DateTime m_reminder = DATE_NONE;
        private int m_taskOrder;
        private TaskContactAttachment m_contactAttachment;
        private TaskEmailAttachment m_emailAttachment;
        private List<TaskContext> m_taskContexts = new List<TaskContext>();
        private DataModel m_orderProvider;

        public Task()
        {
        }

        public Task(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Note
        {
            get { return m_note; }
            set { m_note = value; }
        }

        /// <summary>
        /// The EntryID of the Outlook task item that mirrors this task; null or empty when there is
        /// none.
        /// </summary>
        public string EntryId
        {
            get { return m_entryId; }
            set { m_entryId = value; }
        }

        public TaskStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public bool Completed
        {
            get { return m_status == TaskStatus.Completed; }
            set { m_status = value ? TaskStatus.Completed : TaskStatus.NotCompleted; }
        }

        public int RawProjectId
        {
            get { return m_rawProjectId; }
            set { m_rawProjectId = value; }
        }

        public Project Project
        {
            get { return m_project; }
            set { m_project = value; }
        }

        public int ProjectOrder
        {
            get { return m_projectOrder; }
            set { m_projectOrder = value; }
        }

        public bool IsNextAction
        {
            get { return m_isNextAction; }
            set { m_isNextAction = value; }
        }

        public int NextActionsOrder
        {
            get { return m_nextActionsOrder; }
            set { m_nextActionsOrder = value; }
        }

        public DateTime DueDate
        {
            get { return m_dueDate; }
            set { m_dueDate = value; }
        }

        public int DateOrder
        {
            get { return m_dateOrder; }
            set { m_dateOrder = value; }
        }

        /// <summary>
        /// The reminder's date and time; its date is the due date.
        /// </summary>
        public DateTime Reminder
        {
            get { return m_reminder; }
            set { m_reminder = value; }
        }

        /// <summary>
        /// The position in the In-Basket; 0 means none has been taken yet.
        /// </summary>
        public int TaskOrder
        {
            get { return m_taskOrder; }
            set { m_taskOrder = value; }
        }

        public TaskContactAttachment ContactAttachment
        {
            get { return m_contactAttachment; }
            set { m_contactAttachment = value; }
        }

        public TaskEmailAttachment EmailAttachment
        {
            get { return m_emailAttachment; }
            set { m_emailAttachment = value; }
        }

        public List<TaskContext> TaskContexts
        {
            get { return m_taskContexts; }
        }

        /// <summary>
        /// What the UI shows and edits as the completed check box.
        /// </summary>
        public virtual bool DisplayCompleted
        {
            get { return Completed; }
            set { Completed = value; }
        }

        /// <summary>
        /// The model that hands out the next free orders: the one set, else the shared one from
        /// DataModelStore, taken when first needed.
        /// </summary>
        protected DataModel _orderProvider
        {
            get
            {
                if (m_orderProvider == null)
                {
                    m_orderProvider = DataModelStore.GetDataModel();
                }
                return m_orderProvider;
            }
            set { m_orderProvider = value; }
        }

        public void AddContext(Context context, int contextOrder)
        {
            m_taskContexts.Add(new TaskContext(this, context, contextOrder));
        }

        public bool isDayTask()
        {
            return m_dueDate != DATE_NONE;
        }

        public bool HasReminder()
        {
            return m_reminder != DATE_NONE;
        }

        public bool isAssignedToProject()
        {
            return m_project != null;
        }

        /// <summary>
        /// Moves the task to another day, or off the days with DATE_NONE. On a new day it takes the
        /// next free position of that day, and a reminder keeps its time of day on the new date. A
        /// task taken off the days loses its reminder. The same day changes nothing.
        /// </summary>
        public virtual void updateTaskDate(DateTime taskDate)
        {
            if (taskDate.Date == m_dueDate.Date)
            {
                return;
            }

            if (taskDate == DATE_NONE)
            {
                m_dateOrder = 0;
                m_reminder = DATE_NONE;
            }
            else
            {
                m_dateOrder = _orderProvider.GetNextAvailableDateOrder(taskDate);
                if (HasReminder())
                {
                    m_reminder = taskDate.Date + m_reminder.TimeOfDay;
                }
            }
            m_dueDate = taskDate;
        }

        /// <summary>
        /// Moves the task to another project, or out of any project with null. In a new project it
        /// takes the next free position there. The same project changes nothing.
        /// </summary>
        internal virtual void UpdateProject(Project project)
        {
            if (project == m_project)
            {
                return;
            }

            m_projectOrder = project == null ? 0 : _orderProvider.GetNextAvailableProjectOrder(project);
            m_rawProjectId = project == null ? 0 : project.Id;
            m_project = project;
        }

        /// <summary>
        /// Copies every field of the other task, ids included, except the order provider. The
        /// context links are copied into a list of this task's own.
        /// </summary>
        protected void updateFromTask(Task other)
        {
            _id = other._id;
            _globalId = other._globalId;
            m_name = other.m_name;
            m_note = other.m_note;
            m_entryId = other.m_entryId;
            m_status = other.m_status;
            m_rawProjectId = other.m_rawProjectId;
            m_project = other.m_project;
            m_projectOrder = other.m_projectOrder;
            m_isNextAction = other.m_isNextAction;
            m_nextActionsOrder = other.m_nextActionsOrder;
            m_dueDate = other.m_dueDate;
            m_dateOrder = other.m_dateOrder;
            m_reminder = other.m_reminder;
            m_taskOrder = other.m_taskOrder;
            m_contactAttachment = other.m_contactAttachment;
            m_emailAttachment = other.m_emailAttachment;
            m_taskContexts = new List<TaskContext>(other.m_taskContexts);
        }

        /// <summary>
        /// Reads a date written with TASK_DATE_FORMAT, through DramezoUtil.ExtractDateFromString,
        /// which reads the digits in the current culture's calendar as string.Format wrote them.
        /// Returns DATE_NONE when the text is not a date.
        /// </summary>
        public static DateTime ExtractTaskDateFromString(string dateStr)
        {
            return DramezoUtil.ExtractDateFromString(dateStr);
        }

        /// <summary>
        /// Reads a time written with TASK_REMINDER_FORMAT and returns that time of day on the due
        /// date, e.g. "09:30" and 2015/03/02 give 2015/03/02 09:30. Returns DATE_NONE when the text
        /// is not a time.
        /// </summary>
        public static DateTime ExtractReminderTimeFromString(string reminderStr, DateTime dueDate)
        {
            if (reminderStr == null)
            {
                return DATE_NONE;
            }

            string[] parts = reminderStr.Split(':');
            int hours;
            int minutes;
            if (parts.Length != 2
                || !Int32.TryParse(parts[0], out hours) || hours < 0 || hours > 23
                || !Int32.TryParse(parts[1], out minutes) || minutes < 0 || minutes > 59)
            {
                return DATE_NONE;
            }

            return dueDate.Date + new TimeSpan(hours, minutes, 0);
        }
    }
}
