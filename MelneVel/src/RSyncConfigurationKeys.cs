namespace MelneVel
{
    /// <summary>
    /// The keys under which <see cref="RSyncConfigurations"/> keeps a configuration.
    /// </summary>
    public enum RSyncConfigurationKeys
    {
        Synchronizer,
        Default,
        File,
        GenericRsyncConfigurationKey
    }
}
