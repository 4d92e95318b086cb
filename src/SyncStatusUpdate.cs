using System;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// One step of a sync, as reported to the listeners of SyncController.SyncStatusChanged.
    /// </summary>
    class SyncStatusUpdate
    {
        public static readonly int STATUS_STARTED = 1;
        public static readonly int STATUS_COMPLETED = 2;
        public static readonly int STATUS_CONNECTION_ERROR = -1;
        public static readonly int STATUS_ERROR = -2;

        private int m_syncStage;

        public SyncStatusUpdate(int syncStage)
        {
            m_syncStage = syncStage;
        }

        public int SyncStage
        {
            get { return m_syncStage; }
            set { m_syncStage = value; }
        }
    }
}
