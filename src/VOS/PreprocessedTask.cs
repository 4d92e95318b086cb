/*
 * Holds a task read from an Outlook TaskItem, together with values used for listing it: project
 * and context IDs, several sort positions, a date, an attachment and its contexts. Status and
 * Reminder are read from TaskWrapper once, in the constructor. Callers fill in everything else
 * through the setters.
 */
using System;
using System.Collections.Generic;
using TasksAndProjectsOutlookAddin.VOS;

namespace TasksAndProjectsOutlookAddin.VOS
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    /*
     * PreprocessedTask - a task that is partially processed to enhance reading speed.
     * 
     */
    public class PreprocessedTask : AbstractTaskBasedObject
    {
        /// <summary>
        /// Null means no project or context has been set.
        /// </summary>
        private long? _projectId = null;
        private long? _contextId = null;
        /// <summary>
        /// Each sort position stays at 0 until a caller assigns it.
        /// </summary>
        private int _projectOrder;
        private int _contextOrder;
        private int _taskOrder;
        private int _dateOrder;
        private ITaskAttachment _taskAttachment;
        /// <summary>
        /// Starts at Task.DATE_NONE rather than DateTime's default, so an unset date equals that
        /// constant.
        /// </summary>
        private DateTime _taskDate = Task.DATE_NONE;
        private TaskStatus _status;
        private DateTime _reminder;
        /// <summary>
        /// Starts empty; the TaskContexts setter can replace it, including with null.
        /// </summary>
        private List<TaskContext> taskContexts = new List<TaskContext>();

        private Boolean _isNextAction = false;
        private int _nextActionOrder;

        /// <summary>
        /// Status and Reminder are stored once here from TaskWrapper. After construction they
        /// return these stored values until set again, not live values from the item.
        /// </summary>
        public PreprocessedTask(Outlook.TaskItem taskItem, long id)
            : base(taskItem, id)
        {
            this.Status = TaskWrapper.Status;
            this.Reminder = TaskWrapper.Reminder;            
        }

        public long? ContextId
        {
            get { return _contextId; }
            set { _contextId = value; }
        }

        public long? ProjectId
        {
            get { return _projectId; }
            set { _projectId = value; }
        }

        public int ProjectOrder
        {
            get { return _projectOrder; }
            set { _projectOrder = value; }
        }

        public int ContextOrder
        {
            get { return _contextOrder; }
            set { _contextOrder = value; }
        }

        public int TaskOrder
        {
            get { return _taskOrder; }
            set { _taskOrder = value; }
        }

        public int DateOrder
        {
            get { return _dateOrder; }
            set { _dateOrder = value; }
        }

        public DateTime TaskDate
        {
            get { return _taskDate; }
            set { _taskDate = value; }
        }

        public ITaskAttachment Attachment
        {
            get { return _taskAttachment; }
            set { _taskAttachment = value; }
        }

        public TaskStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public DateTime Reminder
        {
            get { return _reminder; }
            set { _reminder = value; }
        }

        public List<TaskContext> TaskContexts
        {
            get { return taskContexts; }
            set { taskContexts = value; }
        }

        /// <summary>
        /// False until a caller sets it; NextActionOrder likewise defaults to 0.
        /// </summary>
        public Boolean IsNextAction
        {
            get { return _isNextAction; }
            set { _isNextAction = value; }
        }

        public int NextActionOrder
        {
            get { return _nextActionOrder; }
            set { _nextActionOrder = value; }
        }
    }
}
