using System;
using System.Globalization;
using System.Xml;

namespace TasksAndProjectsOutlookAddin.VOS
{
    /// <summary>
    /// Writes the sync block that an old-model project keeps at the top of its Outlook task's body.
    /// </summary>
    public class DataModelParser
    {
        private const string SYNC_BLOCK_BEGIN = "BEGIN _dramezo_";
        private const string SYNC_BLOCK_END = "END _dramezo_";

        /// <summary>
        /// The project's id, name and star as one Project element with Id, Name and Star children,
        /// on its own line between the "BEGIN _dramezo_" and "END _dramezo_" lines. It ends with a
        /// line break, so text appended after it starts on its own line.
        /// </summary>
        public static string getProjectSyncXmlStr(Project project)
        {
            XmlDocument doc = Utils.CreateXmlDoc();
            XmlElement projectElem = doc.CreateElement("Project");
            doc.AppendChild(projectElem);
            AppendTextElement(projectElem, "Id", project.Id.ToString(CultureInfo.InvariantCulture));
            AppendTextElement(projectElem, "Name", project.Name);
            AppendTextElement(projectElem, "Star", project.Star ? "true" : "false");

            return SYNC_BLOCK_BEGIN + "\r\n" + doc.OuterXml + "\r\n" + SYNC_BLOCK_END + "\r\n";
        }

        private static void AppendTextElement(XmlElement parent, string name, string value)
        {
            XmlElement elem = parent.OwnerDocument.CreateElement(name);
            elem.InnerText = value ?? "";
            parent.AppendChild(elem);
        }
    }
}
