using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// The add-in module Add-in Express starts inside Outlook. It registers the add-in pane
    /// (VOSMainForm) with the forms manager and, once the host reports start-up complete, hands
    /// the Outlook application to the rest of the add-in and starts DramezoApp.
    /// </summary>
    public class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        private static AddinModule _instance;
        private static Outlook._Application _outlookAppStatic;
        private static string _tasksFolderStoreID;

        private System.ComponentModel.IContainer components;
        private AddinExpress.OL.ADXOlFormsManager adxOlFormsManager;
        private AddinExpress.OL.ADXOlFormsCollectionItem adxOlFormsCollectionItem1;

        public AddinModule()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null until the host has raised start-up complete.
        /// </summary>
        public static AddinModule Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The host's Outlook application, for code that has no module at hand; null until
        /// start-up complete.
        /// </summary>
        public static Outlook._Application OutlookAppStatic
        {
            get { return _outlookAppStatic; }
        }

        /// <summary>
        /// StoreID of the default Tasks folder, passed to GetItemFromID when task items are
        /// looked up by entry id.
        /// </summary>
        public static string TasksFolderStoreID
        {
            get { return _tasksFolderStoreID; }
        }

        public Outlook.Application OutlookApp
        {
            get { return (Outlook.Application)HostApplication; }
        }

        /// <summary>
        /// The statics are set before DramezoApp is created, since its start-up mirrors tasks to
        /// Outlook through them.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            _instance = this;
            _outlookAppStatic = OutlookApp;

            Outlook.NameSpace ns = OutlookApp.GetNamespace("MAPI");
            Outlook.MAPIFolder tasksFolder = ns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderTasks);
            _tasksFolderStoreID = tasksFolder.StoreID;

            DataModelStore.OutlookApplication = OutlookApp;

            DramezoApp.Instance = new DramezoApp();
            DramezoApp.Instance.PerformSubscriptionStatusInit();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.adxOlFormsManager = new AddinExpress.OL.ADXOlFormsManager(this.components);
            this.adxOlFormsCollectionItem1 = new AddinExpress.OL.ADXOlFormsCollectionItem();
            // 
            // adxOlFormsManager
            // 
            this.adxOlFormsManager.Items.Add(this.adxOlFormsCollectionItem1);
            this.adxOlFormsManager.SetComponent(this);
            // 
            // adxOlFormsCollectionItem1
            // 
            this.adxOlFormsCollectionItem1.FormClassName = typeof(VOSMainForm).FullName;
            // 
            // AddinModule
            // 
            this.AddinStartupComplete += new System.EventHandler(this.AddinModule_AddinStartupComplete);
        }
    }
}
