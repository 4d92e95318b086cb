/*
 * Fills the add-in pane from the data model held by DataModelStore. LoadData builds the project
 * list, and each change of selected project rebuilds the task list from all of the model's tasks,
 * filtered by project and by the hide-completed setting. The note box follows the task selection.
 * Most menu and double-click jobs run through RunOfficeJob, so their exceptions are logged and not
 * raised. The sync button hands off to SyncController.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// The add-in pane's content: the projects of the data model (starred first) and the In-Basket of
    /// unassigned tasks, the tasks of the selected one in project order with the selected task's note,
    /// a button that starts a sync, and the right-click menus that start the task and project jobs.
    /// </summary>
    public class VOSControl : UserControl
    {
        /// <summary>
        /// Owns the two context menus, which are created with it, so Dispose releases them together
        /// with the control.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private SplitContainer splitContainer;
        private Label projectsLabel;
        private ListBox projectsListBox;
        private Label tasksLabel;
        private ListBox tasksListBox;
        private TextBox noteTextBox;
        private ContextMenuStrip tasksContextMenu;
        private ToolStripMenuItem hideCompletedMenuItem;
        private ToolStripMenuItem settingsMenuItem;
        private ToolStripMenuItem outlookTasksMenuItem;
        private ToolStripMenuItem sendFeedbackMenuItem;
        private ToolStripMenuItem manageSubscriptionMenuItem;
        private ContextMenuStrip projectsContextMenu;
        private ToolStripMenuItem delegateMenuItem;
        private ToolStripMenuItem exportToWordMenuItem;
        private Panel buttonPanel;
        private Button syncButton;
        /// <summary>
        /// Stays null until LoadData runs. projectsListBox_SelectedIndexChanged checks it, so
        /// selection events raised before then are ignored.
        /// </summary>
        private ProjectBindingList m_projects;
        /// <summary>
        /// Listed after the sorted projects; it stands for the tasks that belong to no project, such
        /// as those imported from Outlook.
        /// </summary>
        private Project m_inBasket = new Project("In-Basket");

        public VOSControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the projects from the data model in DataModelStore, which must be set. The list is
        /// sorted before it is bound, because ApplyTheSort raises no change notice.
        /// </summary>
        public void LoadData()
        {
            ProjectBindingList projects = new ProjectBindingList();
            foreach (Project project in DataModelStore.GetDataModel().GetProjects())
            {
                projects.Add(project);
            }
            projects.ApplyTheSort();
            // Added after the sort so the In-Basket always comes last. The same instance is reused
            // on every reload, and TasksOfSelectedProject compares against it by reference.
            projects.Add(m_inBasket);
            m_projects = projects;

            projectsListBox.DisplayMember = "Name";
            // m_projects is assigned before binding, so a SelectedIndexChanged raised by the
            // binding already finds data. The explicit call below covers a bind that raises none.
            projectsListBox.DataSource = m_projects;
            ShowTasksOfSelectedProject();
        }

        /// <summary>
        /// All tasks of the selected project, completed ones included, in project order.
        /// </summary>
        private List<Task> TasksOfSelectedProject()
        {
            List<Task> projectTasks = new List<Task>();
            Project selectedProject = projectsListBox.SelectedItem as Project;
            if (selectedProject != null)
            {
                // The In-Basket maps to a null project, so it collects the tasks whose Project is
                // null. Other projects are matched with ==.
                Project taskProject = selectedProject == m_inBasket ? null : selectedProject;
                foreach (Task task in DataModelStore.GetDataModel().GetTasks())
                {
                    if (task.Project == taskProject)
                    {
                        projectTasks.Add(task);
                    }
                }
                // Sorts ascending, so orders 3, 1, 2 come out as 1, 2, 3. List.Sort is not stable,
                // so tasks with equal ProjectOrder can appear in any order.
                projectTasks.Sort(delegate(Task a, Task b) { return a.ProjectOrder.CompareTo(b.ProjectOrder); });
            }
            return projectTasks;
        }

        private void ShowTasksOfSelectedProject()
        {
            List<Task> projectTasks = TasksOfSelectedProject();
            bool hideCompleted = VOSSettings.GetInstance().HideCompleted;
            if (hideCompleted)
            {
                // Filtering happens here and not in TasksOfSelectedProject, so Delegate and Export
                // still receive completed tasks.
                projectTasks.RemoveAll(delegate(Task task) { return task.Completed; });
            }
            // The text names the action a click will take, which is the opposite of the current
            // setting.
            hideCompletedMenuItem.Text = hideCompleted ? "Show Completed" : "Hide Completed";

            tasksListBox.DisplayMember = "Name";
            // A new list is bound each time, so the list box holds a snapshot, and later model
            // changes appear only on the next refresh.
            tasksListBox.DataSource = projectTasks;
            // Called directly because rebinding need not raise the event. The note must follow the
            // new selection, or be cleared when the list is empty.
            tasksListBox_SelectedIndexChanged(tasksListBox, EventArgs.Empty);
        }

        private void tasksListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Task selectedTask = tasksListBox.SelectedItem as Task;
            noteTextBox.Text = selectedTask == null ? "" : selectedTask.Note;
        }

        /// <summary>
        /// Opens the selected task's linked contact or e-mail; a task with neither does nothing.
        /// </summary>
        private void tasksListBox_DoubleClick(object sender, EventArgs e)
        {
            Task selectedTask = tasksListBox.SelectedItem as Task;
            if (selectedTask == null)
            {
                return;
            }
            // When a task has both a contact and an e-mail, the contact is opened.
            RunOfficeJob("displaying the task's contact or email", delegate
            {
                if (selectedTask.ContactAttachment != null)
                {
                    selectedTask.ContactAttachment.DisplayContact();
                }
                else if (selectedTask.EmailAttachment != null)
                {
                    selectedTask.EmailAttachment.FindAndDisplayEmailItem();
                }
            });
        }

        /// <summary>
        /// Runs a job that calls into Outlook or Word, logging what it throws so the pane goes on.
        /// </summary>
        private void RunOfficeJob(string jobDescription, MethodInvoker job)
        {
            try
            {
                // Any Exception from the job is caught, so a failed Office call ends only that job
                // and leaves the pane usable.
                job();
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(this.GetType().Name, "Exception while " + jobDescription, ex);
            }
        }

        private void hideCompletedMenuItem_Click(object sender, EventArgs e)
        {
            VOSSettings settings = VOSSettings.GetInstance();
            // Toggled and saved before the redraw, which reads the setting back from VOSSettings.
            settings.ToggleHideCompleted();
            settings.Save();
            ShowTasksOfSelectedProject();
        }

        /// <summary>
        /// The import reports completion before it releases its Outlook objects, so the lists are
        /// reloaded and the count is shown from its completion event.
        /// </summary>
        private void outlookTasksMenuItem_Click(object sender, EventArgs e)
        {
            OutlookTaskImporter importer = new OutlookTaskImporter();
            // The handler is attached before the import starts, so a completion raised during
            // ImportOutlookTasks is not missed.
            importer.TaskImportComplete += delegate
            {
                LoadData();
                MessageBox.Show(importer.ImportedTasksCount + " Outlook tasks imported.");
            };
            RunOfficeJob("importing Outlook tasks", importer.ImportOutlookTasks);
        }

        private void sendFeedbackMenuItem_Click(object sender, EventArgs e)
        {
            RunOfficeJob("composing the feedback email", DramezoUtil.sendFeedbackEmail);
        }

        private void manageSubscriptionMenuItem_Click(object sender, EventArgs e)
        {
            // Runs outside RunOfficeJob, so its exceptions reach the caller.
            DramezoUtil.OnManageSubscription();
        }

        private void delegateMenuItem_Click(object sender, EventArgs e)
        {
            // A direct cast that yields null when nothing is selected. Reading Name inside the job
            // would then throw, and RunOfficeJob logs it.
            Project selectedProject = (Project)projectsListBox.SelectedItem;
            RunOfficeJob("delegating a project", delegate
            {
                // Passes every task of the project, completed ones included, whatever the
                // hide-completed setting is.
                DramezoUtil.delegateObject(selectedProject.Name, new Collection<Task>(TasksOfSelectedProject()));
            });
        }

        private void exportToWordMenuItem_Click(object sender, EventArgs e)
        {
            Project selectedProject = (Project)projectsListBox.SelectedItem;
            RunOfficeJob("exporting a project to Word", delegate
            {
                // The last argument is true when completed tasks are shown, so the export follows
                // the pane's filter.
                ExportUtil.ExportToWord(selectedProject.Name, selectedProject.Note, TasksOfSelectedProject(),
                    !VOSSettings.GetInstance().HideCompleted);
            });
        }

        private void projectsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection changes made during InitializeComponent or before the first LoadData are
            // ignored.
            if (m_projects != null)
            {
                ShowTasksOfSelectedProject();
            }
        }

        private void syncButton_Click(object sender, EventArgs e)
        {
            SyncController.GetInstance().Sync();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The split container is added before the button panel. Docking then gives the panel the
        /// top strip and the split container the rest. Projects sit on the left, and tasks sit
        /// above the read-only note on the right. settingsMenuItem has no click handler and only
        /// opens the Outlook Tasks submenu.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.projectsListBox = new System.Windows.Forms.ListBox();
            this.projectsLabel = new System.Windows.Forms.Label();
            this.tasksListBox = new System.Windows.Forms.ListBox();
            this.noteTextBox = new System.Windows.Forms.TextBox();
            this.tasksContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.hideCompletedMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.outlookTasksMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendFeedbackMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manageSubscriptionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.projectsContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.delegateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToWordMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tasksLabel = new System.Windows.Forms.Label();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.syncButton = new System.Windows.Forms.Button();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.tasksContextMenu.SuspendLayout();
            this.projectsContextMenu.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 33);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.projectsListBox);
            this.splitContainer.Panel1.Controls.Add(this.projectsLabel);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.tasksListBox);
            this.splitContainer.Panel2.Controls.Add(this.noteTextBox);
            this.splitContainer.Panel2.Controls.Add(this.tasksLabel);
            this.splitContainer.Size = new System.Drawing.Size(772, 508);
            this.splitContainer.SplitterDistance = 257;
            this.splitContainer.TabIndex = 1;
            // 
            // projectsListBox
            // 
            this.projectsListBox.ContextMenuStrip = this.projectsContextMenu;
            this.projectsListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.projectsListBox.FormattingEnabled = true;
            this.projectsListBox.IntegralHeight = false;
            this.projectsListBox.Location = new System.Drawing.Point(0, 20);
            this.projectsListBox.Name = "projectsListBox";
            this.projectsListBox.Size = new System.Drawing.Size(257, 488);
            this.projectsListBox.TabIndex = 1;
            this.projectsListBox.SelectedIndexChanged += new System.EventHandler(this.projectsListBox_SelectedIndexChanged);
            // 
            // projectsLabel
            // 
            this.projectsLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.projectsLabel.Location = new System.Drawing.Point(0, 0);
            this.projectsLabel.Name = "projectsLabel";
            this.projectsLabel.Size = new System.Drawing.Size(257, 20);
            this.projectsLabel.TabIndex = 0;
            this.projectsLabel.Text = "Projects";
            this.projectsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tasksListBox
            // 
            this.tasksListBox.ContextMenuStrip = this.tasksContextMenu;
            this.tasksListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tasksListBox.FormattingEnabled = true;
            this.tasksListBox.IntegralHeight = false;
            this.tasksListBox.Location = new System.Drawing.Point(0, 20);
            this.tasksListBox.Name = "tasksListBox";
            this.tasksListBox.Size = new System.Drawing.Size(511, 388);
            this.tasksListBox.TabIndex = 1;
            this.tasksListBox.SelectedIndexChanged += new System.EventHandler(this.tasksListBox_SelectedIndexChanged);
            this.tasksListBox.DoubleClick += new System.EventHandler(this.tasksListBox_DoubleClick);
            // 
            // noteTextBox
            // 
            this.noteTextBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.noteTextBox.Location = new System.Drawing.Point(0, 408);
            this.noteTextBox.Multiline = true;
            this.noteTextBox.Name = "noteTextBox";
            this.noteTextBox.ReadOnly = true;
            this.noteTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.noteTextBox.Size = new System.Drawing.Size(511, 100);
            this.noteTextBox.TabIndex = 2;
            // 
            // tasksContextMenu
            // 
            this.tasksContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.hideCompletedMenuItem,
            this.settingsMenuItem,
            this.sendFeedbackMenuItem,
            this.manageSubscriptionMenuItem});
            this.tasksContextMenu.Name = "tasksContextMenu";
            // 
            // hideCompletedMenuItem
            // 
            this.hideCompletedMenuItem.Name = "hideCompletedMenuItem";
            this.hideCompletedMenuItem.Text = "Hide Completed";
            this.hideCompletedMenuItem.Click += new System.EventHandler(this.hideCompletedMenuItem_Click);
            // 
            // settingsMenuItem
            // 
            this.settingsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.outlookTasksMenuItem});
            this.settingsMenuItem.Name = "settingsMenuItem";
            this.settingsMenuItem.Text = "Settings";
            // 
            // outlookTasksMenuItem
            // 
            this.outlookTasksMenuItem.Name = "outlookTasksMenuItem";
            this.outlookTasksMenuItem.Text = "Outlook Tasks";
            this.outlookTasksMenuItem.Click += new System.EventHandler(this.outlookTasksMenuItem_Click);
            // 
            // sendFeedbackMenuItem
            // 
            this.sendFeedbackMenuItem.Name = "sendFeedbackMenuItem";
            this.sendFeedbackMenuItem.Text = "Send Feedback";
            this.sendFeedbackMenuItem.Click += new System.EventHandler(this.sendFeedbackMenuItem_Click);
            // 
            // manageSubscriptionMenuItem
            // 
            this.manageSubscriptionMenuItem.Name = "manageSubscriptionMenuItem";
            this.manageSubscriptionMenuItem.Text = "Manage Subscription";
            this.manageSubscriptionMenuItem.Click += new System.EventHandler(this.manageSubscriptionMenuItem_Click);
            // 
            // projectsContextMenu
            // 
            this.projectsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.delegateMenuItem,
            this.exportToWordMenuItem});
            this.projectsContextMenu.Name = "projectsContextMenu";
            // 
            // delegateMenuItem
            // 
            this.delegateMenuItem.Name = "delegateMenuItem";
            this.delegateMenuItem.Text = "Delegate";
            this.delegateMenuItem.Click += new System.EventHandler(this.delegateMenuItem_Click);
            // 
            // exportToWordMenuItem
            // 
            this.exportToWordMenuItem.Name = "exportToWordMenuItem";
            this.exportToWordMenuItem.Text = "Export to Word";
            this.exportToWordMenuItem.Click += new System.EventHandler(this.exportToWordMenuItem_Click);
            // 
            // tasksLabel
            // 
            this.tasksLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.tasksLabel.Location = new System.Drawing.Point(0, 0);
            this.tasksLabel.Name = "tasksLabel";
            this.tasksLabel.Size = new System.Drawing.Size(511, 20);
            this.tasksLabel.TabIndex = 0;
            this.tasksLabel.Text = "Tasks";
            this.tasksLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.syncButton);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.buttonPanel.Location = new System.Drawing.Point(0, 0);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(772, 33);
            this.buttonPanel.TabIndex = 0;
            // 
            // syncButton
            // 
            this.syncButton.Location = new System.Drawing.Point(4, 4);
            this.syncButton.Name = "syncButton";
            this.syncButton.Size = new System.Drawing.Size(75, 25);
            this.syncButton.TabIndex = 0;
            this.syncButton.Text = "Sync";
            this.syncButton.UseVisualStyleBackColor = true;
            this.syncButton.Click += new System.EventHandler(this.syncButton_Click);
            // 
            // VOSControl
            // 
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.buttonPanel);
            this.Name = "VOSControl";
            this.Size = new System.Drawing.Size(772, 541);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.tasksContextMenu.ResumeLayout(false);
            this.projectsContextMenu.ResumeLayout(false);
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
