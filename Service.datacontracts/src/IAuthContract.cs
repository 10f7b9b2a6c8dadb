using System.ServiceModel;

namespace Service.datacontracts
{
	/// <summary>
	/// Sign-in endpoint of the service.
	/// </summary>
	[ServiceContract]
	public interface IAuthContract
	{
		[OperationContract]
		bool Logon(string username, string pass);
	}
}
