/*
 * Shows a fixed expiry message with two buttons and fills its parent; Buy hands off to
 * DramezoUtil.OnBuyDramezo, and Activate opens formActivate modally with the host's Outlook
 * version.
 */
using System;
using System.Windows.Forms;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Fills the add-in pane in place of the data control once the free trial has expired, and
    /// offers buying or activating the full version.
    /// </summary>
    public class BetaExpired : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private Label expiredLabel;
        private Button buyButton;
        private Button activateButton;

        public BetaExpired()
        {
            InitializeComponent();
        }

        private void buyButton_Click(object sender, EventArgs e)
        {
            DramezoUtil.OnBuyDramezo();
        }

        private void activateButton_Click(object sender, EventArgs e)
        {
            formActivate oActivateForm = new formActivate();
            // OutlookAppStatic stays null until the add-in module reports start-up complete, so in
            // that case the form gets an empty version string instead of a null dereference.
            oActivateForm.OutlookVersion = AddinModule.OutlookAppStatic == null ? "" : AddinModule.OutlookAppStatic.Version;
            oActivateForm.ShowDialog();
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
            this.expiredLabel = new System.Windows.Forms.Label();
            this.buyButton = new System.Windows.Forms.Button();
            this.activateButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // expiredLabel
            // 
            this.expiredLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.expiredLabel.Location = new System.Drawing.Point(20, 20);
            this.expiredLabel.Name = "expiredLabel";
            this.expiredLabel.Size = new System.Drawing.Size(600, 60);
            this.expiredLabel.TabIndex = 0;
            this.expiredLabel.Text = "Your free trial of the CalraDex Add-In has expired.\r\nBuy the full version, or activate it if you have already bought it.";
            // 
            // buyButton
            // 
            this.buyButton.Location = new System.Drawing.Point(20, 95);
            this.buyButton.Name = "buyButton";
            this.buyButton.Size = new System.Drawing.Size(120, 30);
            this.buyButton.TabIndex = 1;
            this.buyButton.Text = "Buy";
            this.buyButton.UseVisualStyleBackColor = true;
            this.buyButton.Click += new System.EventHandler(this.buyButton_Click);
            // 
            // activateButton
            // 
            this.activateButton.Location = new System.Drawing.Point(150, 95);
            this.activateButton.Name = "activateButton";
            this.activateButton.Size = new System.Drawing.Size(120, 30);
            this.activateButton.TabIndex = 2;
            this.activateButton.Text = "Activate";
            this.activateButton.UseVisualStyleBackColor = true;
            this.activateButton.Click += new System.EventHandler(this.activateButton_Click);
            // 
            // BetaExpired
            // 
            this.Controls.Add(this.expiredLabel);
            this.Controls.Add(this.buyButton);
            this.Controls.Add(this.activateButton);
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Name = "BetaExpired";
            this.Size = new System.Drawing.Size(772, 541);
            this.ResumeLayout(false);
        }
    }
}
