/*
 * Holds a text message attached to a task: its content, sender and timestamp as plain strings,
 * with no validation or parsing, behind the ITaskAttachment interface.
 */
using System;

namespace TasksAndProjectsOutlookAddin
{
    public class TaskSMSAttachment : ITaskAttachment
    {
        private String _message;
        public String Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        private String _from;
        public String From
        {
            get
            {
                return _from;
            }
            set
            {
                _from = value;
            }
        }

        /// <summary>
        /// Kept as the raw string; nothing here parses or checks its format.
        /// </summary>
        private String _timestamp;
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
    }
}
