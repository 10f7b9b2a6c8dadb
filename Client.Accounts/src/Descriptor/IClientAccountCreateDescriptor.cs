namespace Client.Accounts.Descriptor
{
    /// <summary>
    /// What creating an account would need; creating accounts is not done by the service.
    /// </summary>
    public interface IClientAccountCreateDescriptor
    {
        string Email { get; }
        string ServerUserName { get; }
    }
}
