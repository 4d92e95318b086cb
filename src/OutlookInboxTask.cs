/*
 * Task subclass that makes sure it has a task order before its project, task date or completed
 * display changes. Each override first calls insertTaskOrder and only then the base member, so the
 * base update always sees the assigned order. A nonzero existing order is kept.
 */
using System;

namespace TasksAndProjectsOutlookAddin
{
    public class OutlookInboxTask : Task
    {
        private bool _addedToModel;
        private DataModel _dataModel;

        public OutlookInboxTask()
        {
        }

        internal override void UpdateProject(Project prj)
        {
            insertTaskOrder();
            base.UpdateProject(prj);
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
            // Zero means no order has been given yet; any other value, even a negative one, is
            // left as it is.
            if (TaskOrder == 0)
            {
                TaskOrder = _orderProvider.GetNextAvailableTaskOrder();
            }
        }

        public void copyFromAnother(OutlookInboxTask otherTask)
        {
            base.updateFromTask(otherTask);
        }
    }
}
