// Stand-in for Outlook's interop (Microsoft.Office.Interop.Outlook): what every item kind shares (EntryID, Parent, Save, Delete, Display).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Base of the stand-in's item classes (plain objects, not COM objects). An item belongs to
    /// its Parent folder from its creation and is filed there, with a new EntryID, by its first
    /// Save().
    /// </summary>
    public abstract class OutlookItem
    {
        private readonly MAPIFolder m_parent;
        private string m_entryId;
        private bool m_deleted = false;

        internal OutlookItem(MAPIFolder parent)
        {
            m_parent = parent;
        }

        /// <summary>Null until the first Save().</summary>
        public string EntryID
        {
            get { return m_entryId; }
        }

        /// <summary>The MAPIFolder the item belongs to.</summary>
        public object Parent
        {
            get { return m_parent; }
        }

        public void Save()
        {
            if (m_deleted)
            {
                throw new COMException("The item has been moved or deleted.", OutlookSession.E_NOT_FOUND);
            }
            if (m_entryId == null)
            {
                m_entryId = OutlookSession.NewEntryId();
                m_parent.FiledItems.Add(this);
            }
        }

        /// <summary>Removes the item from its folder; it is no longer found by id, Find or GetNext.</summary>
        public void Delete()
        {
            m_parent.FiledItems.Remove(this);
            m_deleted = true;
        }

        /// <summary>
        /// Records the item in OutlookSession.Displayed and prints one line. Modal, when given, must
        /// be a bool: like Outlook, any other argument is a type mismatch (DISP_E_TYPEMISMATCH).
        /// </summary>
        public void Display(object Modal = null)
        {
            if (Modal != null && !(Modal is bool) && !(Modal is System.Reflection.Missing))
            {
                throw new COMException("Type mismatch.", unchecked((int)0x80020005));
            }
            OutlookSession.Displayed.Add(this);
            Console.WriteLine("Outlook stand-in: displayed " + KindName + " " + DisplayName);
        }

        internal abstract string KindName { get; }

        internal abstract string DisplayName { get; }

        internal static OlDefaultFolders DefaultFolderOf(OlItemType itemType)
        {
            switch (itemType)
            {
                case OlItemType.olMailItem: return OlDefaultFolders.olFolderInbox;
                case OlItemType.olContactItem: return OlDefaultFolders.olFolderContacts;
                case OlItemType.olNoteItem: return OlDefaultFolders.olFolderNotes;
                case OlItemType.olTaskItem: return OlDefaultFolders.olFolderTasks;
                default: throw new COMException("The stand-in cannot create items of type " + itemType + ".");
            }
        }

        internal static OutlookItem Create(OlItemType itemType, MAPIFolder parent)
        {
            switch (itemType)
            {
                case OlItemType.olMailItem: return new MailItem(parent);
                case OlItemType.olContactItem: return new ContactItem(parent);
                case OlItemType.olNoteItem: return new NoteItem(parent);
                case OlItemType.olTaskItem: return new TaskItem(parent);
                default: throw new COMException("The stand-in cannot create items of type " + itemType + ".");
            }
        }
    }
}
