using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// The add-in pane's content: the projects of the data model (starred first), the tasks of the
    /// selected project in project order, and a button that starts a sync.
    /// </summary>
    public class VOSControl : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private SplitContainer splitContainer;
        private Label projectsLabel;
        private ListBox projectsListBox;
        private Label tasksLabel;
        private ListBox tasksListBox;
        private Panel buttonPanel;
        private Button syncButton;
        private ProjectBindingList m_projects;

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
            m_projects = projects;

            projectsListBox.DisplayMember = "Name";
            projectsListBox.DataSource = m_projects;
            ShowTasksOfSelectedProject();
        }

        private void ShowTasksOfSelectedProject()
        {
            List<Task> projectTasks = new List<Task>();
            Project selectedProject = projectsListBox.SelectedItem as Project;
            if (selectedProject != null)
            {
                foreach (Task task in DataModelStore.GetDataModel().GetTasks())
                {
                    if (task.Project == selectedProject)
                    {
                        projectTasks.Add(task);
                    }
                }
                projectTasks.Sort(delegate(Task a, Task b) { return a.ProjectOrder.CompareTo(b.ProjectOrder); });
            }

            tasksListBox.DisplayMember = "Name";
            tasksListBox.DataSource = projectTasks;
        }

        private void projectsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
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

        private void InitializeComponent()
        {
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.projectsListBox = new System.Windows.Forms.ListBox();
            this.projectsLabel = new System.Windows.Forms.Label();
            this.tasksListBox = new System.Windows.Forms.ListBox();
            this.tasksLabel = new System.Windows.Forms.Label();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.syncButton = new System.Windows.Forms.Button();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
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
            this.splitContainer.Panel2.Controls.Add(this.tasksLabel);
            this.splitContainer.Size = new System.Drawing.Size(772, 508);
            this.splitContainer.SplitterDistance = 257;
            this.splitContainer.TabIndex = 1;
            // 
            // projectsListBox
            // 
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
            this.tasksListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tasksListBox.FormattingEnabled = true;
            this.tasksListBox.IntegralHeight = false;
            this.tasksListBox.Location = new System.Drawing.Point(0, 20);
            this.tasksListBox.Name = "tasksListBox";
            this.tasksListBox.Size = new System.Drawing.Size(511, 488);
            this.tasksListBox.TabIndex = 1;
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
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
