/*
 * A small dialog that shows an expired-subscription heading and message. Renew runs the renewal
 * action and Later closes the dialog, with Enter acting as Renew and Escape as Later.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Tells the user the Dramezo Pro subscription has expired (or the heading set in TitleText)
    /// and offers the renewal page.
    /// </summary>
    public class RenewSubscriptionForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label titleLabel;
        private Label messageLabel;
        private Button renewButton;
        private Button closeButton;

        public RenewSubscriptionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the bold heading, so callers can reuse the dialog for other subscription
        /// states.
        /// </summary>
        public String TitleText
        {
            set { titleLabel.Text = value; }
            get { return titleLabel.Text; }
        }

        private void renewButton_Click(object sender, EventArgs e)
        {
            // The renewal action runs first, then the dialog closes without setting a DialogResult
            // of its own.
            DramezoUtil.OnRenewDramezoPro();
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
            this.titleLabel = new System.Windows.Forms.Label();
            this.messageLabel = new System.Windows.Forms.Label();
            this.renewButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.titleLabel.Location = new System.Drawing.Point(12, 12);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(330, 20);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Your Dramezo Pro subscription has expired";
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(12, 40);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(330, 40);
            this.messageLabel.TabIndex = 1;
            this.messageLabel.Text = "Renew your subscription to keep syncing your tasks, projects and contexts.";
            // 
            // renewButton
            // 
            this.renewButton.Location = new System.Drawing.Point(186, 88);
            this.renewButton.Name = "renewButton";
            this.renewButton.Size = new System.Drawing.Size(75, 23);
            this.renewButton.TabIndex = 2;
            this.renewButton.Text = "Renew";
            this.renewButton.UseVisualStyleBackColor = true;
            this.renewButton.Click += new System.EventHandler(this.renewButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(267, 88);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 3;
            this.closeButton.Text = "Later";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // RenewSubscriptionForm
            // 
            this.AcceptButton = this.renewButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(354, 123);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.renewButton);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = TasksAndProjectsOutlookAddin.Properties.Resources.CalraDexSuiteIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RenewSubscriptionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Renew Dramezo Pro";
            this.ResumeLayout(false);
        }
    }
}
