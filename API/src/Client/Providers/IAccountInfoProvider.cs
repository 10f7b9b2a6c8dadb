using System.Collections.Generic;

namespace API.Client.Providers
{
    /// <summary>
    /// What the poller needs to know of one account.
    /// </summary>
    public class AccountInfo
    {
        public string Email { get; set; }
        public string Token { get; set; }
        public bool IsLoggedOn { get; set; }
    }

    /// <summary>
    /// Tells the poller, at each poll, which accounts it polls for.
    /// </summary>
    public interface IAccountInfoProvider
    {
        IEnumerable<AccountInfo> GetLoggedOffAccountInfos();
        IEnumerable<AccountInfo> GetLoggedOnAccountInfos();
    }
}
