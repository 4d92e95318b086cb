// Stand-in for Outlook's interop (Microsoft.Office.Interop.Outlook): a folder's item collection with Find and GetFirst/GetNext.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// A live view of a folder's saved items, in the order they were filed. GetFirst/GetNext and
    /// Find/FindNext each keep their own position in this Items object.
    /// </summary>
    public class Items
    {
        private readonly MAPIFolder m_folder;
        private int m_walkIndex = -1;
        private int m_findIndex = -1;
        private List<KeyValuePair<string, string>> m_findTerms;

        internal Items(MAPIFolder folder)
        {
            m_folder = folder;
        }

        public int Count
        {
            get { return m_folder.FiledItems.Count; }
        }

        /// <summary>A new unsaved item of the folder's kind, filed in the folder when saved. The type argument is ignored.</summary>
        public object Add(object Type = null)
        {
            return OutlookItem.Create(m_folder.ItemType, m_folder);
        }

        public object GetFirst()
        {
            m_walkIndex = -1;
            return GetNext();
        }

        public object GetNext()
        {
            if (m_walkIndex + 1 >= m_folder.FiledItems.Count)
            {
                m_walkIndex = m_folder.FiledItems.Count;
                return null;
            }
            m_walkIndex++;
            return m_folder.FiledItems[m_walkIndex];
        }

        /// <summary>
        /// The first item matching a filter of <c>[Prop]="value"</c> terms joined by " and ", or null.
        /// Inside a value, "" stands for one quote. A property matches when its value as text
        /// (null as "") equals the value exactly. A filter it cannot read, or an unknown property,
        /// throws COMException.
        /// </summary>
        public object Find(string Filter)
        {
            m_findTerms = ParseFilter(Filter);
            m_findIndex = -1;
            return FindNext();
        }

        /// <summary>The next item matching the last Find's filter, or null (also when Find was not called).</summary>
        public object FindNext()
        {
            if (m_findTerms == null)
            {
                return null;
            }
            List<OutlookItem> items = m_folder.FiledItems;
            for (int i = m_findIndex + 1; i < items.Count; i++)
            {
                if (Matches(items[i], m_findTerms))
                {
                    m_findIndex = i;
                    return items[i];
                }
            }
            m_findIndex = items.Count;
            return null;
        }

        private static bool Matches(OutlookItem item, List<KeyValuePair<string, string>> terms)
        {
            foreach (KeyValuePair<string, string> term in terms)
            {
                PropertyInfo property = item.GetType().GetProperty(term.Key);
                if (property == null)
                {
                    throw new COMException("The property \"" + term.Key + "\" in the condition is not valid.");
                }
                string value = Convert.ToString(property.GetValue(item, null), CultureInfo.InvariantCulture) ?? "";
                if (value != term.Value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Reads <c>[Prop]="value"</c> terms joined by " and " into (property, value) pairs.</summary>
        private static List<KeyValuePair<string, string>> ParseFilter(string filter)
        {
            List<KeyValuePair<string, string>> terms = new List<KeyValuePair<string, string>>();
            int pos = 0;
            while (true)
            {
                pos = SkipSpaces(filter, pos);
                int nameEnd = filter.IndexOf(']', pos);
                if (pos >= filter.Length || filter[pos] != '[' || nameEnd < 0)
                {
                    throw BadFilter(filter);
                }
                string name = filter.Substring(pos + 1, nameEnd - pos - 1);
                pos = SkipSpaces(filter, nameEnd + 1);
                if (pos >= filter.Length || filter[pos] != '=')
                {
                    throw BadFilter(filter);
                }
                pos = SkipSpaces(filter, pos + 1);
                if (pos >= filter.Length || filter[pos] != '"')
                {
                    throw BadFilter(filter);
                }
                StringBuilder value = new StringBuilder();
                pos++;
                while (true)
                {
                    if (pos >= filter.Length)
                    {
                        throw BadFilter(filter);
                    }
                    if (filter[pos] == '"')
                    {
                        if (pos + 1 < filter.Length && filter[pos + 1] == '"')
                        {
                            value.Append('"');
                            pos += 2;
                            continue;
                        }
                        pos++;
                        break;
                    }
                    value.Append(filter[pos]);
                    pos++;
                }
                terms.Add(new KeyValuePair<string, string>(name, value.ToString()));

                pos = SkipSpaces(filter, pos);
                if (pos >= filter.Length)
                {
                    return terms;
                }
                if (string.Compare(filter, pos, "and", 0, 3, StringComparison.OrdinalIgnoreCase) != 0
                    || pos + 3 >= filter.Length || filter[pos + 3] != ' ')
                {
                    throw BadFilter(filter);
                }
                pos += 3;
            }
        }

        private static int SkipSpaces(string text, int pos)
        {
            while (pos < text.Length && text[pos] == ' ')
            {
                pos++;
            }
            return pos;
        }

        private static COMException BadFilter(string filter)
        {
            return new COMException("Cannot parse condition. Error at \"" + filter + "\".");
        }
    }
}
