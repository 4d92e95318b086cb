// Stand-in for Outlook's interop (Microsoft.Office.Interop.Outlook): the enumerations the add-in uses.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Outlook's own values, but only four of its item types.
    /// </summary>
    public enum OlItemType
    {
        olMailItem = 0,
        olContactItem = 2,
        olTaskItem = 3,
        olNoteItem = 5
    }

    public enum OlDefaultFolders
    {
        olFolderInbox = 6,
        olFolderContacts = 10,
        olFolderNotes = 12,
        olFolderTasks = 13
    }

    public enum OlTaskStatus
    {
        olTaskNotStarted = 0,
        olTaskInProgress = 1,
        olTaskComplete = 2,
        olTaskWaiting = 3,
        olTaskDeferred = 4
    }
}
