/*
 * Links a task to an Outlook note by entry id, together with a short title and summary taken from
 * the note. CreateFromNoteItem fills these in from a NoteItem, truncating the subject and the
 * body. DisplayNote opens the linked note directly by entry id when one is set. Otherwise it scans
 * the default Notes folder for a note matching the stored title and summary, saves that note's
 * entry id and shows it.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin {
    public class TaskNoteAttachment : ITaskAttachment{

        public static int MAX_SUMMARY_LENGTH = 150;
        public static int MAX_TITLE_LENGTH = 40;

        private string _entryId;
        private string _uuid;
        private string _title;
        private string _summary;

        public static TaskNoteAttachment CreateFromNoteItem(Outlook.NoteItem noteItem) {
            TaskNoteAttachment result = new TaskNoteAttachment();
            result.EntryId = noteItem.EntryID;

            result.Title = TrimStringToMaxLength(noteItem.Subject, MAX_TITLE_LENGTH);
            result.Summary = TrimStringToMaxLength(noteItem.Body, MAX_SUMMARY_LENGTH);
            
            return result;
        }

        /// <summary>
        /// Null or empty strings are returned unchanged, and longer strings are cut and marked.
        /// Example: a 50-character subject with maxLength 40 becomes its first 40 characters plus "
        /// ...", 44 characters in all.
        /// </summary>
        private static string TrimStringToMaxLength(string str, int maxLength) {
            if(string.IsNullOrEmpty(str)) {
                return str;
            }
            if(str.Length > maxLength) {
                return str.Substring(0, maxLength) + " ...";
            }
            return str;
        }

        #region properties
        public string EntryId {
            get {
                return _entryId;
            }
            set {
                _entryId = value;
            }
        }

        public string UUID {
            get {
                return _uuid;
            }
            set {
                _uuid = value;
            }
        }

        public string Title {
            get {
                return _title;
            }
            set {
                _title = value;
            }
        }

        public string Summary {
            get {
                return _summary;
            }
            set {
                _summary = value;
            }
        }
        #endregion

        /// <summary>
        /// Jumps to the native note.
        /// </summary>
        public void DisplayNote() {
            if(string.IsNullOrEmpty(this.EntryId)) {
                //search it
                string searchTitle = this.Title;
                // Cutting back to the maximum length drops the " ..." suffix that
                // TrimStringToMaxLength added. A stored title of 40 characters plus " ..."
                // therefore becomes just the 40 characters that begin the note's subject, and Trim
                // then removes whitespace at the ends.
                if(searchTitle.Length > TaskNoteAttachment.MAX_TITLE_LENGTH) {
                    searchTitle = searchTitle.Substring(0, TaskNoteAttachment.MAX_TITLE_LENGTH);
                }
                searchTitle = searchTitle.Trim();

                string searchText = this.Summary;
                if(searchText.Length > TaskNoteAttachment.MAX_SUMMARY_LENGTH) {
                    searchText = searchText.Substring(0, TaskNoteAttachment.MAX_SUMMARY_LENGTH);
                }
                searchText = searchText.Trim();

                Outlook.NameSpace ns = AddinModule.OutlookAppStatic.GetNamespace("MAPI");
                Outlook.MAPIFolder notesFolder = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderNotes);
                Outlook.Items items = notesFolder.Items;

                bool found = false;

                //very slow!
                object itemObj = items.GetFirst();
                while(itemObj != null) {
                    Outlook.NoteItem noteItem = itemObj as Outlook.NoteItem;
                    if(noteItem != null) {
                        // string.Contains compares case-sensitively, and the first note whose
                        // subject and body both contain the search texts wins.
                        if(noteItem.Subject.Contains(searchTitle) && noteItem.Body.Contains(searchText)) {
                            found = true;
                            // Caching the entry id means later calls take the direct lookup path
                            // below instead of scanning again.
                            this.EntryId = noteItem.EntryID;
                            noteItem.Display(false);
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(noteItem);
                            break;
                        }

                        System.Runtime.InteropServices.Marshal.ReleaseComObject(noteItem);
                    } else {
                        //if not the item we want, it must be released.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(itemObj); 
                    }

                    itemObj = items.GetNext();
                }

                // The folder objects are released on both the found and not-found paths before any
                // message is shown.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(items);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(notesFolder);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ns);


                if(!found) {
                    System.Windows.Forms.MessageBox.Show("Could not find linked note.");
                }

                return;

            }
            // Direct lookup by entry id; a missing or non-note item shows a message.
            Outlook.NameSpace otlNs = AddinModule.OutlookAppStatic.GetNamespace("MAPI");
            try {
                // Passing Missing for the store id makes Outlook use the default store; a found
                // item that is not a NoteItem becomes null through the cast.
                Outlook.NoteItem note = otlNs.GetItemFromID(this.EntryId, System.Reflection.Missing.Value) as Outlook.NoteItem;
                if(note != null) {
                    note.Display(false);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(note);
                } else {
                    System.Windows.Forms.MessageBox.Show("Unable to locate note.");
                }
            } catch(System.Runtime.InteropServices.COMException) {
                // Outlook throws for an entry id it no longer finds (the note was deleted).
                System.Windows.Forms.MessageBox.Show("Unable to locate note.");
            } catch(Exception ex) {
                // Other failures are only logged, and the user sees no message on this path.
                DramezoLog.getInstance().logError("Error displaying note: " + ex.Message + "\n" + ex.StackTrace);
            } finally {
                // The namespace is released in finally, whatever the outcome of the lookup.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(otlNs);
            }
        }
    }
}
