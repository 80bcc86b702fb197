using CommandLine;
using log4net;

namespace Dorrevio.Net.Utility
{
    public enum RunMode
    {
        Interactive,
        DryRun,
        Force
    }

    public class DorrevioException : Exception
    {
        public DorrevioException(string message) : base(message)
        {
        }
    }

    public static class DorrevioUtil
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DorrevioUtil));

        /// <summary>
        /// Counts every try, the first included: three tries with two 500 ms pauses between them.
        /// </summary>
        private const int RetryCount = 3;
        private static readonly TimeSpan RetryPause = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Set to let the thread returned by <see cref="ApplicationLock"/> release the lock.
        /// </summary>
        public static volatile bool _mSingletonRelease = false;

        public static void RetryOnException(Action action)
        {
            Retry<object?>(() =>
            {
                action();
                return null;
            });
        }

        /// <summary>
        /// Calls func up to a few times, pausing between tries; the last try's exception goes on.
        /// </summary>
        public static T Retry<T>(Func<T> func)
        {
            using (new ScopeLog())
            {
                for (int attempt = 1; ; attempt++)
                {
                    try
                    {
                        // The catch filter stops matching on the last try, so that exception
                        // propagates unwrapped and ends the loop.
                        return func();
                    }
                    catch (Exception e) when (attempt < RetryCount)
                    {
                        log.Warn($"Try {attempt} of {RetryCount} failed: {e.Message}");
                        Thread.Sleep(RetryPause);
                    }
                }
            }
        }

        /// <summary>
        /// Asks a yes/no question on the console; only y or yes confirms.
        /// </summary>
        public static bool confirm(string question)
        {
            Console.Write($"{question} [y/N] ");
            // End of input counts as no, as does any answer other than y or yes, ignoring case and
            // surrounding spaces.
            string answer = Console.ReadLine()?.Trim().ToLowerInvariant() ?? "";
            return answer == "y" || answer == "yes";
        }

        /// <summary>
        /// Ends the program after a command line that didn't parse; the parser has printed the text.
        /// </summary>
        public static void ParseError(IEnumerable<Error> errors)
        {
            // A help or version request exits 0; any other parse error exits 1.
            Environment.Exit(errors.IsHelp() || errors.IsVersion() ? 0 : 1);
        }

        public static string GetAppConfig(string appName, bool create)
        {
            return ConfigPath(appName + ".yaml", create);
        }

        public static string GetLogConfig(string appName, bool create)
        {
            return ConfigPath(appName + ".log4net.xml", create);
        }

        private static string ConfigPath(string fileName, bool create)
        {
            // Both config files live under the user's .config/cbu folder. Create makes the folder
            // only, never the file.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "cbu");
            if (create)
            {
                Directory.CreateDirectory(folder);
            }
            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Takes the lock that lets one run of appName at a time, or throws.
        /// </summary>
        /// <returns>The unstarted thread that holds the lock until _mSingletonRelease is set.</returns>
        public static Thread ApplicationLock(string appName)
        {
            using (new ScopeLog())
            {
                string path = Path.Combine(Path.GetTempPath(), appName + ".lock");
                FileStream lockFile;
                try
                {
                    // FileShare.None makes a second open of this path fail with IOException for as
                    // long as this stream stays open.
                    lockFile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException e)
                {
                    throw new DorrevioException($"{appName} is already running ({path}: {e.Message})");
                }

                // Cleared so that a flag left set by an earlier release doesn't free this lock at
                // once.
                _mSingletonRelease = false;
                return new Thread(() =>
                {
                    while (!_mSingletonRelease)
                    {
                        Thread.Sleep(100);
                    }
                    lockFile.Dispose();
                });
            }
        }
    }
}
