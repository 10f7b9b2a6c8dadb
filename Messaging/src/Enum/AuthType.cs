namespace Messaging.Enum
{
    /// <summary>
    /// How an Auth request proves the account: Digest carries the token the controller issued.
    /// </summary>
    public enum AuthType
    {
        Digest
    }
}
