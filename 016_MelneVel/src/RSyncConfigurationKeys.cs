namespace MelneVel
{
    /// <summary>
    /// Synchronizer is currently the only configuration key defined.
    /// </summary>
    public enum RSyncConfigurationKeys
    {
        Synchronizer
    }
}
