using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// The tasks, projects and contexts in memory, linked to each other, and the way they are
    /// stored: every add or update is written to the database, mirrored to Outlook where a task is
    /// concerned, and queued as a TrickleUpdate for the next sync.
    /// </summary>
    public class DataModel
    {
        public static string VERSION = ApplicationProperties.APPLICATION_VERSION;

        private List<Task> m_tasks = new List<Task>();
        private List<Project> m_projects = new List<Project>();
        private List<Context> m_contexts = new List<Context>();

        private TasksDBAdapter m_tasksDBAdapter = new TasksDBAdapter();
        private ProjectsDBAdapter m_projectsDBAdapter = new ProjectsDBAdapter();
        private ContextsDBAdapter m_contextsDBAdapter = new ContextsDBAdapter();
        private TaskContextsDBAdapter m_taskContextsDBAdapter = new TaskContextsDBAdapter();
        private EmailAttachmentsDBAdapter m_emailAttachmentsDBAdapter = new EmailAttachmentsDBAdapter();
        private ContactAttachmentsDBAdapter m_contactAttachmentsDBAdapter = new ContactAttachmentsDBAdapter();
        private TrickleLogDBAdapter m_trickleLogDBAdapter = new TrickleLogDBAdapter();

        private RecentOperations m_recentOperations = new RecentOperations();

        public RecentOperations RecentOperations
        {
            get { return m_recentOperations; }
        }

        /// <summary>
        /// Replaces the model with the database's content. Tasks are linked to their project by
        /// RawProjectId, to their contexts through the Task_Contexts rows, and to their email and
        /// contact attachments (in both directions) by the attachment's RawTaskId. Rows that point
        /// to a missing task or context are left out.
        /// </summary>
        public void LoadFromDB()
        {
            m_projects = m_projectsDBAdapter.getAllProjects();
            m_contexts = m_contextsDBAdapter.getAllContexts();
            m_tasks = m_tasksDBAdapter.GetAllTasks();

            Dictionary<int, Project> projectsById = new Dictionary<int, Project>();
            foreach (Project project in m_projects)
            {
                projectsById[project.Id] = project;
            }

            Dictionary<int, Context> contextsById = new Dictionary<int, Context>();
            foreach (Context context in m_contexts)
            {
                contextsById[context.Id] = context;
            }

            Dictionary<int, Task> tasksById = new Dictionary<int, Task>();
            foreach (Task task in m_tasks)
            {
                tasksById[task.Id] = task;

                Project project;
                if (task.RawProjectId != 0 && projectsById.TryGetValue(task.RawProjectId, out project))
                {
                    task.Project = project;
                }
            }

            foreach (TaskContext taskContext in m_taskContextsDBAdapter.GetAll())
            {
                Task task;
                Context context;
                if (tasksById.TryGetValue(taskContext.RawTaskId, out task) && contextsById.TryGetValue(taskContext.RawContextId, out context))
                {
                    taskContext.Task = task;
                    taskContext.Context = context;
                    task.TaskContexts.Add(taskContext);
                }
            }

            foreach (TaskEmailAttachment emailAttachment in m_emailAttachmentsDBAdapter.GetAll())
            {
                Task task;
                if (tasksById.TryGetValue(emailAttachment.RawTaskId, out task))
                {
                    emailAttachment.AttachmentTask = task;
                    task.EmailAttachment = emailAttachment;
                }
            }

            foreach (TaskContactAttachment contactAttachment in m_contactAttachmentsDBAdapter.GetAll())
            {
                Task task;
                if (tasksById.TryGetValue(contactAttachment.RawTaskId, out task))
                {
                    contactAttachment.AttachmentTask = task;
                    task.ContactAttachment = contactAttachment;
                }
            }
        }

        /// <summary>
        /// A copy of the model's list: adding to or sorting it does not change the model.
        /// </summary>
        public List<Task> GetTasks()
        {
            return new List<Task>(m_tasks);
        }

        public List<Project> GetProjects()
        {
            return new List<Project>(m_projects);
        }

        public List<Context> GetContexts()
        {
            return new List<Context>(m_contexts);
        }

        /// <summary>
        /// The tasks that have an email attachment.
        /// </summary>
        public List<Task> GetEmailTasks()
        {
            return m_tasks.FindAll(t => t.EmailAttachment != null);
        }

        /// <summary>
        /// The tasks that have a contact attachment.
        /// </summary>
        public List<Task> GetContactTasks()
        {
            return m_tasks.FindAll(t => t.ContactAttachment != null);
        }

        /// <summary>
        /// Stores a new task with its context links and attachments. The task is first mirrored
        /// into Outlook's Tasks folder, so its entry id is stored with it. The contexts and
        /// the project it refers to must already be stored.
        /// </summary>
        public void AddNewTask(Task task)
        {
            AddNativeTask(task);

            m_tasksDBAdapter.InsertTask(task);
            m_tasks.Add(task);
            QueueTrickle(task, TrickleUpdate.TrickleObjectType.Task, TrickleUpdate.TrickleOperationType.Add);

            foreach (TaskContext taskContext in task.TaskContexts)
            {
                taskContext.Task = task;
                taskContext.RawTaskId = task.Id;
                taskContext.RawContextId = taskContext.Context.Id;
                m_taskContextsDBAdapter.Insert(taskContext);
                QueueTrickle(taskContext, TrickleUpdate.TrickleObjectType.TaskContext, TrickleUpdate.TrickleOperationType.Add);
            }

            TaskContactAttachment contactAttachment = task.ContactAttachment;
            if (contactAttachment != null)
            {
                contactAttachment.AttachmentTask = task;
                contactAttachment.RawTaskId = task.Id;
                m_contactAttachmentsDBAdapter.Insert(contactAttachment);
                QueueTrickle(contactAttachment, TrickleUpdate.TrickleObjectType.ContactAttachment, TrickleUpdate.TrickleOperationType.Add);
            }

            TaskEmailAttachment emailAttachment = task.EmailAttachment;
            if (emailAttachment != null)
            {
                emailAttachment.AttachmentTask = task;
                emailAttachment.RawTaskId = task.Id;
                m_emailAttachmentsDBAdapter.Insert(emailAttachment);
                QueueTrickle(emailAttachment, TrickleUpdate.TrickleObjectType.EmailAttachment, TrickleUpdate.TrickleOperationType.Add);
            }
        }

        /// <summary>
        /// Writes the task's row, and its Outlook item too when updateNativeTask is set, then
        /// queues the change for sync.
        /// </summary>
        public void UpdateTaskInDB(Task task, bool updateNativeTask)
        {
            m_tasksDBAdapter.UpdateTask(task);

            if (updateNativeTask)
            {
                try
                {
                    new TaskItemSynchronizer().UpdateNativeTask(task);
                }
                catch (Exception ex)
                {
                    Logger.GetInstance().Error(GetType().Name, "Error updating the Outlook task of a task", ex);
                }
            }

            QueueTrickle(task, TrickleUpdate.TrickleObjectType.Task, TrickleUpdate.TrickleOperationType.Update);
        }

        public void AddProjectInDB(Project project)
        {
            m_projectsDBAdapter.InsertProject(project);
            m_projects.Add(project);
            QueueTrickle(project, TrickleUpdate.TrickleObjectType.Project, TrickleUpdate.TrickleOperationType.Add);
        }

        public void AddContextInDB(Context context)
        {
            m_contextsDBAdapter.InsertContext(context);
            m_contexts.Add(context);
            QueueTrickle(context, TrickleUpdate.TrickleObjectType.Context, TrickleUpdate.TrickleOperationType.Add);
        }

        /// <summary>
        /// One more than the highest project order among the project's tasks; 1 for an empty
        /// project.
        /// </summary>
        public int GetNextAvailableProjectOrder(Project project)
        {
            return NextOrder(task => task.isAssignedToProject() && IsSameObject(task.Project, project), task => task.ProjectOrder);
        }

        /// <summary>
        /// One more than the highest context order among the links to that context.
        /// </summary>
        public int GetNextAvailableContextOrder(Context context)
        {
            int maxOrder = 0;
            foreach (Task task in m_tasks)
            {
                foreach (TaskContext taskContext in task.TaskContexts)
                {
                    if (taskContext.Context != null && IsSameObject(taskContext.Context, context))
                    {
                        maxOrder = Math.Max(maxOrder, taskContext.ContextOrder);
                    }
                }
            }
            return maxOrder + 1;
        }

        /// <summary>
        /// One more than the highest date order among the day tasks due on that date (the time of
        /// day plays no part).
        /// </summary>
        public int GetNextAvailableDateOrder(DateTime date)
        {
            return NextOrder(task => task.isDayTask() && task.DueDate.Date == date.Date, task => task.DateOrder);
        }

        public int GetNextAvailableNextActionsOrder()
        {
            return NextOrder(task => task.IsNextAction, task => task.NextActionsOrder);
        }

        public int GetNextAvailableEmailTaskOrder()
        {
            return NextOrder(task => task.EmailAttachment != null, task => task.EmailAttachment.Order);
        }

        public int GetNextAvailableContactTaskOrder()
        {
            return NextOrder(task => task.ContactAttachment != null, task => task.ContactAttachment.Order);
        }

        public int GetNextAvailableTaskOrder()
        {
            return NextOrder(task => true, task => task.TaskOrder);
        }

        /// <summary>
        /// The task mirrored by the Outlook item with that entry id; null when none is, or when the
        /// entry id is null or empty.
        /// </summary>
        public Task FindTaskByEntryId(string entryId)
        {
            if (string.IsNullOrEmpty(entryId))
            {
                return null;
            }
            return m_tasks.Find(t => t.EntryId == entryId);
        }

        /// <summary>
        /// Takes a task created in Outlook into the model: its subject, body, completion, due date,
        /// reminder (kept only with a due date, as the database keeps it) and entry id. The item
        /// already exists, so no Outlook item is created for it.
        /// </summary>
        public void NewOutlookTaskAdded(Outlook.TaskItem taskItem)
        {
            Task task = new Task(taskItem.Subject);
            task.Note = taskItem.Body;
            task.Completed = taskItem.Complete;
            task.EntryId = taskItem.EntryID;
            if (taskItem.DueDate != Task.DATE_NONE)
            {
                task.DueDate = taskItem.DueDate;
                task.DateOrder = GetNextAvailableDateOrder(task.DueDate);
                if (taskItem.ReminderSet)
                {
                    task.Reminder = taskItem.ReminderTime;
                }
            }

            m_tasksDBAdapter.InsertTask(task);
            m_tasks.Add(task);
            QueueTrickle(task, TrickleUpdate.TrickleObjectType.Task, TrickleUpdate.TrickleOperationType.Add);
        }

        internal TrickleLogDBAdapter GetTrickleLogDBAdapter()
        {
            return m_trickleLogDBAdapter;
        }

        internal EmailAttachmentsDBAdapter GetEmailAttachmentsDBAdapter()
        {
            return m_emailAttachmentsDBAdapter;
        }

        internal ContactAttachmentsDBAdapter GetContactAttachmentsDBAdapter()
        {
            return m_contactAttachmentsDBAdapter;
        }

        /// <summary>
        /// Mirrors a new task into Outlook's Tasks folder, which sets task.EntryId. A failure is
        /// logged and the task is stored without an Outlook item. The synchronizer is not
        /// disposed: its folder and items wrappers are left to the runtime, as in UpdateTaskInDB.
        /// </summary>
        private void AddNativeTask(Task task)
        {
            try
            {
                new TaskItemSynchronizer().AddNativeTask(task);
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Error creating the Outlook task of a new task", ex);
            }
        }

        private void QueueTrickle(DramezoObject changedObject, TrickleUpdate.TrickleObjectType objectType, TrickleUpdate.TrickleOperationType operationType)
        {
            TrickleUpdate trickle = new TrickleUpdate();
            trickle.ObjectId = changedObject.Id;
            trickle.ObjectGlobalId = changedObject.GlobalId;
            trickle.ObjectType = objectType;
            trickle.OperationType = operationType;
            trickle.Object = changedObject;
            m_trickleLogDBAdapter.Insert(trickle);
        }

        /// <summary>
        /// One more than the highest order among the model's tasks that count; 1 when none does.
        /// </summary>
        private int NextOrder(Predicate<Task> counts, Func<Task, int> order)
        {
            int maxOrder = 0;
            foreach (Task task in m_tasks)
            {
                if (counts(task))
                {
                    maxOrder = Math.Max(maxOrder, order(task));
                }
            }
            return maxOrder + 1;
        }

        /// <summary>
        /// The same instance, or two stored objects (id not 0) with the same id.
        /// </summary>
        private static bool IsSameObject(DramezoObject a, DramezoObject b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            return ReferenceEquals(a, b) || (a.Id != 0 && a.Id == b.Id);
        }
    }
}
