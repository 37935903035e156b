using System.Configuration;

namespace Common
{
    /// <summary>
    /// Reads and persists the running program's appSettings.
    /// </summary>
    public static class AppSettingsUtils
    {
        public static string Get(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Saves the setting in the program's config file, which is written only when the value changes.
        /// </summary>
        public static void Set(string key, string value)
        {
            if (Get(key) == value)
                return;
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config.AppSettings.Settings[key] == null)
                config.AppSettings.Settings.Add(key, value);
            else
                config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
