// Stand-in for Outlook's interop (Microsoft.Office.Interop.Outlook): a note item.
namespace Microsoft.Office.Interop.Outlook
{
    public class NoteItem : OutlookItem
    {
        private string m_body = "";

        internal NoteItem(MAPIFolder parent) : base(parent)
        {
        }

        public string Body
        {
            get { return m_body; }
            set { m_body = value; }
        }

        /// <summary>Read-only, as in Outlook: the first line of Body ("" when Body is empty or null).</summary>
        public string Subject
        {
            get
            {
                string body = m_body ?? "";
                int lineEnd = body.IndexOfAny(new char[] { '\r', '\n' });
                return lineEnd < 0 ? body : body.Substring(0, lineEnd);
            }
        }

        internal override string KindName
        {
            get { return "note"; }
        }

        internal override string DisplayName
        {
            get { return Subject; }
        }
    }
}
