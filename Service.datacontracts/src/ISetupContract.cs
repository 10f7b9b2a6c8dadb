/*
 * Service contract with DoWork and a Logon that returns a boolean.
 */
using System.ServiceModel;

namespace Service.datacontracts
{
	[ServiceContract]
	public interface ISetupContract
	{
		[OperationContract]
		void DoWork();

		[OperationContract]
		bool Logon(string username, string pass);
	}
}
