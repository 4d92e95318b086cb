/*
 * Wraps one Outlook task item behind an id, a name, a note and a dirty flag, as the shared base
 * for task-backed objects. The constructor that takes an item builds a TaskItemWrapper and copies
 * its name, while the id-only constructor leaves the wrapper null. BeginEdit and EndEdit load and
 * release the wrapped item around edits, and Delete and Dispose pass through to the wrapper. The
 * dirty flag changes only through explicit setDirty and clearDirty calls.
 */
using System;
using TasksAndProjectsOutlookAddin;
using System.ComponentModel;
using Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin
{
    public abstract class AbstractTaskBasedObject : IDisposable
    {
        /// <summary>
        /// Null when the object is built through the id-only constructor; EntryID and Dispose test
        /// for null before using it.
        /// </summary>
        protected TaskItemWrapper _taskWrapper;
        protected long _id;
        private bool dirty;
        
        private string _note = "";
        protected string _name = "";

        protected AbstractTaskBasedObject(long id)
        {
            this._id = id;
        }

        protected AbstractTaskBasedObject(TaskItem item, long id)
        {
            _id = id;
            _taskWrapper = new TaskItemWrapper(item);
            // The wrapper must be assigned before this call, because LoadFromWrapper reads the
            // name from TaskWrapper rather than from its item argument.
            LoadFromWrapper(item);
        }

        protected void LoadFromWrapper(TaskItem item)
        {
            this._name = TaskWrapper.Name;
        }

        [Browsable(false)]
        public long Id
        {
            get
            {
                return _id;
            }
        }

        virtual public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                this._name = value;
            }
        }
        
        [Browsable(false)]
        public string Note
        {
            get
            {
                return _note;
            }

            set
            {
                this._note = value;
            }
        }

        [Browsable(false)]
        public TaskItem OutlookTask
        {
            get {
                return _taskWrapper.TaskItem;
            }
        }

        public TaskItemWrapper TaskWrapper
        {
            get
            {
                return _taskWrapper;
            }
        }

        public string EntryID
        {
            get
            {
                if (TaskWrapper == null)
                {
                    return null;
                }
                return TaskWrapper.EntryId;
            }
        }

        /// <summary>
        /// Loads the underlying item only when the wrapper is not already live, so a second call
        /// does not reload it; EndEdit likewise releases it only if it is live.
        /// </summary>
        public void BeginEdit()
        {
            if (!TaskWrapper.IsLive())
            {
                TaskWrapper.LoadTaskItem();
            }
        }

        public void EndEdit()
        {
            if (TaskWrapper.IsLive())
            {
                TaskWrapper.ReleaseTaskItem();
            }
        }

        public void Delete()
        {
            try
            {
                this._taskWrapper.Delete();
            }
            catch (System.Exception)
            {
                //Eating these exceptions because there are a couple cases where the TaskItem.Delete()
                //method throws a System.Exception that appears to be harmless. For example, when a recurring
                //task in Outlook is deleted and the follow-on recurring instance was just created.
                DramezoLog.getInstance().logDebug("Exception while deleting task. Recovered successfully.");
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Disposing only reaches the wrapper; an object built without one has nothing to release
        /// here.
        /// </summary>
        public void Dispose()
        {
            if (_taskWrapper != null)
            {
                _taskWrapper.Dispose();
            }
        }

        /// <summary>
        /// The flag starts false and no setter in this class changes it; callers mark and clear it
        /// themselves with setDirty and clearDirty.
        /// </summary>
        public bool isDirty()
        {
            return dirty;
        }

        public void clearDirty()
        {
            dirty = false;
        }

        public void setDirty()
        {
            dirty = true;
        }
    }
}
