/*
 * Reads a SystemMessage child element of a server XML reply into a SystemMessage object and shows
 * the matching UI for it. CheckForSystemMessage returns null when there is no such element and
 * throws for unknown types. ShowDialogForSystemMessage maps the type to a relogin form or a
 * warning box.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace TasksAndProjectsOutlookAddin
{
    class SystemMessageChecker
    {
        static string ELEMENT_SYSTEM_MESSAGE = "SystemMessage";
        static string ELEMENT_SERVER_MESSAGE = "ServerMessage";
        static string ATTRIB_TYPE = "Type";


        /// <summary>
        /// Codes the server sends in the Type attribute.
        /// </summary>
        static int SYSMSG_LOGIN_FAIL = -1;
        static int SYSMSG_INVALID_TOKEN = -2;
        static int SYSMSG_SERV_UNAVAILABLE = -100;

        public SystemMessage CheckForSystemMessage(XmlNode node)
        {
            // A bare element name makes SelectSingleNode match only a direct child of node.
            XmlNode systemMsgNode = node.SelectSingleNode(ELEMENT_SYSTEM_MESSAGE);
            if (systemMsgNode != null)
            {
                // A missing Type attribute or a non-integer value throws here, before any type
                // check.
                int msgType = int.Parse(systemMsgNode.Attributes[ATTRIB_TYPE].Value);

                if (msgType == SYSMSG_LOGIN_FAIL)
                {
                    Logger.GetInstance().Error("Authentication failure: invalid user credentials");
                    return new SystemMessage(SYSMSG_LOGIN_FAIL, "Authentication failure: invalid user credentials");
                }
                else if (msgType == SYSMSG_INVALID_TOKEN)
                {
                    Logger.GetInstance().Error("Authentication failure: invalid client token");
                    // This result carries the login-failure code, so ShowDialogForSystemMessage
                    // opens the relogin form for it.
                    return new SystemMessage(SYSMSG_LOGIN_FAIL, "Authentication failure: invalid client token");
                }
                else if (msgType == SYSMSG_SERV_UNAVAILABLE)
                {
                    // The text comes from the ServerMessage child and is shown to the user
                    // unchanged.
                    String serverMsgStr = Utils.ExtractTextNodeValue(systemMsgNode, ELEMENT_SERVER_MESSAGE);
                    return new SystemMessage(SYSMSG_SERV_UNAVAILABLE, serverMsgStr);
                }
                else
                {
                    String errMsg = "Unrecognized system message type = " + msgType;
                    Logger.GetInstance().Error(errMsg + "\nXML=" + node.ToString());
                    // Unknown types are logged and thrown as ArgumentException rather than
                    // returned.
                    throw new ArgumentException(errMsg);
                }
            }
            else
            {
                return null;
            }
        }

        private void ShowSystemMessageDialog(String message)
        {
            MessageBox.Show(message, "System Message", MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        /// <summary>
        /// A login failure opens the relogin form modally; any type other than the three codes
        /// shows nothing.
        /// </summary>
        public void ShowDialogForSystemMessage(SystemMessage sysMsg)
        {
            int type = sysMsg.type;
            if (type == SYSMSG_LOGIN_FAIL)
            {
                ReloginForm loginForm = new ReloginForm();
                loginForm.ShowDialog();
            }
            else if (type == SYSMSG_INVALID_TOKEN)
            {
                ShowSystemMessageDialog("Authentication failure: invalid client token");
            }
            else if (type == SYSMSG_SERV_UNAVAILABLE)
            {
                ShowSystemMessageDialog(sysMsg.serverMessage);
            }
        }
    }
}
