// Stand-in for Outlook's interop (Microsoft.Office.Interop.Outlook): the in-memory mailbox (one store, four default folders) shared by the process.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The process-wide session every ApplicationClass works on. It is not thread-safe: callers
    /// that share it (tests) must not use it from several threads at once.
    /// </summary>
    public static class OutlookSession
    {
        /// <summary>Hex of "Stand-inStore"; the same for every session.</summary>
        internal const string STORE_ID = "000000005374616E642D696E53746F7265";

        /// <summary>HRESULT Outlook reports for an item it cannot find (MAPI_E_NOT_FOUND).</summary>
        internal const int E_NOT_FOUND = unchecked((int)0x8004010F);

        private static readonly List<object> s_displayed = new List<object>();
        private static Dictionary<OlDefaultFolders, MAPIFolder> s_folders;
        // Never reset, so an entry id from an earlier session is unknown to a later one.
        private static long s_lastEntryId = 0;

        static OutlookSession()
        {
            Reset();
        }

        /// <summary>The items shown through Display(), oldest first.</summary>
        public static List<object> Displayed
        {
            get { return s_displayed; }
        }

        /// <summary>
        /// Starts a fresh, empty session: new empty folders and no displayed items. Items of the
        /// previous session stay in its own folders and are not found any more.
        /// </summary>
        public static void Reset()
        {
            s_displayed.Clear();
            s_folders = new Dictionary<OlDefaultFolders, MAPIFolder>();
            s_folders[OlDefaultFolders.olFolderInbox] = new MAPIFolder("Inbox", OlItemType.olMailItem);
            s_folders[OlDefaultFolders.olFolderContacts] = new MAPIFolder("Contacts", OlItemType.olContactItem);
            s_folders[OlDefaultFolders.olFolderNotes] = new MAPIFolder("Notes", OlItemType.olNoteItem);
            s_folders[OlDefaultFolders.olFolderTasks] = new MAPIFolder("Tasks", OlItemType.olTaskItem);
        }

        internal static MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
        {
            MAPIFolder folder;
            if (!s_folders.TryGetValue(folderType, out folder))
            {
                throw new COMException("The folder " + folderType + " does not exist in the stand-in.", E_NOT_FOUND);
            }
            return folder;
        }

        internal static string NewEntryId()
        {
            s_lastEntryId++;
            return "00000000" + s_lastEntryId.ToString("X16");
        }

        /// <summary>The saved item with this entry id in any folder of the current session, or null.</summary>
        internal static OutlookItem FindItem(string entryId)
        {
            foreach (MAPIFolder folder in s_folders.Values)
            {
                foreach (OutlookItem item in folder.FiledItems)
                {
                    if (item.EntryID == entryId)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
    }
}
