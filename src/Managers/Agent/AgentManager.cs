/*
 * Finds the machine agents that have at least one AgentConfiguration row, sorted by ID.
 */
using Dorrevio.Net.DataAccess;
using Dorrevio.Net.Models;
using Dorrevio.Net.Utility;

namespace Dorrevio.Net.Managers.Agent
{
    public static class AgentManager
    {
        /// <summary>
        /// The billable agents: those that have a configuration.
        /// </summary>
        public static List<MachineAgent> GetMachineAgentsWithConfigurations()
        {
            using (new ScopeLog())
            {
                // The IN subquery lists an agent with several configurations only once; in the
                // test data agents 1 and 2 come back and agent 3 does not.
                return Database.Query(
                    "SELECT ID, CloudAccountId, Datacenter FROM MachineAgent WHERE ID IN " +
                    "(SELECT AgentID FROM AgentConfiguration) ORDER BY ID",
                    reader => new MachineAgent
                    {
                        ID = reader.GetInt64(0),
                        CloudAccountId = reader.GetString(1),
                        Datacenter = reader.GetString(2)
                    });
            }
        }
    }
}
