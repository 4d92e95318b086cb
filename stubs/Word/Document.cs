// Stand-in for Microsoft Word's interop (Microsoft.Office.Interop.Word): a document as its text and which paragraphs are bulleted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The text holds paragraphs each ended by '\r'; a new document is one empty paragraph.
    /// </summary>
    public class Document
    {
        private readonly StringBuilder m_Text = new StringBuilder("\r");
        private readonly List<bool> m_Bulleted = new List<bool> { false };

        /// <summary>
        /// A Missing (or null) End gives an empty range at Start; a Missing Start is 0.
        /// </summary>
        public Range Range(ref object Start, ref object End)
        {
            int start = IsMissing(Start) ? 0 : Convert.ToInt32(Start);
            int end = IsMissing(End) ? start : Convert.ToInt32(End);
            return new Range(this, start, end);
        }

        /// <summary>
        /// The whole text, final paragraph mark included.
        /// </summary>
        public Range Content
        {
            get { return new Range(this, 0, m_Text.Length); }
        }

        /// <summary>
        /// Writes the text to FileName, one paragraph a line, bulleted ones prefixed with "* ";
        /// the other arguments are ignored.
        /// </summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended,
            ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat, ref object SaveFormsData,
            ref object SaveAsAOCELetter, ref object Encoding, ref object InsertLineBreaks,
            ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            string[] paragraphs = m_Text.ToString(0, m_Text.Length - 1).Split('\r');
            for (int i = 0; i < paragraphs.Length; i++)
            {
                if (m_Bulleted[i])
                {
                    paragraphs[i] = "* " + paragraphs[i];
                }
            }
            File.WriteAllLines((string)FileName, paragraphs);
        }

        /// <summary>
        /// Inserts text at a position. Paragraph marks in it split the paragraph there, and the new
        /// paragraphs keep that paragraph's bullet, as in Word.
        /// </summary>
        internal void Insert(int position, string text)
        {
            int paragraph = ParagraphAt(position);
            bool bulleted = m_Bulleted[paragraph];
            m_Text.Insert(position, text);
            foreach (char c in text)
            {
                if (c == '\r')
                {
                    m_Bulleted.Insert(paragraph, bulleted);
                }
            }
        }

        /// <summary>
        /// Bullets every paragraph the range [start, end) overlaps; an empty range bullets the
        /// paragraph holding start.
        /// </summary>
        internal void ApplyBullets(int start, int end)
        {
            int first = ParagraphAt(start);
            int last = end > start ? ParagraphAt(end - 1) : first;
            for (int i = first; i <= last; i++)
            {
                m_Bulleted[i] = true;
            }
        }

        /// <summary>
        /// The index of the paragraph holding the character at position (a paragraph's mark
        /// belongs to it); positions past the end fall in the last paragraph.
        /// </summary>
        private int ParagraphAt(int position)
        {
            int paragraph = 0;
            int limit = Math.Min(position, m_Text.Length - 1);
            for (int i = 0; i < limit; i++)
            {
                if (m_Text[i] == '\r')
                {
                    paragraph++;
                }
            }
            return paragraph;
        }

        private static bool IsMissing(object value)
        {
            return value == null || value == Missing.Value;
        }
    }
}
