namespace TasksAndProjectsOutlookAddin {
    class RegistrationResponse {
        /// <summary>
        /// Positive codes mean success or an informational result, and negative codes mean failure,
        /// because IsStatusError treats any value below zero as an error.
        /// </summary>
        public static int STATUS_OK = 1;
        public static int STATUS_SYSTEM_MESSAGE = 100;

        public static int STATUS_ERROR = -1;
        public static int STATUS_ALREADY_REGISTERED = -2;
        public static int STATUS_LOGIN_FAILED = -3;
        public static int STATUS_INVALID_EMAIL = -6;

        /// <summary>
        /// These codes are also negative, so IsStatusError reports them as errors just like the
        /// server-side failure codes above.
        /// </summary>
        public static int STATUS_CONNECTION_ERROR = -4;
        public static int STATUS_SEND_ERROR = -5;

        private int m_status;
        private string m_message;
        private string m_clientToken;
        private SubscriptionStatusResponse m_subsStatusResponse;
        private SystemMessage m_systemMessage;

        /// <summary>
        /// Only the status is set here; Message, ClientToken, SubscriptionStatus and SysMessage
        /// stay null until they are assigned.
        /// </summary>
        public RegistrationResponse(int status) {
            m_status = status;
        }

        public int Status {
            get {
                return m_status;
            }
            set {
                m_status = value;
            }
        }

        public string Message {
            get {
                return m_message;
            }
            set {
                m_message = value;
            }
        }

        public string ClientToken {
            get {
                return m_clientToken;
            }
            set {
                m_clientToken = value;
            }
        }

        public SystemMessage SysMessage {
            get {
                return m_systemMessage;
            }
            set {
                m_systemMessage = value;
            }
        }

        /// <summary>
        /// Only an exact 1 counts as OK, so a system-message response (100) is neither OK nor an
        /// error.
        /// </summary>
        internal bool IsStatusOK() {
            return m_status == STATUS_OK;
        }

        internal bool IsStatusError() {
            // The sign of the status decides this, not a list of codes, so any negative value
            // counts as an error (for example -5 gives true).
            return m_status < 0;
        }

        internal bool IsSystemMessage() {
            return m_status == STATUS_SYSTEM_MESSAGE;
        }

        internal SubscriptionStatusResponse SubscriptionStatus {
            get {
                return m_subsStatusResponse;
            }
            set {
                m_subsStatusResponse = value;
            }
        }

        /// <summary>
        /// The code is checked against the status fields in turn, and the first match picks the
        /// text.
        /// </summary>
        public static string GetMessageForCode(int regResponseCode) {
            // Codes with no branch return this empty string, including STATUS_SEND_ERROR (-5),
            // STATUS_OK and STATUS_SYSTEM_MESSAGE.
            string msg = "";
            if (regResponseCode == STATUS_LOGIN_FAILED) {
                msg = "Authentication Failed. Check your email and password and try again";
            } else if (regResponseCode == STATUS_ALREADY_REGISTERED) {
                msg = "This email is already registered";
            } else if (regResponseCode == STATUS_INVALID_EMAIL) {
                msg = "The email address you entered does not appear to be valid.";
            } else if (regResponseCode == STATUS_ERROR) {
                msg = "Login/Registration error. Please review the error log";
            } else if (regResponseCode == STATUS_CONNECTION_ERROR) {
                msg = "Unable to connect to sync server";
            }
            return msg;
        }
    }
}
