/*
 * Mirrors Task objects into native Outlook task items by creating, updating or deleting them. The
 * MAPI namespace is taken in the constructor. The Tasks folder and its Items collection are loaded
 * either up front in bulk-add mode or on the first AddNativeTask call. A Task is linked to its
 * Outlook item by entry id: AddNativeTask stores the id on the Task, and the update and delete
 * paths use it to look the item up. Disposing through IDisposable releases the COM objects the
 * class holds.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;

namespace TasksAndProjectsOutlookAddin {
    class TaskItemSynchronizer : IDisposable {
        private Outlook.NameSpace m_ns;
        private Outlook.MAPIFolder m_tasksFolder;
        private Outlook.Items m_taskItems;
        private bool m_isInitialized = false;
        private bool m_taskItemsLoaded = false;
        
        public TaskItemSynchronizer() : this(false) {
        }

        /// <param name="bulkAddMode">If true, the associated MAPIFolder 
        /// and Items objects will be pre-loaded (better if adding items in bulk)</param>
        public TaskItemSynchronizer(bool bulkAddMode) {
            // The namespace is always obtained, because LoadFromEntryId needs it even when the
            // folder items are never loaded.
            m_ns = AddinModule.OutlookAppStatic.GetNamespace("MAPI");

            if(bulkAddMode) {
                LoadTaskItems();
            }

        }

        private void LoadTaskItems() {

            m_tasksFolder = m_ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderTasks);
            m_taskItems = m_tasksFolder.Items;
            m_taskItemsLoaded = true;
        }


        /// <summary>
        /// Adds a new native Task item
        /// </summary>
        /// <param name="task"></param>
        public void AddNativeTask(Task task) {
            try {
                // Only adding needs the Items collection, so updating and deleting never trigger
                // this load.
                if(!m_taskItemsLoaded) {
                    LoadTaskItems();
                }

                Outlook.TaskItem outlookTask = this.CreateItem(task.Name);
                using(TaskItemWrapper wrapper = new TaskItemWrapper(outlookTask)) {
                    wrapper.UpdateFromTask(task);
                    // The entry id read from the saved item is stored on the Task, and later
                    // UpdateNativeTask and DeleteNativeTask calls depend on it.
                    task.EntryId = wrapper.EntryId;
                }

            } catch(Exception ex) {
                DramezoLog.getInstance().logError("TaskItemSynchronizer.AddNativeTask error: ", ex);
            }
        }


        /// <summary>
        /// Updates the associated native Task item.
        /// </summary>
        /// <param name="task"></param>
        public void UpdateNativeTask(Task task) {
            // A Task without an entry id has no linked Outlook item, so there is nothing to
            // update.
            if(string.IsNullOrEmpty(task.EntryId)) {
                return;
            }

            try {
                Outlook.TaskItem outlookTask = this.LoadFromEntryId(task.EntryId);
                if(outlookTask != null) {
                    TaskItemWrapper wrapper = new TaskItemWrapper(outlookTask);
                    wrapper.UpdateFromTask(task);
                    
                    wrapper.Dispose();
                }
            }catch(Exception ex) {
                DramezoLog.getInstance().logError("TaskItemSynchronizer.UpdateNativeTask(): error updating native task", ex);
            }

        }

        /// <summary>
        /// Deletes the associated native Task item.
        /// </summary>
        /// <param name="task"></param>
        public void DeleteNativeTask(Task task) {
            if(string.IsNullOrEmpty(task.EntryId)) {
                return;
            }

            try {
                Outlook.TaskItem outlookTask = this.LoadFromEntryId(task.EntryId);
                if(outlookTask != null) {
                    TaskItemWrapper wrapper = new TaskItemWrapper(outlookTask);
                    wrapper.Delete();
                }
            } catch(Exception ex) {
                DramezoLog.getInstance().logError("TaskItemSynchronizer.DeleteNativeTask(): error deleting native task", ex);
            }

        }


        private Outlook.TaskItem CreateItem(String subject) {

            // Create the task item 
            Outlook.TaskItem item = (Outlook.TaskItem)m_taskItems.Add(System.Reflection.Missing.Value);

            item.Subject = subject;
            // The item is saved before its EntryID is read, because Outlook assigns an entry id
            // only when an item is first saved.
            item.Save();

            DataModelStore.GetDataModel().RecentOperations.AddNewlyAdded(item.EntryID);
            
            return item;
        }
        /// <summary>
        /// Gets a native Outlook TaskItem object by its entry ID. 
        /// </summary>
        /// <param name="entryId"></param>
        /// <returns></returns>
        public Outlook.TaskItem LoadFromEntryId(string entryId) {
            try {
                // The lookup is limited to the store that holds the Tasks folder. An item that is
                // not a TaskItem gives null through the cast, and so does any lookup failure,
                // which is logged.
                return m_ns.GetItemFromID(entryId, AddinModule.TasksFolderStoreID) as Outlook.TaskItem;
            } catch(Exception ex) {
                DramezoLog.getInstance().logError("LoadFromEntryId failed: could not load TaskItem from entryId " + entryId, ex);
                return null;
            }
        }

        /// <summary>
        /// Releases the objects in reverse order of acquisition and sets each field to null, so a
        /// second call does nothing.
        /// </summary>
        void IDisposable.Dispose() {
            try {
                if(m_taskItems != null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_taskItems);
                    m_taskItems = null;
                }
                if(m_tasksFolder != null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_tasksFolder);
                    m_tasksFolder = null;
                }
                if(m_ns != null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ns);
                    m_ns = null;
                }
            } catch(Exception ex) {
                DramezoLog.getInstance().logError("TaskItemSynchronizer.Dispose() error", ex);
            }
        }


    }
}
