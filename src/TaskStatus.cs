using System;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Whether a task is done. There are only the two shared instances, so they can be compared by
    /// reference; getValue gives the number stored in the database.
    /// </summary>
    public class TaskStatus
    {
        public static readonly TaskStatus NotCompleted = new TaskStatus(0);
        public static readonly TaskStatus Completed = new TaskStatus(1);

        private int m_value;

        private TaskStatus(int value)
        {
            m_value = value;
        }

        public int getValue()
        {
            return m_value;
        }

        /// <summary>
        /// 1 gives Completed; any other value gives NotCompleted.
        /// </summary>
        public static TaskStatus getCompleteOptionFromValue(int value)
        {
            return value == Completed.m_value ? Completed : NotCompleted;
        }
    }
}
