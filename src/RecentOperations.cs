using System.Collections.Generic;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Remembers the entry ids of the Outlook items the add-in itself has just created.
    /// </summary>
    public class RecentOperations
    {
        private List<string> m_newlyAdded = new List<string>();

        public void AddNewlyAdded(string entryId)
        {
            lock (m_newlyAdded)
            {
                m_newlyAdded.Add(entryId);
            }
        }
    }
}
