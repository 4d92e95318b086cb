/*
 * Seeds a new data store with starter projects, a context and tutorial tasks. It also defines a
 * shared placeholder project, a holder for server messages, and a parser for the XML reply to a
 * registration request. Prepopulator writes everything through the DataModel it is given: projects
 * and the context are stored first, then each task gets its project and the next free project
 * order before it is added. RegistrationResponseParser loads the reply and lets
 * SystemMessageChecker short-circuit it. Otherwise it builds a RegistrationResponse from the
 * status attribute, two child text values and an optional subscription element that
 * SubscriptionResponseParser reads.
 */
using System;
using System.Linq;
using System.Xml;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Writes starter content through the given data model and keeps no state of its own besides
    /// that reference.
    /// </summary>
    class Prepopulator
    {
        /// <summary>
        /// Target of every insert here and the source of every order number given to the starter
        /// projects' tasks, attachments and contexts.
        /// </summary>
        private DataModel m_dataModel;

        public Prepopulator(DataModel dataModel)
        {
            this.m_dataModel = dataModel;
            
        }

        /// <summary>
        /// Both projects and the context are stored before any task refers to them, and the Star
        /// flag is set on the second project and the context before they are stored. Tasks in the
        /// first project only carry notes or sample attachments. In the second project, the first
        /// three tasks become next actions and the first two of those are also due today.
        /// </summary>
        public void PrepopulateInitialTasks()
        {
            Project exploreProject = new Project("Dramezo Outlook Add-In: Explore Features");
            Project getStartedProject = new Project("Dramezo Outlook Add-In: Get Started");
            getStartedProject.Star = true;
            m_dataModel.AddProjectInDB(getStartedProject);
            m_dataModel.AddProjectInDB(exploreProject);
            Context onOutlookContext = new Context("On Outlook");
            onOutlookContext.Star = true;
            m_dataModel.AddContextInDB(onOutlookContext);
            // Each task is passed to AddTaskForProject right after it is filled in, so project
            // order numbers are requested in the order the tasks appear here.
            Task task0 = new Task("Double-click each task below, view instructions in the Notes field");
            AddTaskForProject(task0,exploreProject);

            Task task1 = new Task("Quick Add: enter tasks quickly");
            task1.Note = "The Quick Add field lets you enter new tasks quickly, one after the other. "
                +"Just type in the new task and press ENTER.";
            AddTaskForProject(task1, exploreProject);

            Task task2 = new Task("Next Actions");
            task2.Note = "Right-click on a task and select \"Mark Next Action\" from the context menu. "
                +Environment.NewLine+Environment.NewLine
                +"Next actions will appear in the Next Actions view";
            AddTaskForProject(task2, exploreProject);

            Task task3 = new Task("Multiple Contexts");
            task3.Note = "You can assign a task to as many contexts as you want. Open a task for edit by either double-clicking or "
                +"clicking on the \"Edit Task\" button in the task's row in the grid."
                +Environment.NewLine+Environment.NewLine
                +"Click on the Edit button next to \"Contexts\" to open the Context Editor";
            AddTaskForProject(task3, exploreProject);

            Task task4 = new Task("In-Basket");
            task4.Note = "The Dramezo In-Basket displays all your unassigned, non-completed tasks. "
                +Environment.NewLine+Environment.NewLine
                +"Not sure which project, context or day to file a new task in? No problem! Just enter it in your Dramezo In-Basket for later review. ";
            AddTaskForProject(task4, exploreProject);

            Task task5 = new Task("Day View");
            task5.Note = "The Day View displays all your tasks and appointments for a given day. "+Environment.NewLine
                +"You can assign a task for a specific day by giving it a date from the Edit Task dialog: double-click on a task or click \"Edit Task\".";
            AddTaskForProject(task5, exploreProject);

            Task task8 = new Task("Search");
            task8.Note = "Find any task you are looking for with Dramezo's fast iterative search. The search is available from the All Tasks tab.";
            AddTaskForProject(task8, exploreProject);

            Task taska = new Task("Hide Completed Tasks");
            taska.Note = "You can keep all completed tasks hidden by selecting \"Hide Completed\" from the menu."
                +Environment.NewLine+Environment.NewLine
                +"To see your completed tasks again select \"Show Completed\" from the same place.";
            AddTaskForProject(taska, exploreProject);

            Task task9 = new Task("Reorder Tasks");
            task9.Note = "You can reorder the tasks in any project, context or day as well as in the In-Basket and Next Actions views by selecting using the green Up and Down buttons at the top.";

            AddTaskForProject(task9, exploreProject);

            Task task10 = new Task("How-To: Create Contact Tasks");
            task10.Note = "You can create a contact task with the Dramezo Outlook Add-In in one of two ways:"+Environment.NewLine+
                Environment.NewLine+
                "1. Go to Contacts, right-click on the selected contact and select \"Create Dramezo Task\" from the context menu.";
            task10.Note = task10.Note + Environment.NewLine;
            task10.Note = task10.Note + "2. "
                +"Double-click a contact to open it in separate window. Click on \"Create Dramezo Task\" button on the ribbon toolbar.";
            // The sample contact gets an empty EntryId, so TaskContactAttachment.DisplayContact
            // skips the entry id lookup and searches the Outlook contacts by first, last and
            // company name instead.
            TaskContactAttachment ca = new TaskContactAttachment();
            ca.EntryId = "";
            ca.FirstName = "Contact";
            ca.LastName = "Name";
            ca.CompanyName = "Example Inc.";
            ca.ContactName = "[EXAMPLE] Contact Name";
            // Contact attachments draw their order from their own counter in the data model,
            // separate from the email attachment counter used below.
            ca.Order = m_dataModel.GetNextAvailableContactTaskOrder();
            // Attachment and task point to each other: AttachmentTask on the attachment and
            // ContactAttachment on the task.
            ca.AttachmentTask = task10;
            task10.ContactAttachment = ca;
            AddTaskForProject(task10, exploreProject);

            Task task11 = new Task("How-To: Create Email Tasks");
            task11.Note = "You can easily create an email task with the Dramezo Outlook Add-In in one of two ways:" + Environment.NewLine +
                Environment.NewLine +
                "1.Right-click on any email in Outlook and select \"Create Dramezo Task\" from the context menu.";
            task11.Note = task11.Note + Environment.NewLine;
            task11.Note = task11.Note + "2. "
                + "Open the email to view it in a separate window by double-clicking it. Click on \"Create Dramezo Task\" button on the ribbon toolbar.";
            // The email attachment is built with two empty constructor arguments, then filled with
            // sample values and linked both ways to its task like the contact attachment above.
            TaskEmailAttachment ta = new TaskEmailAttachment("","");
            ta.Subject = "[EXAMPLE] Email Subject";
            ta.Summary = "[EXAMPLE] Your can view a summary of the email here";
            ta.Timestamp = "Tue, Oct 21, 2014 10:35:11 AM";
            ta.FromName = "Dramezo Customer Support";
            ta.FromEmail = "support@meltevio.com";
            ta.Order = m_dataModel.GetNextAvailableEmailTaskOrder();
            ta.AttachmentTask = task11;
            task11.EmailAttachment = ta;
            AddTaskForProject(task11, exploreProject);

            Task task12 = new Task("Delegate");
            task12.Note = "You can delegate an entire project or context directly from the Dramezo Outlook Add-In. Simply right-click a select \"Delegate\" from the menu and "+
                "Dramezo will create a delegation email ready for you to send to whoever you want to delegate it to.";
            AddTaskForProject(task12, exploreProject);


            Task taskcreds = new Task("Login/Register for Sync on Outlook");
            taskcreds.Note = "Click on the blue Sync button at the top. Enter your email and password, or register on the Register tab.";
            // A next action dated today takes three slots, each from its own counter: one in the
            // next actions list, one among today's dated tasks and one in the On Outlook context.
            taskcreds.IsNextAction = true;
            taskcreds.NextActionsOrder = m_dataModel.GetNextAvailableNextActionsOrder();
            taskcreds.DueDate = DateTime.Now;
            taskcreds.DateOrder = m_dataModel.GetNextAvailableDateOrder(DateTime.Now);
            taskcreds.AddContext(onOutlookContext, m_dataModel.GetNextAvailableContextOrder(onOutlookContext));
            AddTaskForProject(taskcreds, getStartedProject);

            Task taskSync = new Task("Sync");
            taskSync.Note = "Click on the blue Sync button to perform a sync.";
            // Same setup as the task above, but without a context, so it takes no context order.
            taskSync.IsNextAction = true;
            taskSync.NextActionsOrder= m_dataModel.GetNextAvailableNextActionsOrder();
            taskSync.DueDate= DateTime.Now;
            taskSync.DateOrder = m_dataModel.GetNextAvailableDateOrder(DateTime.Now);
            AddTaskForProject(taskSync, getStartedProject);

            Task taskOnPhone = new Task("Download Dramezo on your BlackBerry 10");
            taskOnPhone.Note = "Install the Dramezo Outlook Suite beta on your BlackBerry 10 from BlackBerry World: "+
                "http://appworld.blackberry.com/webstore/content/51051890";
            // A next action only, with no due date, date order or context.
            taskOnPhone.IsNextAction = true;
            taskOnPhone.NextActionsOrder = m_dataModel.GetNextAvailableNextActionsOrder();
            AddTaskForProject(taskOnPhone, getStartedProject);

            Task taskImport = new Task("Import Old Outlook Tasks");
            taskImport.Note = "The Dramezo Outlook Add-In automatically imports any new tasks that you create in Outlook. "
                +Environment.NewLine
                +"To import your older Outlook tasks that were created before you installed the Dramezo Outlook Add-In, right-click"
                +" on any task list, go to Settings->Outlook Tasks."+Environment.NewLine;
            taskImport.Note = taskImport.Note + "The Dramezo Outlook Add-In automatically imports any new tasks created in Outlook.";
            AddTaskForProject(taskImport, getStartedProject);

            Task taskMore = new Task("Find more info online");
            taskMore.Note = "For more info please visit http://www.meltevio.com/gtdoutlook/";
            AddTaskForProject(taskMore, getStartedProject);
        }

        /// <summary>
        /// Sets the project and the next free order within that project, then stores the task. Both
        /// are set before AddNewTask, so the task reaches the data model with them already in
        /// place.
        /// </summary>
        private void AddTaskForProject(Task task, Project project)
        {
            task.Project = project;
            task.ProjectOrder = m_dataModel.GetNextAvailableProjectOrder(project);
            m_dataModel.AddNewTask(task);
        }
    }

    /// <summary>
    /// Placeholder project with id 0 and the name "&lt;New Project&gt;". The private constructor
    /// lets only the static field create it, so Instance always returns that one shared object.
    /// </summary>
    public class NewProject : Project
    {
        public static NewProject Instance {
            get { return _instance; }
        }

        private NewProject()
        {
            _id = 0;
            this.m_Name = "<New Project>";
        }

        /// <summary>
        /// Created once, when the class is first initialized.
        /// </summary>
        private static NewProject _instance = new NewProject();

    }

    /// <summary>
    /// Holds a message type code and the server's message text as public fields.
    /// SystemMessageChecker returns one, and RegistrationResponseParser attaches it to a response.
    /// </summary>
    class SystemMessage
    {
        public int type;
        public string serverMessage;

        public SystemMessage(int messageType, string servMsg)
        {
            this.type = messageType;
            this.serverMessage = servMsg;
        }
    }

    class RegistrationResponseParser
    {
        private static String ELEMENT_REG_RESPONSE = "RegistrationResponse";
        private static String ELEMENT_CLIENT_TOKEN = "ClientToken";
        private static String ATTRIB_REG_STATUS = "Status";
        private static String ELEMENT_MESSAGE = "Message";

        /// <summary>
        /// Malformed XML is logged in full and the exception is rethrown. A system message takes
        /// precedence: the response then carries STATUS_SYSTEM_MESSAGE and the message, and none of
        /// the other fields set below. Otherwise the root must be RegistrationResponse with a
        /// non-empty Status attribute, or ArgumentException is thrown.
        /// </summary>
        public RegistrationResponse ParseResponse(String responseStr)
        {
            System.Xml.XmlDocument xmlDoc = Utils.CreateXmlDoc();
            try
            {
                xmlDoc.LoadXml(responseStr);
            }
            catch (System.Xml.XmlException e)
            {
                Logger.GetInstance().Error("Error parsing registration response XML: " + responseStr);
                throw e;
            }

            SystemMessageChecker checker = new SystemMessageChecker();
            SystemMessage message = checker.CheckForSystemMessage(xmlDoc);
            if (message != null)
            {
                RegistrationResponse response = new RegistrationResponse(RegistrationResponse.STATUS_SYSTEM_MESSAGE);
                response.SysMessage = message;
                return response;
            }

            // Called on the document with a bare element name, SelectSingleNode matches only the
            // root element, so a reply whose root has any other name is rejected here.
            XmlNode regResponseNode = xmlDoc.SelectSingleNode(ELEMENT_REG_RESPONSE);
            if (regResponseNode == null)
            {
                Logger.GetInstance().Error("XML parsing error: could not find element " + ELEMENT_REG_RESPONSE + "XML=" + responseStr);
                throw new System.ArgumentException();
            }
            XmlAttributeCollection attribs = regResponseNode.Attributes;
            XmlNode regStatusAttrib = attribs.GetNamedItem(ATTRIB_REG_STATUS);
            if (regStatusAttrib == null || String.IsNullOrEmpty(regStatusAttrib.Value))
            {
                Logger.GetInstance().Error("XML parsing error: could not find attribute " + ATTRIB_REG_STATUS + "XML=" + responseStr);
                throw new System.ArgumentException();
            }

            // Status must be an integer. For example, Status="1" yields a response built with 1,
            // while a non-numeric value makes Int32.Parse throw FormatException.
            RegistrationResponse returnResponse = new RegistrationResponse(Int32.Parse(regStatusAttrib.Value));
            returnResponse.Message = Utils.ExtractTextNodeValue(regResponseNode, ELEMENT_MESSAGE);
            returnResponse.ClientToken = Utils.ExtractTextNodeValue(regResponseNode, ELEMENT_CLIENT_TOKEN);
            // The subscription element is optional. When present, it is attached only if its
            // parser reports no processing error; otherwise SubscriptionStatus keeps whatever the
            // constructor gave it.
            XmlNode subscriptionNode = regResponseNode.SelectSingleNode(SubscriptionResponseParser.XML_ELEMENT_SUBSCRIPTION);
            if (subscriptionNode != null)
            {
                SubscriptionResponseParser parser = new SubscriptionResponseParser();
                SubscriptionStatusResponse subscrStatusResponse = parser.ExtractSubscriptionStatusResponse(subscriptionNode);
                if (!subscrStatusResponse.HasProcessingError)
                    returnResponse.SubscriptionStatus = subscrStatusResponse;
            }
            
            return returnResponse;
        }
    }
}
