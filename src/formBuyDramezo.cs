/*
 * Shows a message the caller supplies and offers two ways out: Buy Now hands off to
 * DramezoUtil.OnBuyDramezo and closes, while Close or Escape closes the dialog with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Shows why the full version is needed (Message) and offers the purchase page.
    /// </summary>
    public class formBuyDramezo : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label messageLabel;
        private Button buyButton;
        private Button closeButton;

        public formBuyDramezo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the label directly, so the text must be set before the dialog is shown
        /// to appear in it.
        /// </summary>
        public String Message
        {
            set { messageLabel.Text = value; }
            get { return messageLabel.Text; }
        }

        private void buyButton_Click(object sender, EventArgs e)
        {
            DramezoUtil.OnBuyDramezo();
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
            this.messageLabel = new System.Windows.Forms.Label();
            this.buyButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new System.Drawing.Point(12, 12);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(330, 60);
            this.messageLabel.TabIndex = 0;
            this.messageLabel.Text = "";
            // 
            // buyButton
            // 
            this.buyButton.Location = new System.Drawing.Point(186, 80);
            this.buyButton.Name = "buyButton";
            this.buyButton.Size = new System.Drawing.Size(75, 23);
            this.buyButton.TabIndex = 1;
            this.buyButton.Text = "Buy Now";
            this.buyButton.UseVisualStyleBackColor = true;
            this.buyButton.Click += new System.EventHandler(this.buyButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(267, 80);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // formBuyDramezo
            // 
            this.AcceptButton = this.buyButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(354, 115);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.buyButton);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = TasksAndProjectsOutlookAddin.Properties.Resources.CalraDexSuiteIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formBuyDramezo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Buy Dramezo";
            this.ResumeLayout(false);
        }
    }
}
