using Dorrevio.Net.Utility;

namespace Dorrevio.Net.Settings
{
    public enum WEBSITE_SETTING
    {
        BILLING_TRIGGER_SERVICE_USER,
        BILLING_TRIGGER_SERVICE_PASSWORD
    }

    public static class AppSetting
    {
        /// <summary>
        /// The appSetting section of the loaded YAML configuration.
        /// </summary>
        public static Dictionary<string, string> Settings => YamlConfManager.GetSection("appSetting");
    }
}
