namespace MelneVel
{
    using System.Collections.Concurrent;

    /// <summary>
    /// The process-wide registry of delta-transfer configurations. A key that was never set gets
    /// its own configuration with the default rules, so settings changed on it are kept.
    /// </summary>
    public class RSyncConfigurations
    {
        public static RSyncConfigurations Instance { get; } = new RSyncConfigurations();

        private readonly ConcurrentDictionary<RSyncConfigurationKeys, IRSyncConfiguration> configurations =
            new ConcurrentDictionary<RSyncConfigurationKeys, IRSyncConfiguration>();

        public IRSyncConfiguration GetConfig(RSyncConfigurationKeys key)
        {
            return configurations.GetOrAdd(key, k => new RSyncConfiguration(true));
        }

        public void SetConfig(RSyncConfigurationKeys key, IRSyncConfiguration configuration)
        {
            configurations[key] = configuration;
        }
    }
}
