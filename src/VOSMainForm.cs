/*
 * Defines a serializable holder for activation details and an Outlook add-in form that hosts a
 * data control above a status strip. On construction the form shows the last sync time and
 * subscribes to the shared sync controller. Each sync stage then rewrites the strip's status text,
 * its colour and whether the log link shows. Dispose removes that subscription. When no sync
 * subscription is active and the free trial has expired, the data control is replaced by an
 * expired screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Property bag of get/set pairs over private fields; only Product has a default, and the
    /// others stay null until assigned.
    /// </summary>
    [Serializable()]
    public class ActivationRequest
    {
        private string _username; 
        private string _password;
        private string _product = "VOS Outlook Plugin 2";
        private string _machineId;
        private string _osVersion;
        private string _outlookVersion;

        public string Username
        {
            set { _username = value; }
            get { return _username; }
        }
        public string Password
        {
            set { _password = value; }
            get { return _password; }
        }
        public string Product
        {
            set { _product = value; }
            get { return _product; }
        }
        public string MachineId
        {
            set { _machineId = value; }
            get { return _machineId; }
        }
        public string OSVersion
        {
            set { _osVersion = value; }
            get { return _osVersion; }
        }
        public string OutlookVersion
        {
            set { _outlookVersion = value; }
            get { return _outlookVersion; }
        }
    }

    public class VOSMainForm : AddinExpress.OL.ADXOlForm
    {
        new private System.ComponentModel.IContainer components;
        private VOSControl vosControl;
        private BetaExpired trialExpiredScreen;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel statusLabel;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel buyNowStatusLabel;
        private ToolStripStatusLabel activateStatusLabel;
        private ToolStripStatusLabel syncStatusLabel;
        private ToolStripStatusLabel lastSyncLabel;
        private ToolStripStatusLabel viewLogLink;
        /// <summary>
        /// Set true only in the constructor, in the same case that swaps in the expired screen.
        /// </summary>
        private bool _freeTrialExpired = false;

        public VOSMainForm()
        {
            InitializeComponent();

            // Runs before any sync event so a stored timestamp shows at once; with none, the
            // designer text "Last Sync:" stays.
            UpdateLastSyncLabel();
            // Clears the designer's "Syncing..." placeholder so no stage is shown until the first
            // event arrives.
            syncStatusLabel.Text = "";

            SyncController oController = SyncController.GetInstance();
            // The singleton holds this handler and the form until Dispose unsubscribes it.
            oController.SyncStatusChanged += 
                new SyncController.SyncStatusDelegate(syncController_SyncStatus);

            DramezoStateController dramezoStateController = DramezoApp.Instance.StateController;
            // An activated subscription skips the trial check entirely; the expired screen needs
            // both no subscription and an expired trial.
            if (!dramezoStateController.SyncSubscriptionActivated)
            {
                if (dramezoStateController.FreeTrialExpired)
                {
                    _freeTrialExpired = true;
                    InitializeBetaExpiredComponent();
                }
            }

            vosControl.LoadData();
        }

        internal void UpdateLastSyncLabel()
        {
            SyncController oController = SyncController.GetInstance();
            String lastSyncTimestamp = oController.LastSyncTimestamp;
            // A null or empty timestamp leaves the label as it was, so an earlier time stays
            // visible.
            if (!String.IsNullOrEmpty(lastSyncTimestamp))
            {
                lastSyncLabel.Text = "Last Sync: " + lastSyncTimestamp;
            }
        }

        internal void syncController_SyncStatus(SyncStatusUpdate statusUpdate)
        {
            UpdateLastSyncLabel();

            // Each update starts from the success look: green text and the log link hidden. Only
            // the two error stages turn the text red and show the link. An unmatched stage keeps
            // the old text but still gets this reset.
            syncStatusLabel.ForeColor = System.Drawing.Color.Green;
            viewLogLink.Visible = false;

            if ( statusUpdate.SyncStage == SyncStatusUpdate.STATUS_STARTED)
            {
                syncStatusLabel.Text = "Syncing ...";
                return;
            }
            if ( statusUpdate.SyncStage == SyncStatusUpdate.STATUS_COMPLETED)
            {
                syncStatusLabel.Text = "Sync Successful";
                return;
            }
            if( statusUpdate.SyncStage == SyncStatusUpdate.STATUS_CONNECTION_ERROR)
            {
                syncStatusLabel.ForeColor = System.Drawing.Color.Red;
                viewLogLink.Visible = true;
                syncStatusLabel.Text = "Network Connection Failure";
                return;
            }
            if( statusUpdate.SyncStage == SyncStatusUpdate.STATUS_ERROR)
            {
               syncStatusLabel.ForeColor = System.Drawing.Color.Red;
               viewLogLink.Visible = true;
               syncStatusLabel.Text = "Sync Error";
               return;
            }
        }

        private void InitializeBetaExpiredComponent()
        {
            this.SuspendLayout();
            // Takes out the fill-docked data control so the expired screen can be added in its
            // place. ResumeLayout(false) defers the layout pass until later.
            this.Controls.Remove( vosControl );

            trialExpiredScreen = new BetaExpired();
            this.Controls.Add( trialExpiredScreen );
            this.ResumeLayout(false);
        }

        private void buyNowStatusLabel_Click(object sender, EventArgs e)
        {
            DramezoUtil.OnBuyDramezo();
        }

        private void activateStatusLabel_Click(object sender, EventArgs e)
        {
            formActivate oActivateForm = new formActivate();
            // With no Outlook application object, an empty version string is passed to the dialog.
            oActivateForm.OutlookVersion = AddinModule.OutlookAppStatic == null ? "" : AddinModule.OutlookAppStatic.Version;
            oActivateForm.ShowDialog();
        }

        private void viewLogLink_Click(object sender, EventArgs e)
        {
            Form oViewer = new DramezoLogViewer();
            oViewer.ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes whether or not disposing is true, so the singleton stops calling into
            // this form.
            SyncController.GetInstance().SyncStatusChanged -= syncController_SyncStatus;
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Status strip items appear left to right in AddRange order. lastSyncLabel uses Spring to
        /// fill the leftover width, right-aligned. The data control's 22-pixel bottom padding
        /// matches the strip's height.
        /// </summary>
        private void InitializeComponent()
        {
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.buyNowStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.activateStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.syncStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.lastSyncLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.viewLogLink = new System.Windows.Forms.ToolStripStatusLabel();
            this.vosControl = new VOSControl();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel,
            this.toolStripStatusLabel1,
            this.buyNowStatusLabel,
            this.activateStatusLabel,
            this.syncStatusLabel,
            this.viewLogLink,
            this.lastSyncLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 541);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(772, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // buyNowStatusLabel
            // 
            this.buyNowStatusLabel.IsLink = true;
            this.buyNowStatusLabel.Name = "buyNowStatusLabel";
            this.buyNowStatusLabel.Size = new System.Drawing.Size(55, 17);
            this.buyNowStatusLabel.Text = "Buy Now";
            this.buyNowStatusLabel.ToolTipText = "Buy The CalraDex Suite";
            this.buyNowStatusLabel.Visible = false;
            this.buyNowStatusLabel.Click += new System.EventHandler(this.buyNowStatusLabel_Click);
            // 
            // activateStatusLabel
            // 
            this.activateStatusLabel.IsLink = true;
            this.activateStatusLabel.Name = "activateStatusLabel";
            this.activateStatusLabel.Padding = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.activateStatusLabel.Size = new System.Drawing.Size(281, 17);
            this.activateStatusLabel.Text = "Already purchased the full version? Activate here.";
            this.activateStatusLabel.Visible = false;
            this.activateStatusLabel.Click += new System.EventHandler(this.activateStatusLabel_Click);
            // 
            // syncStatusLabel
            // 
            this.syncStatusLabel.ForeColor = System.Drawing.Color.Green;
            this.syncStatusLabel.Name = "syncStatusLabel";
            this.syncStatusLabel.Size = new System.Drawing.Size(58, 17);
            this.syncStatusLabel.Text = "Syncing...";
            this.syncStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.syncStatusLabel.VisitedLinkColor = System.Drawing.Color.FromArgb(128, 0, 128);
            // 
            // lastSyncLabel
            // 
            this.lastSyncLabel.ForeColor = System.Drawing.Color.Green;
            this.lastSyncLabel.Name = "lastSyncLabel";
            this.lastSyncLabel.Size = new System.Drawing.Size(277, 17);
            this.lastSyncLabel.Spring = true;
            this.lastSyncLabel.Text = "Last Sync:";
            this.lastSyncLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // viewLogLink
            // 
            this.viewLogLink.IsLink = true;
            this.viewLogLink.Name = "viewLogLink";
            this.viewLogLink.Size = new System.Drawing.Size(55, 17);
            this.viewLogLink.Text = "View Log";
            this.viewLogLink.Visible = false;
            this.viewLogLink.Click += new System.EventHandler(this.viewLogLink_Click);
            // 
            // vosControl
            // 
            this.vosControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vosControl.Location = new System.Drawing.Point(0, 0);
            this.vosControl.Name = "vosControl";
            this.vosControl.Padding = new System.Windows.Forms.Padding(0, 0, 0, 22);
            this.vosControl.Size = new System.Drawing.Size(772, 563);
            this.vosControl.TabIndex = 0;
            // 
            // VOSMainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(772, 563);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.vosControl);
            this.Icon = TasksAndProjectsOutlookAddin.Properties.Resources.CalraDexSuiteIcon;
            this.Name = "VOSMainForm";
            this.Text = "CalraDex Add-In";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
