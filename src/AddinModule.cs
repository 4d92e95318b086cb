using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// The add-in module Add-in Express starts inside Outlook. It registers the add-in pane
    /// (VOSMainForm) with the forms manager, puts "Create Dramezo Task" on the context menus of
    /// e-mails and contacts and, once the host reports start-up complete, hands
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
        private AddinExpress.MSO.ADXRibbonContextMenu adxRibbonContextMenu;
        private AddinExpress.MSO.ADXRibbonButton createTaskRibbonButton;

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

        /// <summary>
        /// Makes a task in no project for each e-mail and contact the user right-clicked, linked to
        /// it as Misc links the seeded examples; other items are skipped.
        /// </summary>
        private void createTaskRibbonButton_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            try
            {
                Outlook.Selection selection = (Outlook.Selection)control.Context;
                DataModel dataModel = DataModelStore.GetDataModel();
                for (int i = 1; i <= selection.Count; i++)
                {
                    object item = selection[i];
                    Outlook.MailItem mail = item as Outlook.MailItem;
                    Outlook.ContactItem contact = item as Outlook.ContactItem;
                    Task task = null;
                    if (mail != null)
                    {
                        task = new Task(mail.Subject);
                        task.EmailAttachment = TaskEmailAttachment.CreateFromMailItem(mail);
                        task.EmailAttachment.Order = dataModel.GetNextAvailableEmailTaskOrder();
                        task.EmailAttachment.AttachmentTask = task;
                    }
                    else if (contact != null)
                    {
                        task = new Task(contact.FullName);
                        task.ContactAttachment = TaskContactAttachment.createFromContact(contact);
                        task.ContactAttachment.Order = dataModel.GetNextAvailableContactTaskOrder();
                        task.ContactAttachment.AttachmentTask = task;
                    }
                    if (task != null)
                    {
                        dataModel.AddNewTask(task);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Exception while creating tasks from the selection", ex);
            }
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
            this.adxRibbonContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.createTaskRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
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
            // adxRibbonContextMenu
            // 
            this.adxRibbonContextMenu.ContextMenuNames.Add("Outlook.Explorer.ContextMenuMailItem");
            this.adxRibbonContextMenu.ContextMenuNames.Add("Outlook.Explorer.ContextMenuContactItem");
            this.adxRibbonContextMenu.Controls.Add(this.createTaskRibbonButton);
            // 
            // createTaskRibbonButton
            // 
            this.createTaskRibbonButton.Caption = "Create Dramezo Task";
            this.createTaskRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.createTaskRibbonButton_OnClick);
            // 
            // AddinModule
            // 
            this.AddinStartupComplete += new System.EventHandler(this.AddinModule_AddinStartupComplete);
        }
    }
}
