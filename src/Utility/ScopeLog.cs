using System.Runtime.CompilerServices;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;

namespace Dorrevio.Net.Utility
{
    /// <summary>
    /// Logs at DEBUG when the calling member is entered and when the scope is left.
    /// </summary>
    public sealed class ScopeLog : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ScopeLog));

        private readonly string mMember;

        /// <summary>
        /// The compiler supplies the caller's file path and member name; explicit arguments replace
        /// them.
        /// </summary>
        public ScopeLog([CallerFilePath] string file = "", [CallerMemberName] string member = "")
        {
            // Only the file name is kept: a call in RaiseLicenseBillingEvent from
            // src/Billing/BillingManager.cs logs BillingManager.RaiseLicenseBillingEvent.
            mMember = $"{Path.GetFileNameWithoutExtension(file)}.{member}";
            log.Debug($"Entering {mMember}");
        }

        public void Dispose()
        {
            log.Debug($"Leaving {mMember}");
        }
    }

    public static class DorrevioLog
    {
        private static readonly log4net.Repository.ILoggerRepository mRepository =
            LogManager.GetRepository(typeof(DorrevioLog).Assembly);

        /// <summary>
        /// Configures logging from the log4net XML file at path, where it exists.
        /// </summary>
        public static void InitLog(string path)
        {
            // A missing file leaves the logging configuration unchanged, without error.
            if (File.Exists(path))
            {
                XmlConfigurator.Configure(mRepository, new FileInfo(path));
            }
        }

        /// <summary>
        /// Adds a stderr appender for messages at level and up.
        /// </summary>
        public static void InitConsole(Level level)
        {
            var layout = new PatternLayout("%date %-5level %logger - %message%newline");
            var appender = new ConsoleAppender
            {
                Target = ConsoleAppender.ConsoleError,
                Threshold = level,
                Layout = layout
            };
            appender.ActivateOptions();
            // Each call adds a further appender, so calling this twice prints every message twice.
            BasicConfigurator.Configure(mRepository, appender);
        }
    }
}
