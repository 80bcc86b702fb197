/*
 * Records billing events by inserting one BillingEvent row per call, holding the agent's ID, its
 * cloud account, the trigger's enum name and the billing day as yyyy-MM-dd text.
 */
using Dorrevio.Net.DataAccess;
using Dorrevio.Net.Models;
using Dorrevio.Net.Models.Billing;
using Dorrevio.Net.Utility;

namespace Dorrevio.Net.Billing
{
    public static class BillingManager
    {
        /// <summary>
        /// Queues one billing event for the agent's account on billingDate (no date: today, UTC).
        /// </summary>
        public static void RaiseLicenseBillingEvent(MachineAgent agent, BillingEventTriggers trigger, DateTime? billingDate)
        {
            // Logs entry and exit at DEBUG around the insert.
            using (new ScopeLog())
            {
                // The date is written as yyyy-MM-dd text, so the test compares it as a plain
                // string.
                Database.Execute(
                    "INSERT INTO BillingEvent(AgentID, CloudAccountId, EventTrigger, BillingDate) " +
                    "VALUES($p0, $p1, $p2, $p3)",
                    agent.ID, agent.CloudAccountId, trigger.ToString(),
                    (billingDate ?? DateTime.UtcNow).ToString("yyyy-MM-dd"));
            }
        }
    }
}
