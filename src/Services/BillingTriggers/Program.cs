/*
 * Command-line entry point for the queuebilling run. It parses options into static fields (billing
 * date, config path, verbosity and run mode), then sets up file and console logging. After that it
 * starts an application lock thread, loads the YAML configuration and calls
 * BillingTriggers.RunScan. Arguments are parsed before logging and configuration because the
 * console log level and the config path both come from the options. ParseOptions exits with code 1
 * on an unparseable date, a missing config file or conflicting mode flags.
 */
using CommandLine;
using log4net;
using log4net.Core;
using Dorrevio.Net.Managers.Authentication;
using Dorrevio.Net.Managers.BillingTriggers;
using Dorrevio.Net.Utility;

namespace Dorrevio.Service.BillingTriggers
{
    /// <summary>
    /// Command-line options of the billing run.
    /// </summary>
    internal class Options
    {
        [Option('d', "date", Required = false,
            HelpText = "Billing date. ISO 8601 format. Default today. YYYY-mm-dd.")]
        public string? BillingDate { get; set; }

        [Option('c', "conf", Required = false, HelpText = "Configuration file path (default ~/.config/cbu/queuebilling.yaml).")]
        public string? ConfigName { get; set; }

        /// <summary>
        /// Default false, so leaving it off and giving it both lead to Interactive mode unless
        /// another mode flag is set.
        /// </summary>
        [Option('i', "interactive", Default = false, Required = false,
            HelpText = "Prompt before running. This is the default.")]
        public bool Interactive { get; set; }
        [Option('n', "dryrun", Default = false, Required = false,
            HelpText = "Show the events that would be queued, but do not queue them.")]
        public bool DryRun { get; set; }
        [Option('f', "force", Default = false, Required = false,
            HelpText = "Don't prompt for confirmation")]
        public bool Force { get; set; }

        [Option('v', "verbose", Default = false, Required = false,
            HelpText = "Verbose output  (print log messages >= INFO to stderr).")]
        public bool Verbose { get; set; }

        [Option('D', "debug", Default = false, Required = false,
            HelpText = "Debug output (print log messages >= DEBUG to stderr).")]
        public bool Debug { get; set; }
    }


    class Program
    {
        static readonly ILog log = LogManager.GetLogger(typeof(Program));

        // Command-line options
        private static string? _mConfigName = null;
        private static Options? _mOptions = null;
        private static bool _mVerbose = false;
        private static bool _mDebug = false;
        /// <summary>
        /// If the command line fails to parse, ParseOptions never runs and these static fields keep
        /// their initial values.
        /// </summary>
        private static DateTime _mBillingDate;
        private static RunMode _mMode = RunMode.Interactive;

        public static Thread? singleton;


        private static void ParseOptions(Options _opts)
        {
            _mOptions = _opts;

            // Without --date, today's UTC date is used. The string goes through DateTime.TryParse,
            // so a value such as "tomorrow" fails and ends the process.
            String billingDate = _opts.BillingDate ?? DateTime.UtcNow.ToString("yyyy-MM-dd");
            if (!DateTime.TryParse(billingDate, out _mBillingDate))
            {
                log.Fatal("Parsing billing date " + billingDate);
                Environment.Exit(1);
            }

            _mConfigName = _opts.ConfigName;
            // The file check runs only when a path was given. A null or empty path falls back in
            // Main to the default application config.
            if (!string.IsNullOrEmpty(_mConfigName) && !File.Exists(_mConfigName))
            {
                log.Fatal("No such file exists " + _mConfigName);
                Environment.Exit(1);
            }

            _mVerbose = _opts.Verbose;
            _mDebug = _opts.Debug;

            var modes = new[] {
                _opts.DryRun,
                _opts.Force,
                _opts.Interactive,
            };
            // Counts the mode flags that are set. For example, --dryrun with --force gives 2 and
            // the process exits. Zero or one flag picks the mode below.
            var modeCount = modes.Count((o) => o);
            if (modeCount > 1)
            {
                var errMsg = "Conflicting options. Specify only one of --dryrun, " +
                    "--force, or --interactive. --interactive is the default.";
                Console.Error.WriteLine(errMsg);
                Environment.Exit(1);
            }
            else if (_opts.DryRun)
            {
                _mMode = RunMode.DryRun;
            }
            else if (_opts.Interactive)
            {
                _mMode = RunMode.Interactive;
            }
            else if (_opts.Force)
            {
                _mMode = RunMode.Force;
            }
            else
            {
                // Default is interactive prompt
                _mMode = RunMode.Interactive;
            }

            if (_mDebug)
            {
                // Written with Console.WriteLine because logging is not initialized until Main
                // continues after parsing.
                Console.WriteLine(
                    $"Date: {_mBillingDate} Config Name: {_mConfigName} " +
                    $"Verbose: {_mVerbose} Debug: {_mDebug} Mode: {_mMode}");
            }
        }

        private static void ParseError(IEnumerable<Error> _errs)
        {
            DorrevioUtil.ParseError(_errs);
        }

        private static void ParseArguments(string[] _args)
        {
            Parser.Default.ParseArguments<Options>(_args)
                .WithParsed<Options>(ParseOptions)
                .WithNotParsed<Options>(ParseError);
        }

        static void Main(string[] _args)
        {
            var appName = "queuebilling";

            // Parse command line first to establish configuration name before loading config
            ParseArguments(_args);

            // 1. Defaults log to configured location
            // 2. Optional _mConfigName
            // 3. Configure console
            DorrevioLog.InitLog(DorrevioUtil.GetLogConfig(appName, false));
            // --debug wins over --verbose. With neither, only warnings and above reach the
            // console.
            DorrevioLog.InitConsole(_mDebug ? Level.Debug :
                _mVerbose ? Level.Info : Level.Warn);

            try
            {
                // The finally block sets DorrevioUtil._mSingletonRelease and then joins this
                // thread, so Main waits on it whenever the finally block runs.
                singleton = DorrevioUtil.ApplicationLock(appName);
                singleton.Start();

                // An explicit --conf path takes precedence over the default queuebilling config
                // location.
                YamlConfManager.LoadYamlConfiguration(_mConfigName ?? DorrevioUtil.GetAppConfig(appName, false));
                // The configured application environment is stored as a log4net global context
                // property.
                GlobalContext.Properties["_Environment"] = YamlConfManager.Get("appSetting:ApplicationEnv");

                // Concrete managers are created here and injected into the scanner.
                var billing = new BillingTriggers(new AuthenticationManager(), new BillingTriggersManager());
                billing.RunScan(_mBillingDate, _mMode);
            }
            catch (Exception e)
            {
                // Any exception from the lock, the configuration or the scan is logged as fatal
                // and turns into exit code 1.
                log.Fatal($"Unhandled exception: {e}", e);
                Environment.Exit(1);
            }
            finally
            {
                DorrevioUtil._mSingletonRelease = true;
                singleton?.Join();
            }
        }
    }
}
