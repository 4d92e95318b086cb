// Stand-in for Outlook's interop (Microsoft.Office.Interop.Outlook): the items selected in an Outlook view.
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>The host builds it from the items the user right-clicked; the indexer is 1-based, as Outlook's.</summary>
    public class Selection
    {
        private readonly List<object> m_items;

        public Selection(params object[] items)
        {
            m_items = new List<object>(items);
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public object this[object Index]
        {
            get { return m_items[(int)Index - 1]; }
        }
    }
}
