// Stand-in for Microsoft Word's interop (Microsoft.Office.Interop.Word): a range of a document's text, its font and its list format.
namespace Microsoft.Office.Interop.Word
{
    public enum WdUnderline
    {
        wdUnderlineNone = 0,
        wdUnderlineSingle = 1
    }

    /// <summary>
    /// Only the text is kept; the font settings are held but change nothing in what SaveAs writes.
    /// </summary>
    public class Font
    {
        private string m_Name;
        private float m_Size;
        private int m_Bold;
        private int m_Italic;
        private WdUnderline m_Underline;

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public float Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        public int Bold
        {
            get { return m_Bold; }
            set { m_Bold = value; }
        }

        public int Italic
        {
            get { return m_Italic; }
            set { m_Italic = value; }
        }

        public WdUnderline Underline
        {
            get { return m_Underline; }
            set { m_Underline = value; }
        }
    }

    /// <summary>
    /// Positions are character offsets in the document's text. A range's positions are not moved
    /// by inserts made through other ranges.
    /// </summary>
    public class Range
    {
        private readonly Document m_Document;
        private readonly int m_Start;
        private int m_End;
        private readonly Font m_Font = new Font();
        private readonly ListFormat m_ListFormat;

        internal Range(Document document, int start, int end)
        {
            m_Document = document;
            m_Start = start;
            m_End = end;
            m_ListFormat = new ListFormat(this);
        }

        public int End
        {
            get { return m_End; }
        }

        public Font Font
        {
            get { return m_Font; }
        }

        public ListFormat ListFormat
        {
            get { return m_ListFormat; }
        }

        /// <summary>
        /// Inserts the text at the range's end and extends the range over it.
        /// </summary>
        public void InsertAfter(string Text)
        {
            m_Document.Insert(m_End, Text);
            m_End += Text.Length;
        }

        /// <summary>
        /// Inserts a paragraph mark at the range's end and extends the range over it.
        /// </summary>
        public void InsertParagraphAfter()
        {
            InsertAfter("\r");
        }

        internal void ApplyBullets()
        {
            m_Document.ApplyBullets(m_Start, m_End);
        }
    }

    public class ListFormat
    {
        private readonly Range m_Range;

        internal ListFormat(Range range)
        {
            m_Range = range;
        }

        /// <summary>
        /// Bullets the paragraphs the range overlaps; the argument is ignored.
        /// </summary>
        public void ApplyBulletDefault(ref object DefaultListBehavior)
        {
            m_Range.ApplyBullets();
        }
    }
}
