using System;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// The "proper" upgrade of the data model from the version found in the database to the
    /// current one, which DramezoApp runs before its own inline upgrades.
    /// </summary>
    class DataModelUpgrader
    {
        private DataModel m_dataModel;

        public DataModelUpgrader(DataModel dataModel)
        {
            m_dataModel = dataModel;
        }

        /// <summary>
        /// No step is defined here: every upgrade known so far (the free trial restart, the day
        /// task resave, the attachment orders, the subscription model, the sync log clean-up) is
        /// written inline in DramezoApp, and nothing asks this one for more.
        /// </summary>
        public void Upgrade(string previousVersion, string currentVersion)
        {
        }
    }
}
