/*
 * A single shared instance uploads the uncommitted trickles and reports the outcome through status
 * events. Sync builds a PendingSync with the trickle list and the request XML, the worker only
 * posts it, and the completion handler parses the reply. That handler checks for a system message
 * and an accepted status, then marks exactly the uploaded trickles committed. Initialize must
 * supply the data model before the first Sync, and m_worker doubles as the flag that a sync is in
 * flight.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Sends the queued local changes (the uncommitted trickles) to the sync server and reports
    /// each step through SyncStatusChanged. The upload runs in a BackgroundWorker; the database
    /// work, the status events and any dialog happen on the thread that called Sync(), so a form
    /// calling it gets them on its UI thread.
    /// </summary>
    class SyncController
    {
        /// <summary>
        /// For every Sync call that is not ignored, handlers receive STARTED and then exactly one
        /// of COMPLETED, ERROR or CONNECTION_ERROR.
        /// </summary>
        public delegate void SyncStatusDelegate(SyncStatusUpdate statusUpdate);

        public event SyncStatusDelegate SyncStatusChanged;

        private static string SYNC_PATH = "sync";
        private static string ELEMENT_SYNC_REQUEST = "SyncRequest";
        private static string ELEMENT_SYNC_RESPONSE = "SyncResponse";
        private static string ELEMENT_CLIENT_TOKEN = "ClientToken";
        private static string ELEMENT_CHANGES = "Changes";
        private static string ELEMENT_CHANGE = "Change";
        private static string ATTRIB_STATUS = "Status";
        /// <summary>
        /// Quoting the slashes and colons keeps them literal, so the timestamp reads year/month/day
        /// and 24-hour hour:minute in any locale.
        /// </summary>
        private static string LAST_SYNC_FORMAT = "yyyy'/'MM'/'dd HH':'mm";

        private static SyncController _instance = new SyncController();

        private DataModel m_dataModel;
        /// <summary>
        /// Non-null exactly while a sync is in flight: set in Sync and cleared at the start of
        /// PendingSyncUploaded.
        /// </summary>
        private BackgroundWorker m_worker;
        /// <summary>
        /// Source of SyncId values, pre-incremented so the first upload carries SyncId 1; it lives
        /// only in this instance and is not persisted.
        /// </summary>
        private int m_lastSyncId = 0;

        private SyncController()
        {
        }

        public static SyncController GetInstance()
        {
            return _instance;
        }

        public void Initialize(DataModel dataModel)
        {
            m_dataModel = dataModel;
        }

        /// <summary>
        /// The time of the last successful sync, or null when no sync has succeeded yet.
        /// </summary>
        public string LastSyncTimestamp
        {
            get
            {
                // Before the application instance exists there is no stored sync time to read, so
                // null is returned as for a never-synced account.
                if (DramezoApp.Instance == null)
                {
                    return null;
                }
                DateTime lastSync = SyncProps.LastSyncTime;
                if (lastSync == DramezoUtil.DATE_NONE)
                {
                    return null;
                }
                return lastSync.ToString(LAST_SYNC_FORMAT, CultureInfo.InvariantCulture);
            }
        }

        private SyncPropsDBAdapter SyncProps
        {
            get { return DramezoApp.Instance.SyncProps; }
        }

        /// <summary>
        /// Starts a sync. A call made while a sync is still running is ignored.
        /// </summary>
        public void Sync()
        {
            // Because m_worker is only cleared in the completion handler, a second call during the
            // upload returns without raising any status event.
            if (m_worker != null)
            {
                return;
            }

            // STARTED is raised before preparation, so a failure while reading the trickles still
            // pairs it with an ERROR event.
            RaiseSyncStatus(SyncStatusUpdate.STATUS_STARTED);

            PendingSync pendingSync;
            try
            {
                // Everything that reads the database or the model happens here on the calling
                // thread; a skipped Initialize call surfaces as an exception here and ends as
                // ERROR.
                pendingSync = CreatePendingSync();
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Error preparing the sync upload", ex);
                RaiseSyncStatus(SyncStatusUpdate.STATUS_ERROR);
                return;
            }

            m_worker = new BackgroundWorker();
            m_worker.DoWork += new DoWorkEventHandler(UploadPendingSync);
            m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(PendingSyncUploaded);
            m_worker.RunWorkerAsync(pendingSync);
        }

        /// <summary>
        /// Posts an XML document to the sync server (path relative to
        /// ApplicationProperties.SYNC_SERVER_URL) and returns the reply text. A failed connection
        /// throws a WebException without a Response.
        /// </summary>
        internal static string PostXml(string path, string xml)
        {
            using (WebClient client = new WebClient())
            {
                // UTF-8 is used both to encode the posted XML and to decode the reply text,
                // matching the charset declared in the content type.
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                // Trimming the trailing slash means a base address with or without one yields a
                // single slash before the path.
                string url = ApplicationProperties.SYNC_SERVER_URL.TrimEnd('/') + "/" + path;
                return client.UploadString(url, "POST", xml);
            }
        }

        private void RaiseSyncStatus(int syncStage)
        {
            // Copying the event to a local first means a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            SyncStatusDelegate handler = SyncStatusChanged;
            if (handler != null)
            {
                handler(new SyncStatusUpdate(syncStage));
            }
        }

        private PendingSync CreatePendingSync()
        {
            PendingSync pendingSync = new PendingSync();
            pendingSync.SyncId = ++m_lastSyncId;
            // This fixed list is the one marked committed after success, so changes queued during
            // the upload stay uncommitted and go out with the next sync.
            pendingSync.TrickleUpdates = m_dataModel.GetTrickleLogDBAdapter().GetUncommitted();
            pendingSync.UploadStr = CreateUploadXml(pendingSync, SyncProps.ClientToken);
            return pendingSync;
        }

        /// <summary>
        /// Worker thread: only the HTTP exchange happens here. Failures are kept in the
        /// PendingSync for the completion handler.
        /// </summary>
        private void UploadPendingSync(object sender, DoWorkEventArgs e)
        {
            PendingSync pendingSync = (PendingSync)e.Argument;
            try
            {
                pendingSync.ServerResponse = PostXml(SYNC_PATH, pendingSync.UploadStr);
            }
            catch (WebException ex)
            {
                pendingSync.SyncException = ex;
                // No Response means the request never got an HTTP answer, which is reported as a
                // connection error rather than a server error.
                pendingSync.IsConnectionError = (ex.Response == null);
            }
            catch (Exception ex)
            {
                pendingSync.SyncException = ex;
            }
            // Catching every exception and returning the PendingSync keeps upload failures out of
            // e.Error, so the completion handler can tell connection failures apart.
            e.Result = pendingSync;
        }

        /// <summary>
        /// Runs on the thread that called Sync(). A system message is shown to the user and this
        /// sync ends with an error; after logging in again the user syncs once more.
        /// </summary>
        private void PendingSyncUploaded(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared before anything else so that every return path below, and any status handler
            // that calls Sync again, can start a new sync.
            m_worker = null;
            if (e.Error != null)
            {
                Logger.GetInstance().Error(GetType().Name, "Sync failed", e.Error);
                RaiseSyncStatus(SyncStatusUpdate.STATUS_ERROR);
                return;
            }

            PendingSync pendingSync = (PendingSync)e.Result;
            if (pendingSync.SyncException != null)
            {
                Logger.GetInstance().Error(GetType().Name, "Sync upload failed", pendingSync.SyncException);
                if (pendingSync.IsConnectionError)
                {
                    RaiseSyncStatus(SyncStatusUpdate.STATUS_CONNECTION_ERROR);
                }
                else
                {
                    RaiseSyncStatus(SyncStatusUpdate.STATUS_ERROR);
                }
                return;
            }

            try
            {
                XmlDocument responseDoc = Utils.CreateXmlDoc();
                // Malformed reply text makes LoadXml throw, which the catch below turns into ERROR
                // with the raw reply logged.
                responseDoc.LoadXml(pendingSync.ServerResponse);

                SystemMessageChecker checker = new SystemMessageChecker();
                SystemMessage sysMessage = checker.CheckForSystemMessage(responseDoc);
                if (sysMessage != null)
                {
                    // The trickles stay uncommitted when a system message arrives, so the same
                    // changes are sent again on the next sync.
                    checker.ShowDialogForSystemMessage(sysMessage);
                    RaiseSyncStatus(SyncStatusUpdate.STATUS_ERROR);
                    return;
                }

                // Throws when the reply does not accept the upload; nothing has been marked
                // committed at that point, so no change is lost.
                CheckSyncResponse(responseDoc, pendingSync.ServerResponse);

                TrickleLogDBAdapter trickleLog = m_dataModel.GetTrickleLogDBAdapter();
                foreach (TrickleUpdate trickle in pendingSync.TrickleUpdates)
                {
                    // Only the trickles captured in CreatePendingSync are marked, not whatever is
                    // uncommitted now.
                    trickleLog.MarkCommitted(trickle);
                }
                SyncProps.LastSyncTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Error processing the sync response: " + pendingSync.ServerResponse, ex);
                RaiseSyncStatus(SyncStatusUpdate.STATUS_ERROR);
                return;
            }

            // Raised outside the try, so an exception thrown by a status handler is not reported
            // as a failed sync response.
            RaiseSyncStatus(SyncStatusUpdate.STATUS_COMPLETED);
        }

        /// <summary>
        /// The server accepts an upload with &lt;SyncResponse Status="1"/&gt;; anything else is
        /// an error.
        /// </summary>
        private void CheckSyncResponse(XmlDocument responseDoc, string responseStr)
        {
            XmlNode responseNode = responseDoc.SelectSingleNode(ELEMENT_SYNC_RESPONSE);
            XmlNode statusAttrib = responseNode == null ? null : responseNode.Attributes.GetNamedItem(ATTRIB_STATUS);
            int status;
            // Each of these fails the sync: no SyncResponse root, no Status attribute, a
            // non-integer such as ok, or any integer other than RegistrationResponse.STATUS_OK.
            if (statusAttrib == null || !Int32.TryParse(statusAttrib.Value, out status)
                || status != RegistrationResponse.STATUS_OK)
            {
                throw new ArgumentException("Sync not accepted by the server: " + responseStr);
            }
        }

        /// <summary>
        /// &lt;SyncRequest SyncId=".."&gt;&lt;ClientToken/&gt;&lt;Changes&gt; with one
        /// &lt;Change ObjectType ObjectId GlobalId Operation&gt; per trickle, holding the object's
        /// fields as child elements when the object is a task, project or context still in the
        /// model.
        /// </summary>
        private string CreateUploadXml(PendingSync pendingSync, string clientToken)
        {
            XmlDocument doc = Utils.CreateXmlDoc();
            XmlElement requestElem = doc.CreateElement(ELEMENT_SYNC_REQUEST);
            requestElem.SetAttribute("SyncId", pendingSync.SyncId.ToString(CultureInfo.InvariantCulture));
            doc.AppendChild(requestElem);
            AppendTextElement(requestElem, ELEMENT_CLIENT_TOKEN, clientToken);

            XmlElement changesElem = doc.CreateElement(ELEMENT_CHANGES);
            requestElem.AppendChild(changesElem);
            foreach (TrickleUpdate trickle in pendingSync.TrickleUpdates)
            {
                XmlElement changeElem = doc.CreateElement(ELEMENT_CHANGE);
                // Enum values are written by member name, for example Delete, not by number.
                changeElem.SetAttribute("ObjectType", trickle.ObjectType.ToString());
                changeElem.SetAttribute("ObjectId", trickle.ObjectId.ToString(CultureInfo.InvariantCulture));
                changeElem.SetAttribute("GlobalId", trickle.ObjectGlobalId.ToString(CultureInfo.InvariantCulture));
                changeElem.SetAttribute("Operation", trickle.OperationType.ToString());
                // A delete carries only the identifying attributes, since the object may no longer
                // exist in the model.
                if (trickle.OperationType != TrickleUpdate.TrickleOperationType.Delete)
                {
                    // When FindObject gives null, or an object of another type, AppendObjectFields
                    // adds nothing and the change goes out with attributes only.
                    AppendObjectFields(changeElem, FindObject(trickle));
                }
                changesElem.AppendChild(changeElem);
            }
            return doc.OuterXml;
        }

        private DramezoObject FindObject(TrickleUpdate trickle)
        {
            if (trickle.Object != null)
            {
                return trickle.Object;
            }
            // Copied to a local so the anonymous delegates below capture a plain int; each
            // searches its list by Id.
            int objectId = trickle.ObjectId;
            switch (trickle.ObjectType)
            {
                case TrickleUpdate.TrickleObjectType.Task:
                    return m_dataModel.GetTasks().Find(delegate(Task t) { return t.Id == objectId; });
                case TrickleUpdate.TrickleObjectType.Project:
                    return m_dataModel.GetProjects().Find(delegate(Project p) { return p.Id == objectId; });
                case TrickleUpdate.TrickleObjectType.Context:
                    return m_dataModel.GetContexts().Find(delegate(Context c) { return c.Id == objectId; });
            }
            return null;
        }

        private void AppendObjectFields(XmlElement changeElem, DramezoObject obj)
        {
            if (obj is Task)
            {
                Task task = (Task)obj;
                AppendTextElement(changeElem, "Name", task.Name);
                AppendTextElement(changeElem, "Note", task.Note);
                AppendTextElement(changeElem, "Completed", task.Completed ? "true" : "false");
                if (task.DueDate != Task.DATE_NONE)
                {
                    AppendTextElement(changeElem, "DueDate", task.DueDate.ToString(DramezoUtil.DATE_FORMAT, CultureInfo.InvariantCulture));
                }
                if (task.Project != null)
                {
                    AppendTextElement(changeElem, "ProjectId", task.Project.Id.ToString(CultureInfo.InvariantCulture));
                }
            }
            else if (obj is Project)
            {
                Project project = (Project)obj;
                AppendTextElement(changeElem, "Name", project.Name);
                AppendTextElement(changeElem, "Note", project.Note);
                // Booleans are written as lowercase literals; bool.ToString would give True and
                // False.
                AppendTextElement(changeElem, "Star", project.Star ? "true" : "false");
            }
            else if (obj is Context)
            {
                Context context = (Context)obj;
                AppendTextElement(changeElem, "Name", context.Name);
                AppendTextElement(changeElem, "Note", context.Note);
                AppendTextElement(changeElem, "Star", context.Star ? "true" : "false");
            }
        }

        private void AppendTextElement(XmlElement parent, string name, string value)
        {
            XmlElement elem = parent.OwnerDocument.CreateElement(name);
            // A null value becomes an empty element, so Name and Note are present for every found
            // task, project or context.
            elem.InnerText = value ?? "";
            parent.AppendChild(elem);
        }
    }
}
