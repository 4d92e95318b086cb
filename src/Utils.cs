using System.Xml;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// XML helpers for the server's replies.
    /// </summary>
    class Utils
    {
        /// <summary>
        /// An empty document that resolves no external resources, such as a DTD named in the
        /// reply.
        /// </summary>
        public static XmlDocument CreateXmlDoc()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            return doc;
        }

        /// <summary>
        /// The text of the node's child element with the given name, or null when there is no such
        /// child.
        /// </summary>
        public static string ExtractTextNodeValue(XmlNode node, string name)
        {
            XmlNode child = node.SelectSingleNode(name);
            if (child == null)
            {
                return null;
            }
            return child.InnerText;
        }
    }
}
