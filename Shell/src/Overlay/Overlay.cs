namespace Shell.Overlay
{
    /// <summary>
    /// The icon overlays the explorer shows, one handler DLL each (see the extension installer);
    /// None means no overlay.
    /// </summary>
    public enum Overlay
    {
        None,
        InSync,
        Syncing,
        WaitingForSync,
        Disconnected,
        Error,
        Ignored,
        Locked
    }
}
