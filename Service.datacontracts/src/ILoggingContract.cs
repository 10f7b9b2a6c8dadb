/*
 * Service contract exposing one operation, DoWork, that takes and returns nothing.
 */
using System.ServiceModel;

namespace Service.datacontracts
{
	[ServiceContract]
	public interface ILoggingContract
	{
		[OperationContract]
		void DoWork();
	}
}
