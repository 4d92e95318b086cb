/*
 * Builds the log window's controls, then fills its read-only text box once from Logger's error
 * log. The email button passes the mailing to DramezoUtil, and the Close button or the Escape key
 * closes the window.
 */
using System;
using System.Windows.Forms;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Shows the error log as it was when the viewer opened, and can mail it to support.
    /// </summary>
    public class DramezoLogViewer : Form
    {
        private System.ComponentModel.IContainer components = null;
        private TextBox logTextBox;
        private Panel buttonPanel;
        private Button emailButton;
        private Button closeButton;

        public DramezoLogViewer()
        {
            InitializeComponent();

            // This must follow InitializeComponent, because that call is what creates logTextBox.
            logTextBox.Text = Logger.GetInstance().GetErrorLogContents();
        }

        private void emailButton_Click(object sender, EventArgs e)
        {
            DramezoUtil.emailErrorLogToSupport();
        }

        /// <summary>
        /// Escape triggers this too, because closeButton is set as the form's CancelButton.
        /// </summary>
        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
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
            this.logTextBox = new System.Windows.Forms.TextBox();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.emailButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // logTextBox
            // 
            this.logTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logTextBox.Location = new System.Drawing.Point(0, 0);
            this.logTextBox.Multiline = true;
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.ReadOnly = true;
            this.logTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.logTextBox.Size = new System.Drawing.Size(584, 322);
            this.logTextBox.TabIndex = 0;
            this.logTextBox.WordWrap = false;
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.emailButton);
            this.buttonPanel.Controls.Add(this.closeButton);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.Location = new System.Drawing.Point(0, 322);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(584, 40);
            this.buttonPanel.TabIndex = 1;
            // 
            // emailButton
            // 
            this.emailButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.emailButton.Location = new System.Drawing.Point(366, 8);
            this.emailButton.Name = "emailButton";
            this.emailButton.Size = new System.Drawing.Size(120, 25);
            this.emailButton.TabIndex = 0;
            this.emailButton.Text = "Email to Support";
            this.emailButton.UseVisualStyleBackColor = true;
            this.emailButton.Click += new System.EventHandler(this.emailButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(497, 8);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 25);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // DramezoLogViewer
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(584, 362);
            this.Controls.Add(this.logTextBox);
            this.Controls.Add(this.buttonPanel);
            this.Icon = TasksAndProjectsOutlookAddin.Properties.Resources.CalraDexSuiteIcon;
            this.Name = "DramezoLogViewer";
            this.Text = "Error Log";
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
