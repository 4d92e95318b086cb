/*
 * Imports tasks from Outlook's default Tasks folder into the data model and skips items that are
 * already tracked. ImportOutlookTasks resets the counters and walks the folder with GetFirst and
 * GetNext. Each TaskItem is either counted as already present or handed to the data model's
 * NewOutlookTaskAdded. Event subscribers get a progress call every 50 processed items, a final
 * progress call with the folder total, and then a completion call. An exception on a single item
 * is logged and sets EncounteredException without stopping the walk.
 */
using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Runtime.CompilerServices;
using TasksAndProjectsOutlookAddin.VOS;

namespace TasksAndProjectsOutlookAddin {
    class OutlookTaskImporter {


        public delegate void TaskImportProgressDelegate(int tasksProcessed, int imported, int totalTasks);
        public delegate void TaskImportCompleteDelegate();

        private TaskImportProgressDelegate m_taskImportProgress;
        private TaskImportCompleteDelegate m_taskImportComplete;

        public void ImportOutlookTasks() {
            Outlook.NameSpace ns = AddinModule.OutlookAppStatic.GetNamespace("MAPI");
            Outlook.MAPIFolder tasksFolder = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderTasks);
            Outlook.Items outlookTasks = tasksFolder.Items;

            tasksProcessed = 0;
            tasksImported = 0;
            tasksInDramezo = 0;
            // The total is read once from the folder before the walk, and the final progress call
            // reports it in place of the running count.
            totalTasks = outlookTasks.Count;

            object item = outlookTasks.GetFirst();
            while(item != null) {
                //add task to dramezo if not already added
                try {
                    // Every item counts as processed, including items that are not TaskItems.
                    // Example: with 120 items, progress fires at 50 and 100, then once more at the
                    // end with 120 as both the processed count and the total.
                    tasksProcessed++;

                    if(tasksProcessed % TASK_PROGRESS_REPORT_INCREMENT == 0) {
                        ReportImportProgress(tasksProcessed, tasksImported, totalTasks);
                    }

                    Outlook.TaskItem task = item as Outlook.TaskItem;
                    if(task != null) {
                        string entryId = task.EntryID;

                        DataModel dataModel = DataModelStore.GetDataModel();

                        string body = task.Body;
                        // Items whose body carries the "BEGIN _dramezo_" marker are counted as
                        // already tracked and are never imported again.
                        if(!string.IsNullOrEmpty(body) && body.Contains("BEGIN _dramezo_")) {
                            tasksInDramezo++;
                        } else {

                            // A task whose entry id the data model already knows is counted as
                            // present, so running the import again does not add duplicates.
                            Task existingTask = dataModel.FindTaskByEntryId(entryId);
                            if(existingTask == null) {
                                tasksImported++;
                                dataModel.NewOutlookTaskAdded(task);
                            } else {
                                tasksInDramezo++;
                            }
                        }
                    }
                } catch(Exception ex) {
                    // The flag is only set here and is not cleared at the start of a run; a caller
                    // that reuses the importer must reset it through the setter.
                    this.m_encounteredException = true;
                    Logger.GetInstance().Error(this.GetType().Name, "Exception while importing Outlook tasks to Dramezo", ex);
                }

                item = outlookTasks.GetNext();
            }

            ReportImportProgress(totalTasks, tasksImported, totalTasks);
            ReportImportComplete();

            // The COM objects are released after the completion event, in the reverse of the order
            // they were obtained.
            if(outlookTasks != null) {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookTasks);
            }

            if(tasksFolder != null) {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(tasksFolder);
            }

            if(ns != null) {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ns);
            }
        }

        /// <summary>
        /// Invokes only when at least one handler is subscribed; handlers run on the thread that
        /// called ImportOutlookTasks.
        /// </summary>
        private void ReportImportProgress(int tasksProcessed, int tasksImported, int totalTasks) {
            if(m_taskImportProgress != null) {
                m_taskImportProgress.Invoke(tasksProcessed, tasksImported, totalTasks);
            }
        }

        private void ReportImportComplete() {
            if(m_taskImportComplete != null) {
                m_taskImportComplete.Invoke();
            }
        }
        #region public properties and events
        public event TaskImportProgressDelegate TaskImportProgress {
            // The synchronized accessors lock on the instance, so concurrent subscribe and
            // unsubscribe calls cannot lose a combined delegate.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add {
                m_taskImportProgress = (TaskImportProgressDelegate)Delegate.Combine(m_taskImportProgress, value);
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove {
                m_taskImportProgress = (TaskImportProgressDelegate)Delegate.Remove(m_taskImportProgress, value);
            }
        }

        public event TaskImportCompleteDelegate TaskImportComplete {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add {
                m_taskImportComplete = (TaskImportCompleteDelegate)Delegate.Combine(m_taskImportComplete, value);
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove {
                m_taskImportComplete = (TaskImportCompleteDelegate)Delegate.Remove(m_taskImportComplete, value);
            }
        }
        public bool EncounteredException {
            get {
                return m_encounteredException;
            }
            set {
                m_encounteredException = value;
            }
        }

        private int TASK_PROGRESS_REPORT_INCREMENT = 50;

        public int ImportedTasksCount {
            get {
                return tasksImported;
            }
        }

        /// <summary>
        /// Returns the folder item count captured at the start of the run, not the running
        /// tasksProcessed counter.
        /// </summary>
        public int ProcessedTasksCount {
            get {
                return totalTasks;
            }
        }

        public int TasksAlreadyInDramezoCount {
            get {
                return tasksInDramezo;
            }
        }
        #endregion

        #region private members
        private bool m_encounteredException = false;
        private int tasksProcessed = 0;
        private int tasksImported = 0;
        private int tasksInDramezo = 0;
        private int totalTasks = 0;

        #endregion
    }
}
