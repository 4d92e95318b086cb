/*
 * A modal login dialog for the sync account. Login is reached from the Login button or the Enter
 * key. It builds a small XML request, posts it through SyncController.PostXml and turns the reply,
 * or any exception, into a RegistrationResponse. On success the stored sync properties are updated
 * and the form closes with OK. On failure it stays open so the user can correct the fields, while
 * Cancel or Escape closes it with Cancel.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Asks for the sync account's email and password and logs in to the sync server. On success
    /// the username, the new client token and any subscription block are stored and the dialog
    /// closes with DialogResult.OK.
    /// </summary>
    public class ReloginForm : Form
    {
        private static String LOGIN_PATH = "login";
        private static String ELEMENT_LOGIN_REQUEST = "LoginRequest";
        private static String ELEMENT_EMAIL = "Email";
        private static String ELEMENT_PASSWORD = "Password";

        private System.ComponentModel.IContainer components = null;
        private Label titleLabel;
        private Label emailLabel;
        private TextBox emailTextBox;
        private Label passwordLabel;
        private TextBox passwordTextBox;
        private LinkLabel forgotPasswordLink;
        private Button loginButton;
        private Button cancelButton;

        public ReloginForm()
        {
            InitializeComponent();

            if (DramezoApp.Instance != null)
            {
                // Prefills the email with the stored sync username, or leaves it empty when none
                // is stored; nothing here fills the password box, so the password is entered anew
                // each time.
                emailTextBox.Text = DramezoApp.Instance.SyncProps.SyncUsername ?? "";
            }
        }

        private void loginButton_Click(object sender, EventArgs e)
        {
            Login();
        }

        private void forgotPasswordLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DramezoUtil.OpenForgotPassword();
        }

        /// <summary>
        /// Posts the email and password to the server and reads the reply with
        /// RegistrationResponseParser. A refusal is shown with its GetMessageForCode text and the
        /// dialog stays open.
        /// </summary>
        internal void Login()
        {
            // The email is trimmed so surrounding spaces are neither sent nor stored as the
            // username; the password is used exactly as typed.
            string email = emailTextBox.Text.Trim();
            string password = passwordTextBox.Text;

            RegistrationResponse response;
            // The wait cursor covers the blocking request on the UI thread and is reset in finally
            // whether the call succeeds or throws.
            Cursor = Cursors.WaitCursor;
            try
            {
                string responseStr = SyncController.PostXml(LOGIN_PATH, CreateLoginXml(email, password));
                response = new RegistrationResponseParser().ParseResponse(responseStr);
            }
            catch (WebException ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Login request failed", ex);
                // A WebException without a Response means the server was never reached, so it maps
                // to the connection-error status; an HTTP error reply maps to the generic error.
                response = new RegistrationResponse(ex.Response == null
                    ? RegistrationResponse.STATUS_CONNECTION_ERROR : RegistrationResponse.STATUS_ERROR);
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Login failed", ex);
                response = new RegistrationResponse(RegistrationResponse.STATUS_ERROR);
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            if (response.IsStatusOK())
            {
                SyncPropsDBAdapter syncProps = DramezoApp.Instance.SyncProps;
                syncProps.SyncUsername = email;
                syncProps.ClientToken = response.ClientToken;
                // A reply without a subscription block leaves the stored subscription as it was.
                if (response.SubscriptionStatus != null)
                {
                    syncProps.UpdateSubscription(response.SubscriptionStatus);
                }
                // Setting DialogResult before Close lets the caller of ShowDialog see OK; the
                // Login button itself has no DialogResult, so the failure branches below keep the
                // dialog open.
                DialogResult = DialogResult.OK;
                Close();
            }
            else if (response.IsSystemMessage())
            {
                new SystemMessageChecker().ShowDialogForSystemMessage(response.SysMessage);
            }
            else
            {
                MessageBox.Show(RegistrationResponse.GetMessageForCode(response.Status), "Login",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private string CreateLoginXml(string email, string password)
        {
            XmlDocument doc = Utils.CreateXmlDoc();
            XmlElement requestElem = doc.CreateElement(ELEMENT_LOGIN_REQUEST);
            doc.AppendChild(requestElem);
            XmlElement emailElem = doc.CreateElement(ELEMENT_EMAIL);
            // InnerText is escaped when serialized, so an email such as a<b is sent as a&lt;b
            // rather than breaking the request XML.
            emailElem.InnerText = email;
            requestElem.AppendChild(emailElem);
            XmlElement passwordElem = doc.CreateElement(ELEMENT_PASSWORD);
            passwordElem.InnerText = password;
            requestElem.AppendChild(passwordElem);
            return doc.OuterXml;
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
            this.emailLabel = new System.Windows.Forms.Label();
            this.emailTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.forgotPasswordLink = new System.Windows.Forms.LinkLabel();
            this.loginButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Location = new System.Drawing.Point(12, 12);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(240, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Log in to your Dramezo sync account";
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
            // forgotPasswordLink
            // 
            this.forgotPasswordLink.AutoSize = true;
            this.forgotPasswordLink.Location = new System.Drawing.Point(77, 98);
            this.forgotPasswordLink.Name = "forgotPasswordLink";
            this.forgotPasswordLink.Size = new System.Drawing.Size(95, 13);
            this.forgotPasswordLink.TabIndex = 5;
            this.forgotPasswordLink.TabStop = true;
            this.forgotPasswordLink.Text = "Forgot password?";
            this.forgotPasswordLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.forgotPasswordLink_LinkClicked);
            // 
            // loginButton
            // 
            this.loginButton.Location = new System.Drawing.Point(124, 126);
            this.loginButton.Name = "loginButton";
            this.loginButton.Size = new System.Drawing.Size(75, 23);
            this.loginButton.TabIndex = 6;
            this.loginButton.Text = "Login";
            this.loginButton.UseVisualStyleBackColor = true;
            this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(205, 126);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 7;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // ReloginForm
            // 
            this.AcceptButton = this.loginButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(294, 161);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.emailLabel);
            this.Controls.Add(this.emailTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.forgotPasswordLink);
            this.Controls.Add(this.loginButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = TasksAndProjectsOutlookAddin.Properties.Resources.CalraDexSuiteIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReloginForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dramezo Sync Login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
