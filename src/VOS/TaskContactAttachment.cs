/*
 * Keeps a snapshot of an Outlook contact linked to a task: its entry ID plus names, company, two
 * email addresses and three phone numbers. createFromContact copies these fields from a
 * ContactItem. DisplayContact reopens the contact by entry ID when one is stored. Otherwise it
 * searches the default Contacts folder on the saved names and remembers the entry ID it finds, so
 * later calls can go straight to that contact. EscapeFilterValue prepares values for that search
 * filter.
 */
using System;
using TasksAndProjectsOutlookAddin.VOS;

using System.Runtime.InteropServices;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Reflection;

namespace TasksAndProjectsOutlookAddin.VOS {
    public class TaskContactAttachment : ITaskAttachment {

        /// <summary>
        /// Null or empty means DisplayContact must search by name; the search sets it on a single
        /// match and clears it when several contacts match.
        /// </summary>
        private string _entryId;
        private string _uuid;

        private string _firstName;
        private string _lastName;
        private string _companyName;
        private string _emailAddress;
        private string _emailAddress2;
        private string _phoneNumberWork;
        private string _phoneNumberMobile;
        private string _phoneNumberHome;

        public TaskContactAttachment() {
            
        }

        /// <summary>
        /// Returns null for a null contact. The result has no UUID set, and FullName is not stored.
        /// </summary>
        public static TaskContactAttachment createFromContact(Outlook.ContactItem contactItem)
        {
            if (contactItem == null)
            {
                return null;
            }
            TaskContactAttachment contactAttachment = new TaskContactAttachment();
            // Email1Address and Email2Address fill the two email fields; business, mobile and home
            // numbers map to work, mobile and home.
            contactAttachment.EntryId = contactItem.EntryID;
            contactAttachment.FirstName = contactItem.FirstName;
            contactAttachment.LastName = contactItem.LastName;
            contactAttachment.CompanyName = contactItem.CompanyName;
            contactAttachment.EmailAddress = contactItem.Email1Address;
            contactAttachment.EmailAddress2 = contactItem.Email2Address;
            contactAttachment.PhoneNumberHome = contactItem.HomeTelephoneNumber;
            contactAttachment.PhoneNumberMobile = contactItem.MobileTelephoneNumber;
            contactAttachment.PhoneNumberWork = contactItem.BusinessTelephoneNumber;

            return contactAttachment;
            
        }

        public string EntryId {
            get { return _entryId; }
            set { _entryId = value; }
        }

        public string UUID {
            get { return _uuid; }
            set { _uuid = value; }
        }

        public string FirstName {
            get { return _firstName; }
            set { _firstName = value; }
        }

        public string LastName {
            get { return _lastName; }
            set { _lastName = value; }
        }

        public string CompanyName {
            get { return _companyName; }
            set { _companyName = value; }
        }

        public string EmailAddress {
            get { return _emailAddress; }
            set { _emailAddress = value; }
        }

        public string EmailAddress2 {
            get { return _emailAddress2; }
            set { _emailAddress2 = value; }
        }

        public string PhoneNumberWork {
            get { return _phoneNumberWork; }
            set { _phoneNumberWork = value; }
        }

        public string PhoneNumberMobile {
            get { return _phoneNumberMobile; }
            set { _phoneNumberMobile = value; }
        }

        public string PhoneNumberHome {
            get { return _phoneNumberHome; }
            set { _phoneNumberHome = value; }
        }

        /// <summary>
        /// Doubles each double quote so a value can sit inside a quoted Items.Find condition:
        /// O"Neil becomes O""Neil. Null stays null, and concatenating null gives an empty string,
        /// so the condition then compares the field with "".
        /// </summary>
        internal static string EscapeFilterValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("\"", "\"\"");
        }

        public void DisplayContact() {

            // Search path, taken when no entry ID is stored or after a stale one has been dropped.
            if (string.IsNullOrEmpty(EntryId))
            {
                Outlook.NameSpace nspace = AddinModule.OutlookAppStatic.GetNamespace("MAPI");
                Outlook.MAPIFolder folder = nspace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                Outlook.Items allContacts = folder.Items;

                object contactObj = null;
                // The first pass requires first name, last name and company to match together.
                contactObj = allContacts.Find("[FirstName]=\"" + EscapeFilterValue(FirstName) + "\" and [LastName]=\"" + EscapeFilterValue(LastName) + "\" and [CompanyName]=\"" + EscapeFilterValue(CompanyName) + "\"");

                Outlook.ContactItem contactItem = null;
                bool foundContact = false;
                // Results that are not contacts are skipped by the FindNext at the bottom of the
                // loop. On the first ContactItem, the contact is shown and its entry ID kept. One
                // more FindNext then checks for a second match; if there is one, the user is
                // warned and the ID is cleared so the next call searches again. Either way, the
                // loop ends after the first contact.
                while (contactObj != null)
                {
                    if (contactObj is Outlook.ContactItem)
                    {
                        foundContact = true;
                        contactItem = contactObj as Outlook.ContactItem;
                        this.EntryId = contactItem.EntryID;
                        // Display(false) opens the contact without blocking, so its window may
                        // already be open when the multiple-match message appears.
                        contactItem.Display(false);
                        Marshal.ReleaseComObject(contactItem);
                        contactObj = allContacts.FindNext();

                        if (contactObj == null)
                        {
                            break;
                        }
                        else
                        {
                            MessageBox.Show("Multiple contacts found that match this task's contact.");
                            this.EntryId = null;
                            break;
                        }
                    }
                    contactObj = allContacts.FindNext();
                }

                // The second pass is skipped when both names are empty, since the condition would
                // then match on empty names alone.
                if (foundContact == false)
                {//If we couldn't find the contact, then maybe there is no company name for them (since it is optional).  So search by just first and last name and check for multiple results
                    if (!string.IsNullOrEmpty(FirstName) || !string.IsNullOrEmpty(LastName))
                    {
                        contactObj = allContacts.Find("[FirstName]=\"" + EscapeFilterValue(FirstName) + "\" and [LastName]=\"" + EscapeFilterValue(LastName) + "\"");
                        while (contactObj != null)
                        {
                            if (contactObj is Outlook.ContactItem)
                            {
                                foundContact = true;
                                contactItem = contactObj as Outlook.ContactItem;
                                this.EntryId = contactItem.EntryID;
                                contactItem.Display(false);
                                Marshal.ReleaseComObject(contactItem);
                                contactObj = allContacts.FindNext();
                                if (contactObj == null)
                                {
                                    break;
                                }
                                else
                                {
                                    MessageBox.Show("Multiple contacts found that match this task's contact.");
                                    this.EntryId = null;
                                    break;
                                }
                            }
                            contactObj = allContacts.FindNext();
                        }
                    }

                }

                // The Items, folder and namespace COM references are released here, before any
                // not-found message is shown.
                if (allContacts != null)
                {
                    Marshal.ReleaseComObject(allContacts);
                }
                if (folder != null)
                {
                    Marshal.ReleaseComObject(folder);
                }
                if (nspace != null)
                {
                    Marshal.ReleaseComObject(nspace);
                }

                // Shown only when neither pass found any ContactItem; a multiple-match warning
                // still counts as found.
                if (foundContact == false)
                {
                    MessageBox.Show("Unable to find matching contact in address book.");
                }
            }
            else
            {
                Outlook.NameSpace nspace = AddinModule.OutlookAppStatic.GetNamespace("MAPI");
                try
                {
                    // An item that is not a contact yields null through the as cast and gets the
                    // locate message rather than a search.
                    Outlook.ContactItem item = nspace.GetItemFromID(EntryId, Type.Missing) as Outlook.ContactItem;
                    if (item == null)
                    {
                        MessageBox.Show("Unable to locate contact in address book.");
                    }
                    else
                    {
                        item.Display(false);
                        Marshal.ReleaseComObject(item);
                    }
                }
                catch (COMException)
                {
                    // The stored entry ID no longer finds the contact (deleted or moved): it is
                    // dropped and the contact is searched by name, which tells the user if none matches.
                    this.EntryId = null;
                    // The recursive call enters the search branch because EntryId is now null, so
                    // it recurses at most once.
                    DisplayContact();
                }
                catch (Exception e)
                {
                    // Other failures are logged with the message and stack trace, and nothing is
                    // shown to the user.
                    DramezoLog.getInstance().logError("Error displaying contact: " + e.Message+"\n"+e.StackTrace);
                }
                finally
                {
                    // Released on every exit from this branch, including after the recursive call
                    // returns.
                    Marshal.ReleaseComObject(nspace);
                }
            }
        }
    }
}
