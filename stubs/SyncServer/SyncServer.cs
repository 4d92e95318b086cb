// Stand-in for the sync server: accounts, login tokens, uploaded changes and subscriptions, served as XML over HttpListener on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace SyncServerStub
{
    /// <summary>
    /// An in-process HTTP server that plays the sync service for tests. Each call is a POST of XML
    /// to /login, /sync, /subscription or /activate, and the URL path picks the handler. Accounts
    /// come from the constructor as "email:password". A login issues a GUID token mapped to its
    /// account, and sync and subscription calls look that token up, so a client must log in first.
    /// A single background thread handles requests one at a time, under a lock shared with
    /// ReceivedChanges and SetSubscription, so a test can read uploaded changes or change the
    /// subscription answers while the server runs.
    /// </summary>
    public enum SubscriptionState { None, Full, Expired }

    /// <summary>
    /// One change an account uploaded: the Change element's attributes, and its child elements
    /// (Name, Note, ...) as Fields.
    /// </summary>
    public class ReceivedChange
    {
        private string _objectType;
        private string _operation;
        private int _objectId;
        private int _globalId;
        private Dictionary<string, string> _fields;

        public ReceivedChange(string objectType, string operation, int objectId, int globalId, Dictionary<string, string> fields)
        {
            _objectType = objectType;
            _operation = operation;
            _objectId = objectId;
            _globalId = globalId;
            _fields = fields;
        }

        public string ObjectType { get { return _objectType; } }
        public string Operation { get { return _operation; } }
        public int ObjectId { get { return _objectId; } }
        public int GlobalId { get { return _globalId; } }
        public Dictionary<string, string> Fields { get { return _fields; } }
    }

    /// <summary>
    /// The protocol: every call is a POST of an XML document, every answer is XML.
    ///   /login        &lt;LoginRequest&gt;&lt;Email/&gt;&lt;Password/&gt; -> &lt;RegistrationResponse Status="1"&gt;
    ///                 with Message, a new ClientToken and the Subscription block, or Status="-3".
    ///   /sync         &lt;SyncRequest&gt;&lt;ClientToken/&gt;&lt;Changes&gt;&lt;Change ...&gt; -> &lt;SyncResponse Status="1"/&gt;
    ///   /subscription &lt;SubscriptionRequest&gt;&lt;ClientToken/&gt; -> &lt;Subscription&gt; block.
    ///   /activate     &lt;ActivationRequest&gt;&lt;Username/&gt;&lt;Password/&gt;... -> &lt;RegistrationResponse&gt;
    ///                 Status="-1" (refused), or "-3" for wrong credentials.
    /// A missing token answers &lt;SystemMessage Type="-1"&gt;, an unknown one Type="-2".
    /// </summary>
    public class SyncServer
    {
        private const int STATUS_OK = 1;
        private const int STATUS_ERROR = -1;
        private const int STATUS_LOGIN_FAILED = -3;
        private const int SYSMSG_LOGIN_FAIL = -1;
        private const int SYSMSG_INVALID_TOKEN = -2;

        private class Account
        {
            public string Email;
            public string Password;
            public SubscriptionState Status = SubscriptionState.None;
            public string ActivationCode;
            public DateTime? CodeExpiry;
            public bool Recurring;
            public SubscriptionState RecurringStatus = SubscriptionState.None;
            public List<ReceivedChange> Changes = new List<ReceivedChange>();
        }

        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Account> _tokens = new Dictionary<string, Account>();
        private int _port;
        private HttpListener _listener;
        private Thread _thread;

        /// <summary>
        /// port 0 picks a free port at Start(). Each account is "email:password".
        /// </summary>
        public SyncServer(int port, IEnumerable<string> accounts)
        {
            _port = port;
            foreach (string account in accounts)
            {
                int colon = account.IndexOf(':');
                if (colon <= 0)
                {
                    throw new ArgumentException("Account must be \"email:password\": " + account);
                }
                Account a = new Account();
                a.Email = account.Substring(0, colon);
                a.Password = account.Substring(colon + 1);
                _accounts[a.Email] = a;
            }
        }

        public int Port
        {
            get { return _port; }
        }

        public string Url
        {
            get { return "http://127.0.0.1:" + _port + "/"; }
        }

        public void Start()
        {
            if (_port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                _port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _thread = new Thread(Serve);
            _thread.IsBackground = true;
            _thread.Name = "SyncServerStub";
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener == null)
            {
                return;
            }
            _listener.Stop();
            _listener.Close();
            _thread.Join(5000);
            _listener = null;
        }

        /// <summary>
        /// The changes the account has uploaded so far, oldest first.
        /// </summary>
        public List<ReceivedChange> ReceivedChanges(string email)
        {
            lock (_lock)
            {
                return new List<ReceivedChange>(GetAccount(email).Changes);
            }
        }

        /// <summary>
        /// Sets what the server answers about the account's subscription (None until set).
        /// </summary>
        public void SetSubscription(string email, SubscriptionState status, string activationCode = null,
            DateTime? codeExpiry = null, bool recurring = false, SubscriptionState recurringStatus = SubscriptionState.None)
        {
            lock (_lock)
            {
                Account a = GetAccount(email);
                a.Status = status;
                a.ActivationCode = activationCode;
                a.CodeExpiry = codeExpiry;
                a.Recurring = recurring;
                a.RecurringStatus = recurringStatus;
            }
        }

        private Account GetAccount(string email)
        {
            Account a;
            if (!_accounts.TryGetValue(email, out a))
            {
                throw new ArgumentException("No such account: " + email);
            }
            return a;
        }

        private void Serve()
        {
            HttpListener listener = _listener;
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("SyncServerStub: " + ex);
                    try
                    {
                        Reply(context, 500, "<Error>" + Escape(ex.Message) + "</Error>");
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            if (context.Request.HttpMethod != "POST")
            {
                Reply(context, 405, "<Error>POST only</Error>");
                return;
            }
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            XmlDocument request = new XmlDocument();
            try
            {
                request.LoadXml(body);
            }
            catch (XmlException ex)
            {
                Reply(context, 400, "<Error>" + Escape(ex.Message) + "</Error>");
                return;
            }

            string answer;
            lock (_lock)
            {
                switch (context.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant())
                {
                    case "login":
                        answer = Login(request);
                        break;
                    case "sync":
                        answer = Sync(request);
                        break;
                    case "subscription":
                        answer = Subscription(request);
                        break;
                    case "activate":
                        answer = Activate(request);
                        break;
                    default:
                        Reply(context, 404, "<Error>Unknown call</Error>");
                        return;
                }
            }
            Reply(context, 200, answer);
        }

        private string Login(XmlDocument request)
        {
            Account a = CheckCredentials(request, "LoginRequest/Email", "LoginRequest/Password");
            if (a == null)
            {
                return RegistrationResponse(STATUS_LOGIN_FAILED, "Authentication failed", null, null);
            }
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = a;
            return RegistrationResponse(STATUS_OK, "Login successful", token, SubscriptionXml(a));
        }

        private string Sync(XmlDocument request)
        {
            string sysMessage;
            Account a = CheckToken(request, "SyncRequest/ClientToken", out sysMessage);
            if (a == null)
            {
                return sysMessage;
            }
            XmlNodeList changeNodes = request.SelectNodes("SyncRequest/Changes/Change");
            foreach (XmlElement changeElem in changeNodes)
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (XmlNode child in changeElem.ChildNodes)
                {
                    if (child is XmlElement)
                    {
                        fields[child.Name] = child.InnerText;
                    }
                }
                a.Changes.Add(new ReceivedChange(changeElem.GetAttribute("ObjectType"), changeElem.GetAttribute("Operation"),
                    ParseInt(changeElem.GetAttribute("ObjectId")), ParseInt(changeElem.GetAttribute("GlobalId")), fields));
            }
            return "<SyncResponse Status=\"" + STATUS_OK + "\"/>";
        }

        private string Subscription(XmlDocument request)
        {
            string sysMessage;
            Account a = CheckToken(request, "SubscriptionRequest/ClientToken", out sysMessage);
            if (a == null)
            {
                return sysMessage;
            }
            return SubscriptionXml(a);
        }

        /// <summary>
        /// Licence activation is not offered: valid credentials get an error status all the same.
        /// </summary>
        private string Activate(XmlDocument request)
        {
            Account a = CheckCredentials(request, "ActivationRequest/Username", "ActivationRequest/Password");
            if (a == null)
            {
                return RegistrationResponse(STATUS_LOGIN_FAILED, "Authentication failed", null, null);
            }
            return RegistrationResponse(STATUS_ERROR, "Activation refused: this server issues no licence keys", null, null);
        }

        private Account CheckCredentials(XmlDocument request, string emailPath, string passwordPath)
        {
            string email = Text(request, emailPath);
            string password = Text(request, passwordPath);
            Account a;
            if (email == null || password == null || !_accounts.TryGetValue(email.Trim(), out a) || a.Password != password)
            {
                return null;
            }
            return a;
        }

        /// <summary>
        /// The token's account, or null with the system message to send back.
        /// </summary>
        private Account CheckToken(XmlDocument request, string tokenPath, out string sysMessage)
        {
            string token = Text(request, tokenPath);
            Account a = null;
            sysMessage = null;
            if (String.IsNullOrEmpty(token))
            {
                sysMessage = SystemMessage(SYSMSG_LOGIN_FAIL, "Login required");
            }
            else if (!_tokens.TryGetValue(token, out a))
            {
                sysMessage = SystemMessage(SYSMSG_INVALID_TOKEN, "Invalid client token");
            }
            return a;
        }

        private string SubscriptionXml(Account a)
        {
            StringBuilder sb = new StringBuilder("<Subscription>");
            sb.Append("<Status>").Append(StateName(a.Status)).Append("</Status>");
            if (a.ActivationCode != null)
            {
                sb.Append("<ActivationCode>").Append(Escape(a.ActivationCode)).Append("</ActivationCode>");
            }
            if (a.CodeExpiry.HasValue)
            {
                sb.Append("<CodeExpiry>").Append(a.CodeExpiry.Value.ToString("yyyy'/'MM'/'dd")).Append("</CodeExpiry>");
            }
            sb.Append("<Recurring>").Append(a.Recurring ? "true" : "false").Append("</Recurring>");
            sb.Append("<RecurringStatus>").Append(StateName(a.RecurringStatus)).Append("</RecurringStatus>");
            sb.Append("</Subscription>");
            return sb.ToString();
        }

        private static string StateName(SubscriptionState state)
        {
            switch (state)
            {
                case SubscriptionState.Full:
                    return "full";
                case SubscriptionState.Expired:
                    return "expired";
                default:
                    return "none";
            }
        }

        private static string RegistrationResponse(int status, string message, string token, string subscriptionXml)
        {
            StringBuilder sb = new StringBuilder("<RegistrationResponse Status=\"" + status + "\">");
            sb.Append("<Message>").Append(Escape(message)).Append("</Message>");
            if (token != null)
            {
                sb.Append("<ClientToken>").Append(token).Append("</ClientToken>");
            }
            if (subscriptionXml != null)
            {
                sb.Append(subscriptionXml);
            }
            sb.Append("</RegistrationResponse>");
            return sb.ToString();
        }

        private static string SystemMessage(int type, string message)
        {
            return "<SystemMessage Type=\"" + type + "\"><ServerMessage>" + Escape(message) + "</ServerMessage></SystemMessage>";
        }

        private static string Text(XmlDocument doc, string path)
        {
            XmlNode node = doc.SelectSingleNode(path);
            return node == null ? null : node.InnerText;
        }

        private static int ParseInt(string s)
        {
            int value;
            return Int32.TryParse(s, out value) ? value : 0;
        }

        private static string Escape(string s)
        {
            return System.Security.SecurityElement.Escape(s ?? "");
        }

        private static void Reply(HttpListenerContext context, int statusCode, string xml)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(xml);
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }
    }
}
