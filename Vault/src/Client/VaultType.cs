namespace Client.Vault.Status
{
    /// <summary>
    /// How a workspace's data arrives when its vault is set up: a new clone from the server, or a
    /// copy that already exists (e.g. on an external drive) and is only compared.
    /// </summary>
    public enum VaultType
    {
        New,
        ExistingCloneFromPeer
    }
}
