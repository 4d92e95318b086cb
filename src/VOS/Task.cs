using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin.VOS
{
    /// <summary>
    /// Old-model task kept in an Outlook task item. Changing its project, date or completion saves
    /// it to the item through Save.
    /// </summary>
    public class Task : AbstractTaskBasedObject
    {
        public static readonly DateTime DATE_NONE = DramezoUtil.DATE_NONE;

        private bool _completed;
        private int _taskOrder;
        private DateTime _taskDate;
        private Project _project;
        /// <summary>
        /// The model that hands out the next free orders.
        /// </summary>
        protected DataModel _orderProvider;

        /// <summary>
        /// Takes the due date from the item, so a save keeps the date the item already has.
        /// </summary>
        public Task(long id, Outlook.TaskItem item, DataModel orderProvider)
            : base(item, id)
        {
            _orderProvider = orderProvider;
            _taskDate = item.DueDate;
        }

        public bool Completed
        {
            get { return _completed; }
            set { _completed = value; }
        }

        /// <summary>
        /// What the UI edits as the completed check box; a change is saved.
        /// </summary>
        public virtual bool DisplayCompleted
        {
            get { return Completed; }
            set
            {
                Completed = value;
                Save();
            }
        }

        /// <summary>
        /// The position in the In-Basket; 0 means none has been taken yet.
        /// </summary>
        public int TaskOrder
        {
            get { return _taskOrder; }
            set { _taskOrder = value; }
        }

        /// <summary>
        /// Writes the name, completion and date into the Outlook item and saves it.
        /// </summary>
        public virtual void Save()
        {
            BeginEdit();
            Outlook.TaskItem item = OutlookTask;
            item.Subject = Name;
            item.Complete = Completed;
            item.DueDate = _taskDate;
            item.Save();
            EndEdit();
        }

        public virtual void updateProject(Project prj)
        {
            _project = prj;
            Save();
        }

        public virtual void updateTaskDate(DateTime taskDate)
        {
            _taskDate = taskDate;
            Save();
        }

        /// <summary>
        /// Copies the other task's name, note, completion, order, date and project; the Outlook
        /// item and id stay this task's own.
        /// </summary>
        protected void updateFromTask(Task other)
        {
            Name = other.Name;
            Note = other.Note;
            _completed = other._completed;
            _taskOrder = other._taskOrder;
            _taskDate = other._taskDate;
            _project = other._project;
        }
    }
}
