// Stand-in for Outlook's interop (Microsoft.Office.Interop.Outlook): NameSpace and MAPIFolder over the in-memory session.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class NameSpace
    {
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return OutlookSession.GetDefaultFolder(FolderType);
        }

        /// <summary>
        /// The saved item with this entry id. The store id may be null, Missing or the session's
        /// StoreID; any other store id, or an unknown entry id, throws COMException as Outlook does.
        /// </summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            if (EntryIDStore != null && !(EntryIDStore is Missing) && !OutlookSession.STORE_ID.Equals(EntryIDStore as string))
            {
                throw new COMException("The store " + EntryIDStore + " is not available.", OutlookSession.E_NOT_FOUND);
            }
            OutlookItem item = string.IsNullOrEmpty(EntryIDItem) ? null : OutlookSession.FindItem(EntryIDItem);
            if (item == null)
            {
                throw new COMException("The operation failed. An object could not be found.", OutlookSession.E_NOT_FOUND);
            }
            return item;
        }
    }

    public class MAPIFolder
    {
        private readonly string m_name;
        private readonly OlItemType m_itemType;
        private readonly List<OutlookItem> m_filedItems = new List<OutlookItem>();

        internal MAPIFolder(string name, OlItemType itemType)
        {
            m_name = name;
            m_itemType = itemType;
        }

        public string Name
        {
            get { return m_name; }
        }

        public string StoreID
        {
            get { return OutlookSession.STORE_ID; }
        }

        /// <summary>A new Items object each time, with its own GetFirst/GetNext and Find/FindNext position.</summary>
        public Items Items
        {
            get { return new Items(this); }
        }

        internal OlItemType ItemType
        {
            get { return m_itemType; }
        }

        /// <summary>The saved items of the folder, in the order they were first saved.</summary>
        internal List<OutlookItem> FiledItems
        {
            get { return m_filedItems; }
        }
    }
}
