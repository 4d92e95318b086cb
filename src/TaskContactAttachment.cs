/*
 * Keeps a copy of an Outlook contact's names, email addresses and phone numbers attached to a
 * task, and opens the matching Outlook contact on request. createFromContact copies those fields
 * from a ContactItem. DisplayContact opens the contact by its stored EntryId, or searches the
 * default Contacts folder by name when the id is empty. An id found by searching is written back
 * through ContactAttachmentsDBAdapter, and a stored id that Outlook rejects is dropped and
 * replaced by a search.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;
using System.Data.SqlServerCe;
using AddinExpress.MSO;
using AddinExpress.OL;

namespace TasksAndProjectsOutlookAddin
{
    public class TaskContactAttachment : DramezoObject, ITaskAttachment
    {
        private string _entryId;
        private string _uuid;
        private string _firstName;
        private string _lastName;
        private string _companyName;
        private string _contactName;
        private string _emailAddress;
        private string _emailAddress2;
        private string _phoneNumberWork;
        private string _phoneNumberMobile;
        private string _phoneNumberHome;
        private int _order;
        private int _rawTaskId;
        private int _rawTaskGlobalId;
        /// <summary>
        /// Back-reference to the task; in the data model's own code, the task holds this object as
        /// its ContactAttachment.
        /// </summary>
        private Task _task;


        public TaskContactAttachment()
        {
        }

        /// <summary>
        /// Returns null for a null item. UUID, Order and the task link are not set here, so they
        /// keep their defaults of null, 0 and null.
        /// </summary>
        public static TaskContactAttachment createFromContact(Outlook.ContactItem contactItem)
        {
            if (contactItem==null) { return null; }
            TaskContactAttachment t = new TaskContactAttachment();
            t.EntryId=contactItem.EntryID;
            t.FirstName=contactItem.FirstName;
            t.LastName=contactItem.LastName;
            t.CompanyName=contactItem.CompanyName;
            t.EmailAddress=contactItem.Email1Address;
            t.EmailAddress2=contactItem.Email2Address;
            t.PhoneNumberHome=contactItem.HomeTelephoneNumber;
            t.PhoneNumberMobile=contactItem.MobileTelephoneNumber;
            t.PhoneNumberWork=contactItem.BusinessTelephoneNumber;
            // The backing field is assigned directly here, which has the same effect as going
            // through the ContactName setter.
            t._contactName = contactItem.FullName;
            return t;
        }

        public Task AttachmentTask
        {
            get { return _task;  }
            set { _task = value; }
        }

        public int RawTaskId
        {
            get { return _rawTaskId; }
            set { _rawTaskId = value; }

        }

        public int RawTaskGlobalId
        {
            get { return _rawTaskGlobalId; }
            set { _rawTaskGlobalId = value; }

        }

        public string EntryId
        {
            get { return _entryId; }
            set { _entryId = value; }
        }

        public string UUID
        {
            get { return _uuid; }
            set { _uuid = value; }
        }

        public string FirstName
        {
            get { return _firstName ; }
            set { _firstName= value; }
        }

        public string LastName
        {
            get { return _lastName ; }
            set { _lastName= value; }
        }

        public string CompanyName
        {
            get { return _companyName ; }
            set { _companyName= value; }
        }

        public string ContactName
        {
            get { return _contactName; }
            set { _contactName = value; }
        }

        public string EmailAddress
        {
            get { return _emailAddress ; }
            set { _emailAddress= value; }
        }

        public string EmailAddress2
        {
            get { return _emailAddress2  ; }
            set { _emailAddress2 = value; }
        }

        public string PhoneNumberWork
        {
            get { return _phoneNumberWork ; }
            set { _phoneNumberWork = value; }
        }

        public string PhoneNumberMobile
        {
            get { return _phoneNumberMobile ; }
            set { _phoneNumberMobile = value; }
        }

        public string PhoneNumberHome
        {
            get { return _phoneNumberHome ; }
            set { _phoneNumberHome = value; }
        }

        public int Order
        {
            get { return _order ; }
            set { _order= value; }
        }


        /// <summary>
        /// Opens the contact in an Outlook window. With no EntryId, it searches by name and then
        /// saves the outcome. With an EntryId, it opens that item directly and falls back to the
        /// search if Outlook rejects the id.
        /// </summary>
        public void DisplayContact()
        {
            if (String.IsNullOrEmpty(EntryId))
            {
                //try by first and last name
                Outlook.NameSpace outlookNameSpace = AddinModule.OutlookAppStatic.GetNamespace("MAPI");
                Outlook.MAPIFolder folder = outlookNameSpace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);

                Outlook.Items results = folder.Items;
                Object item = null;
                // First pass: first, last and company name must all match, and each value goes
                // through EscapeFilterValue before it is quoted into the Find filter. For example,
                // the sample contact (Contact, Name, Example Inc.) matches only a contact that
                // also has that exact company.
                item = results.Find("[FirstName]=\"" + VOS.TaskContactAttachment.EscapeFilterValue(this.FirstName) + "\" and [LastName]=\"" + VOS.TaskContactAttachment.EscapeFilterValue(this.LastName) + "\" and [CompanyName]=\"" + VOS.TaskContactAttachment.EscapeFilterValue(this.CompanyName) + "\"");

                Outlook.ContactItem contactItem = null;
                bool found = false;
                // Find and FindNext can return items that are not contacts; those are skipped and
                // the loop moves on to the next match.
                while (item != null)
                {
                    if (item is Outlook.ContactItem)
                    {
                        found = true;
                        contactItem = (Outlook.ContactItem)item;
                        EntryId = contactItem.EntryID;
                        contactItem.Display();
                        Marshal.ReleaseComObject(contactItem);
                        // A further match after the displayed one makes the result ambiguous, so
                        // the recorded EntryId is cleared: the first contact is still shown but is
                        // not remembered.
                        item = results.FindNext();
                        if (item != null)
                        {
                            MessageBox.Show("Multiple contacts found that match this task's contact.");
                            EntryId = null;
                        }
                        break;
                    }
                    item = results.FindNext();
                }

                //try finding by name
                if (!found)
                {
                    // The second pass drops the company name. It runs only if the first pass found
                    // nothing and at least one name part is non-empty, so a contact whose company
                    // differs in Outlook can still be found.
                    if (!String.IsNullOrEmpty(this.FirstName) || !String.IsNullOrEmpty(this.LastName))
                    {
                        item = results.Find("[FirstName]=\"" + VOS.TaskContactAttachment.EscapeFilterValue(this.FirstName) + "\" and [LastName]=\"" + VOS.TaskContactAttachment.EscapeFilterValue(this.LastName) + "\"");
                        while (item != null)
                        {
                            if (item is Outlook.ContactItem)
                            {
                                found = true;
                                contactItem = (Outlook.ContactItem)item;
                                EntryId = contactItem.EntryID;
                                contactItem.Display();
                                Marshal.ReleaseComObject(contactItem);
                                item = results.FindNext();
                                if (item != null)
                                {
                                    MessageBox.Show("Multiple contacts found that match this task's contact.");
                                    EntryId = null;
                                }
                                break;
                            }
                            item = results.FindNext();
                        }
                    }
                }

                // The search objects are released before any message box is shown.
                if (results != null) Marshal.ReleaseComObject(results);
                if (folder != null) Marshal.ReleaseComObject(folder);
                if (outlookNameSpace != null) Marshal.ReleaseComObject(outlookNameSpace);

                if (!found)
                {
                    MessageBox.Show("Unable to find contact with the exact matching name in your address book.");
                }

                //save the entry id for future use
                ContactAttachmentsDBAdapter adapter = new ContactAttachmentsDBAdapter();
                // Runs whether or not a contact was found. The saved value is therefore the found
                // EntryID, null after an ambiguous match, or the unchanged empty value when
                // nothing matched.
                adapter.UpdateOlEntryId(this);
                return;
            }

            Outlook.NameSpace entryNameSpace = AddinModule.OutlookAppStatic.GetNamespace("MAPI");
            try
            {
                //try by entry id
                Outlook.ContactItem contactItem = entryNameSpace.GetItemFromID(EntryId) as Outlook.ContactItem;
                // The as cast gives null when the id resolves to an item that is not a contact.
                if (contactItem == null)
                {
                    MessageBox.Show("Unable to locate contact in address book.");
                }
                else
                {
                    contactItem.Display();
                    Marshal.ReleaseComObject(contactItem);
                }
            }
            catch (COMException)
            {
                // The stored entry id no longer finds the contact (deleted or moved): it is dropped
                // and the contact is searched by name, which saves what it finds or tells the user.
                EntryId = null;
                // EntryId is now null, so this call takes the search branch and cannot come back
                // here. It obtains its own namespace, while this one is released in finally.
                DisplayContact();
            }
            catch (System.Exception ex)
            {
                // Any other error is only logged; the user sees no message.
                DramezoLog.getInstance().logError("Error displaying contact: " + ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                Marshal.ReleaseComObject(entryNameSpace);
            }
        }


    }

}
