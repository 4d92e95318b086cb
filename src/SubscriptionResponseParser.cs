/*
 * Turns one subscription XML element into a SubscriptionStatusResponse. Each child is read by
 * exact element name and trimmed, and status words are mapped to
 * SyncPropsDBAdapter.SubscriptionStatus values. Any failure while reading marks the whole response
 * as unprocessable instead of throwing.
 */
using System;
using System.Xml;

namespace TasksAndProjectsOutlookAddin
{
    /// <summary>
    /// Reads a subscription block sent by the sync server:
    /// &lt;Subscription&gt;&lt;Status&gt;none|full|expired&lt;/Status&gt;&lt;ActivationCode/&gt;
    /// &lt;CodeExpiry&gt;yyyy/MM/dd&lt;/CodeExpiry&gt;&lt;Recurring&gt;true|false&lt;/Recurring&gt;
    /// &lt;RecurringStatus&gt;none|full|expired&lt;/RecurringStatus&gt;&lt;/Subscription&gt;.
    /// Only Status is required.
    /// </summary>
    class SubscriptionResponseParser
    {
        public static String XML_ELEMENT_SUBSCRIPTION = "Subscription";
        private static String ELEMENT_STATUS = "Status";
        private static String ELEMENT_ACTIVATION_CODE = "ActivationCode";
        private static String ELEMENT_CODE_EXPIRY = "CodeExpiry";
        private static String ELEMENT_RECURRING = "Recurring";
        private static String ELEMENT_RECURRING_STATUS = "RecurringStatus";

        /// <summary>
        /// A block that cannot be read is logged and comes back with HasProcessingError set.
        /// </summary>
        public SubscriptionStatusResponse ExtractSubscriptionStatusResponse(XmlNode subscriptionNode)
        {
            SubscriptionStatusResponse response = new SubscriptionStatusResponse();
            try
            {
                // A missing Status element gives null, which matches no case in ParseStatus and so
                // throws, making the block a processing error.
                response.SubscriptionStatus = ParseStatus(GetChildText(subscriptionNode, ELEMENT_STATUS));
                response.ActivationCode = GetChildText(subscriptionNode, ELEMENT_ACTIVATION_CODE);
                response.CodeExpiryStr = GetChildText(subscriptionNode, ELEMENT_CODE_EXPIRY);

                String recurringStr = GetChildText(subscriptionNode, ELEMENT_RECURRING);
                // A missing or empty Recurring element means false; any other text goes through
                // Boolean.Parse, which accepts true or false in any letter case and throws on
                // anything else, for example yes.
                response.HasRecurringSubscription = !String.IsNullOrEmpty(recurringStr) && Boolean.Parse(recurringStr);

                String recurringStatusStr = GetChildText(subscriptionNode, ELEMENT_RECURRING_STATUS);
                // Unlike Status, a missing or empty RecurringStatus falls back to SubscriptionNone
                // instead of failing.
                response.RecurringSubscriptionStatus = String.IsNullOrEmpty(recurringStatusStr)
                    ? SyncPropsDBAdapter.SubscriptionStatus.SubscriptionNone
                    : ParseStatus(recurringStatusStr);
            }
            catch (Exception ex)
            {
                // A null node reaches here through the exception GetChildText raises on it, and is
                // logged as the text null.
                Logger.GetInstance().Error(GetType().Name, "Error parsing subscription XML: "
                    + (subscriptionNode == null ? "null" : subscriptionNode.OuterXml), ex);
                response.HasProcessingError = true;
            }
            return response;
        }

        private SyncPropsDBAdapter.SubscriptionStatus ParseStatus(String statusStr)
        {
            // Matching is case-sensitive, so Full or EXPIRED throws a FormatException just as an
            // unknown word does.
            switch (statusStr)
            {
                case "none":
                    return SyncPropsDBAdapter.SubscriptionStatus.SubscriptionNone;
                case "full":
                    return SyncPropsDBAdapter.SubscriptionStatus.SubscriptionFull;
                case "expired":
                    return SyncPropsDBAdapter.SubscriptionStatus.SubscriptionExpired;
            }
            throw new FormatException("Unknown subscription status: " + statusStr);
        }

        /// <summary>
        /// The text of the named child element, or null when there is none.
        /// </summary>
        private String GetChildText(XmlNode node, String name)
        {
            // A bare name selects only a direct child, so an element of that name nested deeper is
            // not found.
            XmlNode child = node.SelectSingleNode(name);
            return child == null ? null : child.InnerText.Trim();
        }
    }
}
