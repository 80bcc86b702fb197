namespace Dorrevio.Net.Managers.BillingTriggers
{
    /// <summary>
    /// Reports per-datacenter billing counts; eventTotals needs every key that agentTotals has.
    /// </summary>
    public interface IBillingTriggersManager
    {
        /// <summary>
        /// Create a notification
        /// </summary>
        /// <param name="agentTotals">Numbers of agents per DC</param>
        /// <param name="eventTotals">Numbers of events queued per DC</param>
        void NotifyConfiguredAgentCount(Dictionary<string, int> agentTotals, Dictionary<string, int> eventTotals);
    }
}
