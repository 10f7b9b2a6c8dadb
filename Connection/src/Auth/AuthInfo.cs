namespace Connection.Auth
{
    /// <summary>
    /// One account's credentials for the sync server: its server user name and the token the
    /// controller issued at logon.
    /// </summary>
    public class AuthInfo
    {
        public string UserName { get; set; }

        public string Token { get; set; }
    }
}
