using System;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Wraps an Outlook TaskItem. The item can be released while the wrapper is kept, and loaded
    /// again from its entry id: the properties load it when it is not live.
    /// </summary>
    public class TaskItemWrapper : IDisposable
    {
        private Outlook.TaskItem m_taskItem;
        private string m_entryId;

        public TaskItemWrapper(Outlook.TaskItem item)
        {
            m_taskItem = item;
            m_entryId = item.EntryID;
        }

        /// <summary>
        /// The live item, loaded first when it has been released.
        /// </summary>
        public Outlook.TaskItem TaskItem
        {
            get
            {
                if (!IsLive())
                {
                    LoadTaskItem();
                }
                return m_taskItem;
            }
        }

        /// <summary>
        /// Read from the live item, since an item gets its entry id only when it is first saved.
        /// </summary>
        public string EntryId
        {
            get
            {
                if (IsLive())
                {
                    m_entryId = m_taskItem.EntryID;
                }
                return m_entryId;
            }
        }

        public string Name
        {
            get { return TaskItem.Subject; }
            set { TaskItem.Subject = value; }
        }

        public string Body
        {
            get { return TaskItem.Body; }
            set { TaskItem.Body = value; }
        }

        public TaskStatus Status
        {
            get { return TaskItem.Complete ? TaskStatus.Completed : TaskStatus.NotCompleted; }
        }

        /// <summary>
        /// Task.DATE_NONE when the item has no reminder set.
        /// </summary>
        public DateTime Reminder
        {
            get { return TaskItem.ReminderSet ? TaskItem.ReminderTime : Task.DATE_NONE; }
        }

        public bool IsLive()
        {
            return m_taskItem != null;
        }

        /// <summary>
        /// Loads the item again by its entry id from the Tasks folder's store.
        /// </summary>
        public void LoadTaskItem()
        {
            Outlook.NameSpace ns = AddinModule.OutlookAppStatic.GetNamespace("MAPI");
            m_taskItem = (Outlook.TaskItem)ns.GetItemFromID(m_entryId, AddinModule.TasksFolderStoreID);
        }

        /// <summary>
        /// Lets go of the item, keeping its entry id so it can be loaded again.
        /// </summary>
        public void ReleaseTaskItem()
        {
            if (IsLive())
            {
                m_entryId = m_taskItem.EntryID;
                // Only a real COM object has a reference count to release.
                if (Marshal.IsComObject(m_taskItem))
                {
                    Marshal.ReleaseComObject(m_taskItem);
                }
                m_taskItem = null;
            }
        }

        public void Delete()
        {
            TaskItem.Delete();
            ReleaseTaskItem();
        }

        /// <summary>
        /// Writes the task's name, note, completion, date and reminder into the item and saves it.
        /// </summary>
        public void UpdateFromTask(Task t)
        {
            Outlook.TaskItem item = TaskItem;
            item.Subject = t.Name ?? "";
            item.Body = t.Note ?? "";
            item.Complete = t.Completed;
            item.DueDate = t.DueDate;
            item.ReminderSet = t.HasReminder();
            if (t.HasReminder())
            {
                item.ReminderTime = t.Reminder;
            }
            item.Save();
            m_entryId = item.EntryID;
        }

        public void Dispose()
        {
            ReleaseTaskItem();
        }
    }
}
