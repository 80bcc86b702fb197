/*
 * Billing event causes, stored in BillingEvent by member name.
 */
namespace Dorrevio.Net.Models.Billing
{
    public enum BillingEventTriggers
    {
        AGENT_ACTIVE
    }
}
