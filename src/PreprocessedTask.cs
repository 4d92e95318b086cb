/*
 * Holds a task's placement and scheduling details, read partly from an Outlook task item and
 * partly set by callers: project and context ids, several sort orders, a date, an attachment,
 * status, reminder, contexts and next-action settings. Construction wraps the item through the
 * base class and takes a one-time copy of its status and reminder. Every other field starts at a
 * default and is assigned afterwards through plain properties with no checks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin
{
    public class PreprocessedTask : AbstractTaskBasedObject
    {
        /// <summary>
        /// Nullable and null until assigned, which leaves the task with no project or context id.
        /// </summary>
        private long? _projectId;
        private long? _contextId;
        /// <summary>
        /// The order fields default to 0 and are stored as given; nothing here keeps them unique or
        /// contiguous.
        /// </summary>
        private int _projectOrder;
        private int _contextOrder;
        private int _taskOrder;
        private int _dateOrder;
        /// <summary>
        /// Null until a caller assigns one.
        /// </summary>
        private ITaskAttachment _taskAttachment;
        /// <summary>
        /// Starts at Task.DATE_NONE rather than DateTime's default, so an unset date compares equal
        /// to that marker.
        /// </summary>
        private DateTime _taskDate = Task.DATE_NONE;
        private TaskStatus _status;
        private DateTime _reminder;
        /// <summary>
        /// Starts as an empty list, but the setter replaces the reference, so it can become null or
        /// be the same list object the caller holds.
        /// </summary>
        private List<TaskContext> taskContexts = new List<TaskContext>();
        private bool _isNextAction;
        private int _nextActionOrder;

        /// <summary>
        /// The base constructor runs first and creates the wrapper, so TaskWrapper is ready here;
        /// status and reminder are copied once, and later changes to the Outlook item do not flow
        /// back into them.
        /// </summary>
        public PreprocessedTask(TaskItem taskItem, long id) : base(taskItem, id)
        {
            Status = TaskWrapper.Status;
            Reminder = TaskWrapper.Reminder;
        }

        public long? ContextId
        {
            get
            {
                return _contextId;
            }

            set
            {
                _contextId = value;
            }
        }

        public long? ProjectId
        {
            get
            {
                return _projectId;
            }

            set
            {
                _projectId = value;
            }
        }

        public int ProjectOrder
        {
            get
            {
                return _projectOrder;
            }

            set
            {
                _projectOrder = value;
            }
        }

        public int ContextOrder
        {
            get
            {
                return _contextOrder;
            }

            set
            {
                _contextOrder = value;
            }
        }

        public int TaskOrder
        {
            get
            {
                return _taskOrder;
            }

            set
            {
                _taskOrder = value;
            }
        }

        public int DateOrder
        {
            get
            {
                return _dateOrder;
            }

            set
            {
                _dateOrder = value;
            }
        }

        public DateTime TaskDate
        {
            get
            {
                return _taskDate;
            }

            set
            {
                _taskDate = value;
            }
        }

        public ITaskAttachment Attachment
        {
            get
            {
                return _taskAttachment;
            }

            set
            {
                _taskAttachment = value;
            }
        }

        public TaskStatus Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
            }
        }

        public DateTime Reminder
        {
            get
            {
                return _reminder;
            }

            set
            {
                _reminder = value;
            }
        }

        public List<TaskContext> TaskContexts
        {
            get { return taskContexts; }
            set { taskContexts = value; }
        }

        public bool IsNextAction
        {
            get
            {
                return _isNextAction;
            }

            set
            {
                _isNextAction = value;
            }
        }

        public int NextActionOrder
        {
            get
            {
                return _nextActionOrder;
            }

            set
            {
                _nextActionOrder = value;
            }
        }
    }
}
