/*
 * Pairs one account's local record with its roaming record so both travel together.
 */
using DB.Client.Entity.Local;
namespace DB.Client.Data
{
	public struct LocalRoamingAccount
	{
		public Entity.Local.Account LocalAccount;
		public Entity.Account RoamingAccount;
	}

}
