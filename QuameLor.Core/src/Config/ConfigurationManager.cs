using System.Collections.Generic;

namespace QuameLor.Core.Config
{
    /// <summary>
    /// The logging configurations of the components loaded in this process. A server's SDK
    /// information (SDKInfo) can switch logging on or off in all of them at once.
    /// </summary>
    public static class ConfigurationManager
    {
        public static List<Configuration> Configurations { get; } = new List<Configuration>();
    }

    /// <summary>
    /// Logging switches of one component, one per component group. Changes are made on a copy
    /// (ProvideSettings) and take effect when handed back (ApplySettings).
    /// </summary>
    public class Configuration
    {
        private ConfigurationSettings mSettings = new ConfigurationSettings();

        /// <summary>A copy of the current settings; requester names who is about to change them.</summary>
        public ConfigurationSettings ProvideSettings(string requester)
        {
            ConfigurationSettings copy = mSettings.Copy();
            copy.Requester = requester;
            return copy;
        }

        public void ApplySettings(ConfigurationSettings settings)
        {
            if (settings != null)
            {
                mSettings = settings.Copy();
            }
        }
    }

    public class ConfigurationSettings
    {
        public string Requester { get; set; }

        /// <summary>Logging switch of each component group.</summary>
        public Dictionary<string, bool> ComponentGroups { get; } = new Dictionary<string, bool>();

        public void SetForAllComponentGroups(bool enabled)
        {
            foreach (string group in new List<string>(ComponentGroups.Keys))
            {
                ComponentGroups[group] = enabled;
            }
        }

        public ConfigurationSettings Copy()
        {
            ConfigurationSettings copy = new ConfigurationSettings { Requester = Requester };
            foreach (KeyValuePair<string, bool> group in ComponentGroups)
            {
                copy.ComponentGroups[group.Key] = group.Value;
            }
            return copy;
        }
    }
}
