/*
 * Holds an SMS attached to a task as three plain strings, the message text, sender and timestamp,
 * with no parsing or validation.
 */
using System;

namespace TasksAndProjectsOutlookAddin.VOS
{
    public class TaskSMSAttachment : ITaskAttachment
    {
        #region Member Variables
        private String _message;
        private String _from;
        private String _timestamp;
        #endregion Member Variables
        #region Public Properties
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
        /// Kept as a string, so the format is whatever the caller stored; nothing here converts or
        /// checks it.
        /// </summary>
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
        #endregion Public Properties
    }
}
