/*
 * Carries the data of one sync attempt: an id, the trickle updates it covers, the upload text, the
 * server response, any exception, and whether the failure was a connection error. It holds no
 * logic, and every property stores and returns its value without checks.
 */
using System;
using System.Collections.Generic;

namespace TasksAndProjectsOutlookAddin {
    class PendingSync {
        private int m_syncId;
        private List<TrickleUpdate> m_trickleUpdates;
        private string m_uploadStr = null;
        private string m_serverResponse = null;
        private Exception m_syncException = null;
        /// <summary>
        /// Defaults to false, so a PendingSync reports no connection error until one is set.
        /// </summary>
        private bool m_isConnectionError;
        public int SyncId {
            get {
                return m_syncId;
            }
            set {
                m_syncId = value;
            }
        }

        public List<TrickleUpdate> TrickleUpdates {
            get {
                return m_trickleUpdates;
            }
            set {
                m_trickleUpdates = value;
            }
        }
        public string ServerResponse {
            get {
                return m_serverResponse;
            }
            set {
                m_serverResponse = value;
            }
        }
        public string UploadStr {
            get {
                return m_uploadStr;
            }
            set {
                m_uploadStr = value;
            }
        }
        public Exception SyncException {
            get {
                return m_syncException;
            }
            set {
                m_syncException = value;
            }
        }

        public bool IsConnectionError {
            get {
                return m_isConnectionError;
            }
            set {
                m_isConnectionError = value;
            }
        }
    }
}
