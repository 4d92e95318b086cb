using System;
using System.ComponentModel;
using System.Xml;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Asks the sync server for the account's subscription in the background. The caller wires
    /// CheckSubscription to DoWork and PostProcessSubscriptionStatusResponse to RunWorkerCompleted;
    /// only the HTTP exchange runs on the worker thread, the reply is read and stored on the
    /// caller's thread.
    /// </summary>
    class SubscriptionStatusChecker : BackgroundWorker
    {
        public delegate void SubscriptionStatusRetrievedHandler(SyncPropsDBAdapter.SubscriptionStatus subsStatus);

        /// <summary>
        /// Raised once a subscription answer has been stored.
        /// </summary>
        public event SubscriptionStatusRetrievedHandler SubscriptionStatusRetrieved;

        private static String SUBSCRIPTION_PATH = "subscription";
        private static String ELEMENT_SUBSCRIPTION_REQUEST = "SubscriptionRequest";
        private static String ELEMENT_CLIENT_TOKEN = "ClientToken";

        private DataModel m_dataModel;
        private String m_clientToken;

        /// <summary>
        /// The client token is read here, on the creating thread, so the worker thread does not
        /// touch the database.
        /// </summary>
        public SubscriptionStatusChecker(DataModel dataModel)
        {
            m_dataModel = dataModel;
            m_clientToken = DramezoApp.Instance.SyncProps.ClientToken;
        }

        /// <summary>
        /// DoWork handler: posts the client token and leaves the server's reply text in e.Result.
        /// </summary>
        public void CheckSubscription(object sender, DoWorkEventArgs e)
        {
            XmlDocument requestDoc = Utils.CreateXmlDoc();
            XmlElement requestElem = requestDoc.CreateElement(ELEMENT_SUBSCRIPTION_REQUEST);
            requestDoc.AppendChild(requestElem);
            XmlElement tokenElem = requestDoc.CreateElement(ELEMENT_CLIENT_TOKEN);
            tokenElem.InnerText = m_clientToken ?? "";
            requestElem.AppendChild(tokenElem);

            e.Result = SyncController.PostXml(SUBSCRIPTION_PATH, requestDoc.OuterXml);
        }

        /// <summary>
        /// RunWorkerCompleted handler: a subscription block is stored, with today as the last
        /// check, and reported through SubscriptionStatusRetrieved. A system message is shown to
        /// the user; failures are logged and change nothing.
        /// </summary>
        public void PostProcessSubscriptionStatusResponse(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                return;
            }
            if (e.Error != null)
            {
                Logger.GetInstance().Error(GetType().Name, "Subscription check failed", e.Error);
                return;
            }

            String responseStr = (String)e.Result;
            SubscriptionStatusResponse response;
            try
            {
                response = ParseResponse(responseStr);
            }
            catch (Exception ex)
            {
                Logger.GetInstance().Error(GetType().Name, "Error reading subscription response: " + responseStr, ex);
                return;
            }

            if (response.SystemMessage != null)
            {
                new SystemMessageChecker().ShowDialogForSystemMessage(response.SystemMessage);
                return;
            }
            if (response.HasProcessingError)
            {
                return;
            }

            SyncPropsDBAdapter syncProps = DramezoApp.Instance.SyncProps;
            syncProps.UpdateSubscription(response);
            syncProps.LastSubscriptionCheck = DateTime.Now.Date;

            SubscriptionStatusRetrievedHandler handler = SubscriptionStatusRetrieved;
            if (handler != null)
            {
                handler(response.SubscriptionStatus);
            }
        }

        /// <summary>
        /// The reply is either a system message or a Subscription block as its root.
        /// </summary>
        private SubscriptionStatusResponse ParseResponse(String responseStr)
        {
            XmlDocument responseDoc = Utils.CreateXmlDoc();
            responseDoc.LoadXml(responseStr);

            SystemMessage sysMessage = new SystemMessageChecker().CheckForSystemMessage(responseDoc);
            if (sysMessage != null)
            {
                SubscriptionStatusResponse sysResponse = new SubscriptionStatusResponse();
                sysResponse.SystemMessage = sysMessage;
                return sysResponse;
            }

            XmlNode subscriptionNode = responseDoc.SelectSingleNode(SubscriptionResponseParser.XML_ELEMENT_SUBSCRIPTION);
            if (subscriptionNode == null)
            {
                throw new ArgumentException("No " + SubscriptionResponseParser.XML_ELEMENT_SUBSCRIPTION + " element");
            }
            return new SubscriptionResponseParser().ExtractSubscriptionStatusResponse(subscriptionNode);
        }
    }
}
