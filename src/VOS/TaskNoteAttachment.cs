/*
 * Links a task to an Outlook note and reopens that note on request. CreateFromNoteItem captures
 * the note's entry ID plus its subject and body, cut to MAX_TITLE_LENGTH and MAX_SUMMARY_LENGTH
 * with a trailing " ...". DisplayNote opens the note directly by entry ID when one is stored.
 * Without one, it scans the default Notes folder for the first note whose subject and body contain
 * the stored text, and saves that note's entry ID so later calls take the direct path. COM objects
 * it obtains are released through Marshal.ReleaseComObject.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;

using Outlook = Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;

namespace TasksAndProjectsOutlookAddin.VOS
{
    public class TaskNoteAttachment : ITaskAttachment
    {
        #region Member Variables
        private String _entryId;
        private String _uuid;
        private String _title;
        private String _summary;
        #endregion Member Variables

        #region Public Static Methods
        /// <summary>
        /// Leaves UUID unset; Title and Summary are snapshots that the fallback search in
        /// DisplayNote depends on.
        /// </summary>
        public static TaskNoteAttachment CreateFromNoteItem(Outlook.NoteItem noteItem)
        {

            TaskNoteAttachment returnValue = new TaskNoteAttachment();
            returnValue.EntryId = noteItem.EntryID;
            returnValue.Title = TrimStringToMaxLength(noteItem.Subject, MAX_TITLE_LENGTH);
            returnValue.Summary = TrimStringToMaxLength(noteItem.Body, MAX_SUMMARY_LENGTH);
            return returnValue;
        }

        /// <summary>
        /// Null or empty input comes back unchanged and only strings longer than maxLength are cut,
        /// gaining a four-character suffix, so a 200-character body with a limit of 150 becomes 154
        /// characters while a body of exactly 150 stays as is.
        /// </summary>
        private static String TrimStringToMaxLength(String str, int maxLength)
        {
            if (String.IsNullOrEmpty(str))
            {
                return str;
            }
            else if (str.Length > maxLength)
            {
                return str.Substring(0, maxLength) + " ...";
            }
            else
            {
                return str;
            }
        }
        #endregion Public Static Methods

        #region Public Properties
        public String EntryId
        {
            get
            {
                return _entryId;
            }
            set
            {
                _entryId = value;
            }
        }

        public String UUID
        {
            get
            {
                return _uuid;
            }
            set
            {
                _uuid = value;
            }
        }

        public String Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }
        public String Summary
        {
            get
            {
                return _summary;
            }
            set
            {
                _summary = value;
            }
        }
        #endregion Public Properties

        #region Constant Values
        /// <summary>
        /// Both limits are shared by CreateFromNoteItem, which appends " ..." past them, and
        /// DisplayNote, which cuts back to them to strip that suffix, so the two must stay in step
        /// for the fallback match to work.
        /// </summary>
        public static int MAX_SUMMARY_LENGTH = 150;
        public static int MAX_TITLE_LENGTH = 40;
        #endregion Constant Values

        #region Public Methods
        public void DisplayNote()
        {
            if (String.IsNullOrEmpty(EntryId)) 
            {
                // Fall back to looking for a note by title and content that most closely
                // matches the title and content when this attachment was created.
                String expectedSubject = Title;
                // Cutting to the limit removes the " ..." that TrimStringToMaxLength added: a
                // 50-character subject was stored as 40 characters plus " ..." (44), and this
                // brings it back to the original 40-character prefix before trimming.
                if (expectedSubject.Length > MAX_TITLE_LENGTH)
                {
                    expectedSubject = expectedSubject.Substring(0, MAX_TITLE_LENGTH);
                }
                expectedSubject = expectedSubject.Trim();

                String expectedBody = Summary;
                if (expectedBody.Length > MAX_SUMMARY_LENGTH)
                {
                    expectedBody = expectedBody.Substring(0, MAX_SUMMARY_LENGTH);
                }
                expectedBody = expectedBody.Trim();

                Outlook.NameSpace mapiNamespace = AddinModule.OutlookAppStatic.GetNamespace("MAPI");

                Outlook.MAPIFolder noteFolder = mapiNamespace.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderNotes);

                Outlook.Items noteItems = noteFolder.Items;
                bool foundItem = false;

                // Enumerate through all notes
                object o = noteItems.GetFirst();
                // Walks the folder with GetFirst/GetNext; entries that are not a NoteItem are
                // released and skipped.
                while (o != null)
                {
                    Outlook.NoteItem noteItem = o as Outlook.NoteItem;
                    if (noteItem != null)
                    {
                        // String.Contains is case-sensitive and the first matching note wins; a
                        // search text that trims to empty matches every note.
                        if (noteItem.Subject.Contains(expectedSubject) &&
                            noteItem.Body.Contains(expectedBody))
                        {
                            foundItem = true;

                            // Storing the found entry ID makes the next call use the GetItemFromID
                            // branch instead of rescanning.
                            EntryId = noteItem.EntryID;

                            // Show note
                            noteItem.Display(false);
                            Marshal.ReleaseComObject(noteItem);
                            break;
                        }
                        else
                        {
                            // Release
                            Marshal.ReleaseComObject(noteItem);
                        }
                    }
                    else
                    {
                        // Release
                        Marshal.ReleaseComObject(o);
                    }

                    o = noteItems.GetNext();
                }

                // The collection, folder and namespace are released once the scan ends, whether or
                // not a note was found.
                Marshal.ReleaseComObject(noteItems);
                Marshal.ReleaseComObject(noteFolder);
                Marshal.ReleaseComObject(mapiNamespace);


                if (!foundItem)
                {
                    MessageBox.Show("Could not find linked note.");
                }

            }
            else {

                Outlook.NameSpace mapiNamespace = AddinModule.OutlookAppStatic.GetNamespace("MAPI");

                try
                {
                
                // GetItemFromID throws for an unknown or deleted ID rather than returning null;
                // the catch below tells the user then too.
                Outlook.NoteItem noteItem = mapiNamespace.GetItemFromID(EntryId, Missing.Value) as Outlook.NoteItem;
                // An ID that resolves to an item of another type yields null from the as cast
                // rather than an exception.
                if (noteItem == null)
                {
                    MessageBox.Show("Unable to locate note.");
                }
                else
                {
                    noteItem.Display(false);
                    Marshal.ReleaseComObject(noteItem);
                }

                }
                catch (COMException)
                {
                    MessageBox.Show("Unable to locate note.");
                }
                catch (System.Exception e)
                {
                    // Other failures are only logged, and the user sees no message.
                    DramezoLog.getInstance().logError("Error displaying note: " + e.Message + "\n" + e.StackTrace);

                }
                finally
                {
                    // Runs on every path, including after a caught exception, so the namespace is
                    // released each time.
                    Marshal.ReleaseComObject(mapiNamespace);
                }
            }
        }
        #endregion Public Methods
    }
}
