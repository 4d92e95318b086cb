// Stand-in for Outlook's interop (Microsoft.Office.Interop.Outlook): a mail item.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Text properties start as ""; SentOn starts as 4501-01-01 (not sent).</summary>
    public class MailItem : OutlookItem
    {
        private string m_to = "";
        private string m_subject = "";
        private string m_body = "";
        private string m_senderName = "";
        private string m_senderEmailAddress = "";
        private DateTime m_sentOn = new DateTime(4501, 1, 1);

        internal MailItem(MAPIFolder parent) : base(parent)
        {
        }

        public string To
        {
            get { return m_to; }
            set { m_to = value; }
        }

        public string Subject
        {
            get { return m_subject; }
            set { m_subject = value; }
        }

        public string Body
        {
            get { return m_body; }
            set { m_body = value; }
        }

        /// <summary>
        /// SenderName, SenderEmailAddress and SentOn have setters in this stub, while in Outlook
        /// all three are read-only.
        /// </summary>
        public string SenderName
        {
            get { return m_senderName; }
            set { m_senderName = value; }
        }

        public string SenderEmailAddress
        {
            get { return m_senderEmailAddress; }
            set { m_senderEmailAddress = value; }
        }

        public DateTime SentOn
        {
            get { return m_sentOn; }
            set { m_sentOn = value; }
        }

        internal override string KindName
        {
            get { return "mail"; }
        }

        internal override string DisplayName
        {
            get { return m_subject; }
        }
    }
}
