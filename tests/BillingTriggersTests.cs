/*
 * Runs the billing program as a child process against a fresh SQLite database and checks the
 * BillingEvent and Notification rows it leaves. It also drives the summary notification directly
 * and checks the single-instance lock. The tests run one at a time because they share the lock
 * file and the loaded configuration.
 */
using System.Diagnostics;
using Dorrevio.Net.Managers.BillingTriggers;
using Dorrevio.Net.Utility;
using Microsoft.Data.Sqlite;
using Xunit;

// The tests share the application lock and the loaded configuration.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorrevio.Net.Tests
{
    public class BillingTriggersTests
    {
        /// <summary>
        /// Channel, recipients, content type and subject joined by spaces, in the same shape as the
        /// Notification query below.
        /// </summary>
        private const string Summary = "Email ops@example.com Html BillingTriggers Service Summary (dc-east)";

        /// <summary>
        /// A folder with a database made from schema.sql (three agents in two datacenters, agent 3
        /// without a configuration, and the service user, password "secret") and conf.yaml naming it.
        /// </summary>
        private static string MakeFolder(string password)
        {
            string folder = Directory.CreateTempSubdirectory("queuebilling").FullName;
            string database = Path.Combine(folder, "billing.db");
            // Query doubles as a script runner here: the schema and seed statements return no
            // rows.
            Query(database, File.ReadAllText("schema.sql") +
                "INSERT INTO MachineAgent VALUES(1, 'acct-1', 'dc-east'), (2, 'acct-2', 'dc-west'), (3, 'acct-3', 'dc-west');" +
                "INSERT INTO AgentConfiguration(AgentID) VALUES(1), (2);" +
                "INSERT INTO AppUser VALUES('billing', '2bb80d537b1da3e38bd30361aa855686bde0eacd7162fef6a25fe97bf527a25b');");
            // ConnectionString points the program at this folder's database, and the password
            // parameter lets a case supply a wrong service password.
            File.WriteAllText(Path.Combine(folder, "conf.yaml"), $"""
                appSetting:
                  ApplicationEnv: test
                  WhereAmI: dc-east
                  SummaryEmailDestination: ops@example.com
                  ConnectionString: Data Source={database}
                  BILLING_TRIGGER_SERVICE_USER: billing
                  BILLING_TRIGGER_SERVICE_PASSWORD: {password}
                """);
            return folder;
        }

        private static List<string> Query(string database, string sql)
        {
            // With pooling off, each connection closes the database file when it is disposed
            // instead of staying in a pool.
            using var connection = new SqliteConnection($"Data Source={database};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            var rows = new List<string>();
            while (reader.Read())
            {
                rows.Add(reader.GetString(0));
            }
            return rows;
        }

        [Theory]
        [InlineData("-f -d 2026-03-01", "", "secret", 0, "1 2026-03-01,2 2026-03-01", Summary)]
        [InlineData("-n -v", "", "secret", 0, "", "")]
        [InlineData("-i -d 2026-03-01", "y\n", "secret", 0, "1 2026-03-01,2 2026-03-01", Summary)]
        [InlineData("-d 2026-03-01", "n\n", "secret", 1, "", "")]
        [InlineData("-f", "", "wrong", 1, "", "")]
        [InlineData("-n -f", "", "secret", 1, "", "")]
        public void RunQueuesOneEventPerConfiguredAgentAndTheSummary(string args, string input, string password,
            int exitCode, string events, string notifications)
        {
            string folder = MakeFolder(password);
            var start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "queuebilling.dll"));
            start.ArgumentList.Add("-c");
            start.ArgumentList.Add(Path.Combine(folder, "conf.yaml"));
            // Splits the case's flags on single spaces into separate arguments.
            args.Split(' ').ToList().ForEach(start.ArgumentList.Add);

            using var process = Process.Start(start)!;
            process.StandardInput.Write(input);
            // Closing input gives the program end of input, so a confirmation prompt with no typed
            // answer reads as no.
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();

            string database = Path.Combine(folder, "billing.db");
            // The program's output is the failure message, so a wrong exit code shows why.
            Assert.True(exitCode == process.ExitCode, output);
            // group_concat returns one row even for an empty table, and ifnull makes that row "",
            // so cases that expect nothing compare with an empty string.
            Assert.Equal(events, Query(database,
                "SELECT ifnull(group_concat(AgentID || ' ' || BillingDate), '') FROM BillingEvent")[0]);
            Assert.Equal(notifications, Query(database,
                "SELECT ifnull(group_concat(Channel || ' ' || Recipients || ' ' || ContentType || ' ' || Subject), '') FROM Notification")[0]);
        }

        [Fact]
        public void SummarySubjectAndBodyFollowTheTotals()
        {
            string folder = MakeFolder("secret");
            // Loaded in the test process so that Database.Query finds this folder's database
            // through appSetting.
            YamlConfManager.LoadYamlConfiguration(Path.Combine(folder, "conf.yaml"));
            var manager = new BillingTriggersManager();

            // The first map holds totals and the second holds queued counts, as the "1 of 6" text
            // shows; with no totals the subject is the did-not-run alert.
            manager.NotifyConfiguredAgentCount(new(), new());
            manager.NotifyConfiguredAgentCount(new() { ["dc-east"] = 6 }, new() { ["dc-east"] = 1 });
            manager.NotifyConfiguredAgentCount(new() { ["dc-east"] = 6 }, new() { ["dc-east"] = 2 });

            Assert.Equal(new List<string>
            {
                "ALERT: BillingTriggers Did Not Run (dc-east): No events queued for billing.",
                "ALERT: Possible BillingTriggers Failures (dc-east): dc-east: 1 of 6 events successfully queued for billing.<br />",
                "BillingTriggers Service Summary (dc-east): dc-east: 2 of 6 events successfully queued for billing.<br />"
            }, Query(Path.Combine(folder, "billing.db"), "SELECT Subject || ': ' || Body FROM Notification ORDER BY ID"));
        }

        [Fact]
        public void SecondApplicationLockThrowsUntilTheFirstIsReleased()
        {
            // The running thread keeps the lock file open without sharing, so a second call cannot
            // open it and throws.
            Thread first = DorrevioUtil.ApplicationLock("queuebilling");
            first.Start();
            Assert.Throws<DorrevioException>(() => DorrevioUtil.ApplicationLock("queuebilling"));

            DorrevioUtil._mSingletonRelease = true;
            first.Join();
            // ApplicationLock resets the release flag to false, so the flag must be set again
            // after this call, or the Join below would never return.
            Thread second = DorrevioUtil.ApplicationLock("queuebilling");
            DorrevioUtil._mSingletonRelease = true;
            second.Start();
            second.Join();
        }
    }
}
