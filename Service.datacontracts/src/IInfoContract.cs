/*
 * Service contract with one operation, which returns a ServiceInfo.
 */
using System.ServiceModel;
using Service.datacontracts.Data;

namespace Service.datacontracts
{
	[ServiceContract]
	public interface IInfoContract
	{
		[OperationContract]
		ServiceInfo GetServiceInfo();
	}
}
