/*
 * Extends the preprocessed task with details of the email it came from: sender address and name,
 * subject, timestamp, summary, an entry id, a message id and a BlackBerry flag. Every property is
 * plain storage with no validation, filled in by callers after construction.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin
{
    public class PreprocessedEmailTask : PreprocessedTask
    {
        private bool _createdOnBlackBerry;
        /// <summary>
        /// Separate from the inherited EntryID, which reads from the Outlook wrapper; this one
        /// holds only what a caller assigns and starts empty.
        /// </summary>
        private String _entryId = "";
        private String _fromEmail = "";
        private String _fromName = "";
        private String _subject = "";
        /// <summary>
        /// Kept as a string, so no date parsing or format check happens here.
        /// </summary>
        private String _timestamp = "";
        private String _summary = "";
        /// <summary>
        /// Null means no message id has been assigned, unlike the string fields, which start as
        /// empty strings.
        /// </summary>
        private int? _messageId = null;

        /// <summary>
        /// Passes straight to the base constructor, which wraps the item and copies its name,
        /// status and reminder; the email fields stay at their defaults.
        /// </summary>
        public PreprocessedEmailTask(TaskItem taskItem, long id) : base(taskItem, id)
        {
        }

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

        public String FromEmail
        {
            get
            {
                return _fromEmail;
            }

            set
            {
                _fromEmail = value;
            }
        }

        public String FromName
        {
            get
            {
                return _fromName;
            }

            set
            {
                _fromName = value;
            }
        }

        public String Timestamp
        {
            get
            {
                return _timestamp;
            }

            set
            {
                _timestamp = value;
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

        public String Subject
        {
            get
            {
                return _subject;
            }

            set
            {
                _subject = value;
            }
        }

        public int? MessageId
        {
            get
            {
                return _messageId;
            }

            set
            {
                _messageId = value;
            }
        }

        public bool CreatedOnBlackBerry
        {
            get
            {
                return _createdOnBlackBerry;
            }

            set
            {
                _createdOnBlackBerry = value;
            }
        }
    }
}
