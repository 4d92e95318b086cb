/*
 * Base for value objects backed by an Outlook task: keeps an id, a name and a note, and optionally
 * a TaskItemWrapper around the Outlook TaskItem. Objects built from a TaskItem take their name
 * from the wrapper. Objects built from an id alone have no wrapper, so EntryID returns null and
 * members that reach the wrapper need one. BeginEdit loads the wrapped item when it is not live
 * and EndEdit releases it. The dirty flag changes only through setDirty and clearDirty.
 */
using System;
using System.ComponentModel;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin.VOS
{
    public abstract class AbstractTaskBasedObject : IDisposable
    {
        /// <summary>
        /// Holds the Outlook TaskItem wrapper
        /// Use BeginEdit() to load the TaskItem
        /// </summary>
        protected TaskItemWrapper _taskWrapper;

        protected long _id;

        private bool dirty;

        private string _note = "";
        protected string _name = "";

        protected AbstractTaskBasedObject(long id)
        {
            _id = id;
        }

        protected AbstractTaskBasedObject(Outlook.TaskItem item, long id)
        {            
            _id = id;
            _taskWrapper = new TaskItemWrapper(item);
            // The wrapper must exist before LoadFromWrapper runs, because it reads the name
            // through TaskWrapper rather than from the item argument.
            LoadFromWrapper(item);
        }

        protected void LoadFromWrapper(Outlook.TaskItem item)
        {
            _name = TaskWrapper.Name;
        }

        [Browsable(false)]
        public long Id
        {
            get { return _id; }
        }

        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Browsable(false)]
        public string Note
        {
            get { return _note; }
            set { _note = value; }
        }

        [Browsable(false)]
        public Outlook.TaskItem OutlookTask
        {
            get { return _taskWrapper.TaskItem; }
        }

        public TaskItemWrapper TaskWrapper
        {
            get { return _taskWrapper; }
        }

        public string EntryID
        {
            get 
            {
                if (TaskWrapper == null)
                    return null;

                return TaskWrapper.EntryId;
            }            
        }

        public void BeginEdit()
        {
            // The live check makes repeated calls do nothing: a second BeginEdit leaves an already
            // loaded item as it is.
            if (!TaskWrapper.IsLive()) TaskWrapper.LoadTaskItem();
        }

        public void EndEdit()
        {
            if (TaskWrapper.IsLive()) TaskWrapper.ReleaseTaskItem();
        }


        public void Delete()
        {
            // Any exception from the wrapper's delete is logged at debug level and swallowed
            // instead of reaching the caller.
            try
            {
                _taskWrapper.Delete();
            }
            catch (Exception)
            {
                DramezoLog.getInstance().logDebug("Exception while deleting task. Recovered successfully.");
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public void Dispose()
        {
            if (_taskWrapper != null)
                _taskWrapper.Dispose();
        }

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
