/*
 * An agent row: ID, cloud account and datacenter, as AgentManager reads them.
 */
namespace Dorrevio.Net.Models
{
    public class MachineAgent
    {
        public long ID { get; set; }
        public string CloudAccountId { get; set; } = "";
        public string Datacenter { get; set; } = "";
    }
}
