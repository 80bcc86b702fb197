/*
 * Runs one billing pass. It authenticates a service user, loads the machine agents that have
 * configurations and, in interactive mode, asks the operator to confirm. For each agent it then
 * raises an AGENT_ACTIVE license billing event for the billing date, or only logs it in a dry run,
 * while counting agents and events per datacenter. Outside a dry run, the two count dictionaries
 * are passed to the billing-triggers manager, which sends the summary email. Authentication has to
 * succeed before any agent is loaded or billed.
 */
using log4net;
using Dorrevio.Net.Managers.Agent;
using Dorrevio.Net.Managers.Authentication;
using Dorrevio.Net.Managers.BillingTriggers;
using Dorrevio.Net.Managers.Security;
using Dorrevio.Net.Models;
using Dorrevio.Net.Models.Billing;
using Dorrevio.Net.Models.Security.Authentication;
using Dorrevio.Net.Settings;
using Dorrevio.Net.Utility;
using static Dorrevio.Net.Billing.BillingManager;

namespace Dorrevio.Service.BillingTriggers
{
    public class BillingTriggers
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BillingTriggers));

        private IBillingTriggersManager mBillingTriggersManager;
        private IAuthenticationManager mAuthenticationManager;


        public BillingTriggers(IAuthenticationManager authMgr,
            IBillingTriggersManager billMgr)
        {
            mAuthenticationManager = authMgr;
            mBillingTriggersManager = billMgr;
        }


        /// <summary>
        /// A null _billingDate leaves the date blank in log lines and is passed to
        /// RaiseLicenseBillingEvent as null. Program always passes a parsed date.
        /// </summary>
        public void RunScan(DateTime? _billingDate = null, RunMode mode = RunMode.Interactive)
        {
            using var scope = new ScopeLog();

            // AuthenticateServiceUser throws DorrevioException when the login is rejected. That
            // exception is what RetryOnException sees.
            DorrevioUtil.RetryOnException(AuthenticateServiceUser);

            // Output configuration
            log.Debug($"Executing in mode: {mode}");

            // Scan all public and dedicated agent
            log.Info("Scanning configured agents");
            List<MachineAgent> agents = DorrevioUtil.Retry<List<MachineAgent>>(() => AgentManager.GetMachineAgentsWithConfigurations());

            log.Info($"Found {agents.Count} billable agents");
            // Only Interactive mode prompts. A refusal ends the whole process with exit code 1,
            // before any event is raised or email sent.
            if (mode == RunMode.Interactive)
            {
                if (DorrevioUtil.confirm($"Found {agents.Count} billable " +
                                    $"agents. Queue billing events?"))
                {
                    log.Debug("Continuing per user confirmation");
                }
                else
                {
                    string msg = "User didn't confirm; aborting";
                    log.Info(msg);
                    Console.Error.WriteLine(msg);
                    Environment.Exit(1);
                }
            }
            // We keep track for our cows
            Dictionary<string, int> agentsByDC = new Dictionary<string, int>();
            Dictionary<string, int> queuedByDC = new Dictionary<string, int>();

            int agentNum = 0;
            foreach (MachineAgent agent in agents)
            {
                // Both dictionaries get the new key together, so NotifyConfiguredAgentCount can
                // index event totals by every agent-total key.
                if (!agentsByDC.ContainsKey(agent.Datacenter))
                {
                    agentsByDC.Add(agent.Datacenter, 0);
                    queuedByDC.Add(agent.Datacenter, 0);
                }
                agentsByDC[agent.Datacenter]++;

                agentNum++;
                string count = $"({agentNum}/{agents.Count})";
                string addr = $"billing account {agent.CloudAccountId} " +
                              $"for agent {agent.ID} on {_billingDate:yyyy-MM-dd}";

                if (mode == RunMode.DryRun)
                {
                    log.Info($"{count} (not) {addr} (dry run)");
                }
                else
                {
                    log.Info($"{count} {addr}");

                    RaiseLicenseBillingEvent(agent,
                    BillingEventTriggers.AGENT_ACTIVE,
                    _billingDate);
                }
                // This count is also taken in a dry run, so the totals show what would be queued.
                // Otherwise it runs only after RaiseLicenseBillingEvent returns, and an exception
                // from that call ends the scan here.
                queuedByDC[agent.Datacenter]++;
            }
            log.Info($"Totals: {queuedByDC.Sum((x) => x.Value)} events " +
                           $"over {agentsByDC.Sum((x) => x.Value)} agents " +
                           $"in {agentsByDC.Count} datacenters " +
                           $"({string.Join(", ", agentsByDC.Keys)})");

            // A dry run stops after logging the totals, so no summary email goes out.
            if (mode == RunMode.DryRun)
            {
                log.Info($"(not) emailing billing summary to ops (dry run)");
                return;
            }

            log.Info($"Emailing billing summary to ops");
            mBillingTriggersManager.NotifyConfiguredAgentCount(agentsByDC, queuedByDC);
        }

        private void AuthenticateServiceUser()
        {
            using (new ScopeLog())
            {
                log.Debug("Authenticating BillingTriggers user...");

                AppUserCredentials credentials = new()
                {
                    Username = AppSetting.Settings[WEBSITE_SETTING.BILLING_TRIGGER_SERVICE_USER.ToString()],
                    Password = AppSetting.Settings[WEBSITE_SETTING.BILLING_TRIGGER_SERVICE_PASSWORD.ToString()]
                };

                // A null authentication result and IsAuthenticated false both count as failure.
                if (mAuthenticationManager.Authenticate(credentials)?.IsAuthenticated != true)
                {
                    throw new DorrevioException("Couldn't authenticate BillingTriggers user.");
                }

                log.Debug("BillingTriggers user successfully authenticated.");
            }
        }
    }
}
