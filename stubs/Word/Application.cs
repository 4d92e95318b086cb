// Stand-in for Microsoft Word's interop (Microsoft.Office.Interop.Word): the application and its documents, held in memory.
namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        private readonly Documents m_Documents = new Documents();
        private bool m_Visible;

        public Documents Documents
        {
            get { return m_Documents; }
        }

        public bool Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; }
        }

        /// <summary>
        /// There is no window to bring forward; does nothing.
        /// </summary>
        public void Activate()
        {
        }
    }

    public class Documents
    {
        /// <summary>
        /// A new blank document; the arguments are ignored.
        /// </summary>
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            return new Document();
        }
    }
}
