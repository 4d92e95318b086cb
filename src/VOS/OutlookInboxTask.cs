/*
 * Task built from an Outlook TaskItem that is given a task order from the DataModel when its
 * project, date or completed display first changes. Each override calls insertTaskOrder before the
 * base member, so an order of 0 is replaced by the next available order first. A nonzero order
 * stays as it is.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin.VOS
{
    public class OutlookInboxTask : Task
    {
        private bool _addedToModel = false;
        private DataModel _dataModel;

        /// <summary>
        /// The base gets 0 and the same DataModel. The DataModel is also kept in _dataModel, and
        /// Completed starts from the Outlook item's Complete flag.
        /// </summary>
        public OutlookInboxTask(Outlook.TaskItem taskItem, DataModel orderProvider)
            : base(0, taskItem, orderProvider)
        {
            _dataModel = orderProvider;
            Completed = taskItem.Complete;
        }

        public override void Save()
        {
        }

        public override void updateProject(Project prj)
        {
            insertTaskOrder();
            base.updateProject(prj);
        }

        public override void updateTaskDate(DateTime taskDate)
        {
            insertTaskOrder();
            base.updateTaskDate(taskDate);
        }

        public override bool DisplayCompleted
        {
            get
            {
                return base.DisplayCompleted;
            }
            set
            {
                insertTaskOrder();
                base.DisplayCompleted = value;
            }
        }

        private void insertTaskOrder()
        {
            if (base.TaskOrder == 0)
            {
                base.TaskOrder = _orderProvider.GetNextAvailableTaskOrder();
            }
        }

        public void copyFromAnother(OutlookInboxTask otherTask)
        {
            base.updateFromTask(otherTask);
        }

    }
}
