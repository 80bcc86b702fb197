/*
 * Builds and sends one HTML email that summarizes a billing-trigger run. It sums the
 * per-datacenter agent and queued-event counts and picks an alert or summary subject from those
 * totals. It then writes one body line for each datacenter key of the agent dictionary and hands
 * the message to NotificationDataAccess. The recipient address and the datacenter label in the
 * subject come from the appSetting section of the YAML configuration.
 */
using Dorrevio.Net.DataAccess;
using Dorrevio.Net.Models.Notification;
using Dorrevio.Net.Utility;

namespace Dorrevio.Net.Managers.BillingTriggers
{
    public class BillingTriggersManager : IBillingTriggersManager
    {
        /// <see cref="IBillingTriggersManager.NotifyConfiguredAgentCount"/>
        public void NotifyConfiguredAgentCount(Dictionary<string, int> agentTotals, Dictionary<string, int> eventTotals)
        {
            using (new ScopeLog())
            {
                var msg = new NotificationMessage(NotificationChannel.Email);
                var email = YamlConfManager.GetScalarValue("appSetting", "SummaryEmailDestination");

                // The single configured address fills both fields of the only addressee.
                msg.Recipients = new List<NotificationAddressee> { new(email, email) };
                msg.ContentType = ContentType.Html;

                int totalAgents = agentTotals.Values.Sum();
                int totalEvents = eventTotals.Values.Sum();
                string dcName = YamlConfManager.GetScalarValue("appSetting", "WhereAmI");

                // The zero check must come first. For example, 10 agents and 3 events give a
                // difference of 7, which is at least 5, so the subject is the failure alert. 10
                // agents and 8 events give the plain summary.
                if (totalAgents == 0 || totalEvents == 0)
                    msg.Subject = String.Format("ALERT: BillingTriggers Did Not Run ({0})", dcName);
                else if ((totalAgents - totalEvents) >= 5)
                    msg.Subject = String.Format("ALERT: Possible BillingTriggers Failures ({0})", dcName);
                else
                    msg.Subject = String.Format("BillingTriggers Service Summary ({0})", dcName);

                foreach (var datacenter in agentTotals.Keys)
                {
                    // Keys come from agentTotals only, so eventTotals must hold every one of them
                    // or the indexer throws. RunScan adds both keys together.
                    msg.Body += String.Format("{0}: {1} of {2} events successfully queued for billing.<br />",
                        datacenter, eventTotals[datacenter], agentTotals[datacenter]);
                }
                // Fallback text is used when the loop appended nothing, as when agentTotals has no
                // keys.
                if (String.IsNullOrWhiteSpace(msg.Body))
                    msg.Body = "No events queued for billing.";

                NotificationDataAccess.SendNotification(msg);
            }
        }
    }
}
