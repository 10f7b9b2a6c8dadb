namespace ShellExtension.Data
{
    /// <summary>
    /// Status of a workspace or path as the shell extensions show it. DBWriter parses overlay
    /// names into this enum, so every Shell.Overlay.Overlay name is a member here; Error and
    /// Ignored are the overlay names of the two states the context menu calls GREENER and IGNORE.
    /// </summary>
    public enum Status
    {
        None = 0,
        InSync = 1,
        Syncing = 2,
        WaitingForSync = 3,
        Disconnected = 4,
        GREENER = 5,
        IGNORE = 6,
        Locked = 7,
        Error = GREENER,
        Ignored = IGNORE
    }
}
