/*
 * Base for stored objects: it holds a local Id and a server-assigned GlobalId, and treats a
 * GlobalId of zero as not yet assigned.
 */
using System;
using System.Linq;
using System.Web;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Net.Mail;
using Resources = TasksAndProjectsOutlookAddin.Properties.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using Forms = System.Windows.Forms;

namespace TasksAndProjectsOutlookAddin
{
    public class DramezoObject
    {
        protected int _id;
        // Global ID based on value received from server.
        protected int _globalId;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int GlobalId
        {
            get { return _globalId; }
            set { _globalId = value; }
        }

        /// <summary>
        /// Zero is the int default, so an object never given a server value reports false here, and
        /// Insert then writes NULL for global_id.
        /// </summary>
        public Boolean IsAssignedGlobalId()
        {
            return _globalId != 0;
        }
    }
}
