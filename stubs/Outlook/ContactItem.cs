// Stand-in for Outlook's interop (Microsoft.Office.Interop.Outlook): a contact item.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Text properties start as ""; FullName is first + " " + last (trimmed) until set.</summary>
    public class ContactItem : OutlookItem
    {
        private string m_firstName = "";
        private string m_lastName = "";
        private string m_fullName = null;
        private string m_companyName = "";
        private string m_email1Address = "";
        private string m_email2Address = "";
        private string m_homeTelephoneNumber = "";
        private string m_mobileTelephoneNumber = "";
        private string m_businessTelephoneNumber = "";

        internal ContactItem(MAPIFolder parent) : base(parent)
        {
        }

        public string FirstName
        {
            get { return m_firstName; }
            set { m_firstName = value; }
        }

        public string LastName
        {
            get { return m_lastName; }
            set { m_lastName = value; }
        }

        public string FullName
        {
            get { return m_fullName ?? (m_firstName + " " + m_lastName).Trim(); }
            // Setting FullName here only overrides what the getter returns and leaves FirstName
            // and LastName unchanged, unlike Outlook, which splits a full name that is set into
            // its name parts.
            set { m_fullName = value; }
        }

        public string CompanyName
        {
            get { return m_companyName; }
            set { m_companyName = value; }
        }

        public string Email1Address
        {
            get { return m_email1Address; }
            set { m_email1Address = value; }
        }

        public string Email2Address
        {
            get { return m_email2Address; }
            set { m_email2Address = value; }
        }

        public string HomeTelephoneNumber
        {
            get { return m_homeTelephoneNumber; }
            set { m_homeTelephoneNumber = value; }
        }

        public string MobileTelephoneNumber
        {
            get { return m_mobileTelephoneNumber; }
            set { m_mobileTelephoneNumber = value; }
        }

        public string BusinessTelephoneNumber
        {
            get { return m_businessTelephoneNumber; }
            set { m_businessTelephoneNumber = value; }
        }

        internal override string KindName
        {
            get { return "contact"; }
        }

        internal override string DisplayName
        {
            get { return FullName; }
        }
    }
}
