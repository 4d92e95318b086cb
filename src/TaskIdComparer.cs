using System.Collections.Generic;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Orders tasks by their local database id, oldest first.
    /// </summary>
    class TaskIdComparer : IComparer<Task>
    {
        public int Compare(Task x, Task y)
        {
            return x.Id.CompareTo(y.Id);
        }
    }
}
