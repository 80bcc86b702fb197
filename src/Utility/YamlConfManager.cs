/*
 * Loads a YAML file of sections, each a map of scalar settings, into nested dictionaries and looks
 * values up by section and key. Until LoadYamlConfiguration runs, the map is empty and any lookup
 * throws KeyNotFoundException.
 */
using log4net;
using YamlDotNet.Serialization;

namespace Dorrevio.Net.Utility
{
    /// <summary>
    /// The loaded YAML configuration: sections of scalar settings.
    /// </summary>
    public static class YamlConfManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(YamlConfManager));

        private static Dictionary<string, Dictionary<string, string>> mSections = new();

        public static void LoadYamlConfiguration(string path)
        {
            using (new ScopeLog())
            {
                log.Debug($"Loading configuration {path}");
                // Replaces the whole map; a value that is not a scalar fails deserialization.
                mSections = new DeserializerBuilder().Build()
                    .Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
            }
        }

        public static Dictionary<string, string> GetSection(string section)
        {
            // A missing section throws KeyNotFoundException.
            return mSections[section];
        }

        public static string GetScalarValue(string section, string key)
        {
            return mSections[section][key];
        }

        /// <summary>
        /// The value of "section:key".
        /// </summary>
        public static string Get(string path)
        {
            // Only the first colon splits, so "appSetting:ConnectionString" gives appSetting and
            // ConnectionString; a path without a colon leaves one part, and parts[1] throws.
            string[] parts = path.Split(':', 2);
            return GetScalarValue(parts[0], parts[1]);
        }
    }
}
