// Stand-in for Outlook's interop (Microsoft.Office.Interop.Outlook): the application object, over the shared in-memory session.
namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        NameSpace GetNamespace(string Type);
        object CreateItem(OlItemType ItemType);
        string Version { get; }
    }

    public interface Application : _Application
    {
    }

    /// <summary>
    /// Every instance works on the one OutlookSession of the process, as every Application object
    /// of a running Outlook sees the same mailbox.
    /// </summary>
    public class ApplicationClass : Application
    {
        public string Version
        {
            get { return "16.0"; }
        }

        public NameSpace GetNamespace(string Type)
        {
            return new NameSpace();
        }

        /// <summary>
        /// A new unsaved item whose Parent is the default folder of its kind; Save() files it there.
        /// </summary>
        public object CreateItem(OlItemType ItemType)
        {
            return OutlookItem.Create(ItemType, OutlookSession.GetDefaultFolder(OutlookItem.DefaultFolderOf(ItemType)));
        }
    }
}
