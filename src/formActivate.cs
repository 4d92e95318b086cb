/*
 * Collects an account email and password, adds the Windows product id, the OS version and the
 * Outlook version the caller set, and posts them as XML to the sync server through
 * SyncController.PostXml. The reply is parsed into a RegistrationResponse, and every failure is
 * turned into an error response, so a single status check handles all outcomes. Success closes the
 * dialog with OK. A system message or a refusal shows a dialog and leaves the form open, so the
 * user can try again or cancel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Sends an activation request (account, machine, OS and Outlook version) to the sync server
    /// and shows its answer. The form itself activates nothing and stores no licence key.
    /// </summary>
    public class formActivate : Form
    {
        private static String ACTIVATE_PATH = "activate";

        private System.ComponentModel.IContainer components = null;
        private Label titleLabel;
        private Label emailLabel;
        private TextBox emailTextBox;
        private Label passwordLabel;
        private TextBox passwordTextBox;
        private Button activateButton;
        private Button cancelButton;

        /// <summary>
        /// Starts empty, so a caller that never sets OutlookVersion sends an empty string rather
        /// than null.
        /// </summary>
        private String _outlookVersion = "";

        public formActivate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The host Outlook's version, sent with the request.
        /// </summary>
        public String OutlookVersion
        {
            set { _outlookVersion = value; }
            get { return _outlookVersion; }
        }

        private void activateButton_Click(object sender, EventArgs e)
        {
            SendActivationRequest();
        }

        /// <summary>
        /// Posts the serialized ActivationRequest and reads the reply with
        /// RegistrationResponseParser. A refusal is logged with the server's text and shown with
        /// its GetMessageForCode message.
        /// </summary>
        internal void SendActivationRequest()
        {
            ActivationRequest request = new ActivationRequest();
            request.Username = emailTextBox.Text.Trim();
            // Unlike the email, the password is not trimmed, so leading or trailing spaces are
            // sent as typed.
            request.Password = passwordTextBox.Text;
            request.MachineId = DramezoUtil.getWindowsProductId();
            request.OSVersion = Environment.OSVersion.ToString();
            request.OutlookVersion = _outlookVersion;

            RegistrationResponse response;
            // The wait cursor is set before the try, so the finally block restores it on every
            // path, including exceptions.
            Cursor = Cursors.WaitCursor;
            try
            {
                string responseStr = SyncController.PostXml(ACTIVATE_PATH, SerializeRequest(request));
                response = new RegistrationResponseParser().ParseResponse(responseStr);
            }
            catch (WebException ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Activation request failed", ex);
                // A null ex.Response means no HTTP reply arrived (for example a timeout or a
                // failed name lookup), which counts as a connection error; a reply with an error
                // status counts as a general error.
                response = new RegistrationResponse(ex.Response == null
                    ? RegistrationResponse.STATUS_CONNECTION_ERROR : RegistrationResponse.STATUS_ERROR);
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Activation failed", ex);
                // Serialization or parse failures land here, so response is always assigned before
                // the checks below.
                response = new RegistrationResponse(RegistrationResponse.STATUS_ERROR);
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            if (response.IsStatusOK())
            {
                MessageBox.Show(response.Message ?? "", "Activation", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // OK tells the ShowDialog caller that activation succeeded; the other branches
                // leave the form open.
                DialogResult = DialogResult.OK;
                Close();
            }
            else if (response.IsSystemMessage())
            {
                new SystemMessageChecker().ShowDialogForSystemMessage(response.SysMessage);
            }
            else
            {
                if (!String.IsNullOrEmpty(response.Message))
                {
                    Logger.GetInstance().Error("Activation refused: " + response.Message);
                }
                // The user sees the fixed text for the status code, while the server's own text
                // goes only to the log.
                MessageBox.Show(RegistrationResponse.GetMessageForCode(response.Status), "Activation",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The whole request, as XmlSerializer writes it, without an XML declaration.
        /// </summary>
        private string SerializeRequest(ActivationRequest request)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ActivationRequest));
            XmlWriterSettings settings = new XmlWriterSettings();
            // StringWriter reports UTF-16, so a declaration would name utf-16 whatever encoding
            // the text is later sent in.
            settings.OmitXmlDeclaration = true;
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    serializer.Serialize(xmlWriter, request);
                }
                // Reading happens after the inner using has disposed the XmlWriter, which flushes
                // it; reading before that could return incomplete XML.
                return stringWriter.ToString();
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

        /// <summary>
        /// Enter presses Activate through AcceptButton, and Escape or Cancel closes the form with
        /// DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.titleLabel = new System.Windows.Forms.Label();
            this.emailLabel = new System.Windows.Forms.Label();
            this.emailTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.activateButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Location = new System.Drawing.Point(12, 12);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(260, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Activate the full version with your Dramezo account";
            // 
            // emailLabel
            // 
            this.emailLabel.AutoSize = true;
            this.emailLabel.Location = new System.Drawing.Point(12, 44);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(35, 13);
            this.emailLabel.TabIndex = 1;
            this.emailLabel.Text = "Email:";
            // 
            // emailTextBox
            // 
            this.emailTextBox.Location = new System.Drawing.Point(80, 41);
            this.emailTextBox.Name = "emailTextBox";
            this.emailTextBox.Size = new System.Drawing.Size(200, 20);
            this.emailTextBox.TabIndex = 2;
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(12, 74);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(56, 13);
            this.passwordLabel.TabIndex = 3;
            this.passwordLabel.Text = "Password:";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(80, 71);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(200, 20);
            this.passwordTextBox.TabIndex = 4;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // activateButton
            // 
            this.activateButton.Location = new System.Drawing.Point(124, 106);
            this.activateButton.Name = "activateButton";
            this.activateButton.Size = new System.Drawing.Size(75, 23);
            this.activateButton.TabIndex = 5;
            this.activateButton.Text = "Activate";
            this.activateButton.UseVisualStyleBackColor = true;
            this.activateButton.Click += new System.EventHandler(this.activateButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(205, 106);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // formActivate
            // 
            this.AcceptButton = this.activateButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(294, 141);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.emailLabel);
            this.Controls.Add(this.emailTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.activateButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = TasksAndProjectsOutlookAddin.Properties.Resources.CalraDexSuiteIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formActivate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Activate Dramezo";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
