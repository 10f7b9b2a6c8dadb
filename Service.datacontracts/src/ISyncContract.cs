using System.ServiceModel;

namespace Service.datacontracts
{
	/// <summary>
	/// Starts, stops and reports the persistent sync of the service.
	/// </summary>
	[ServiceContract]
	public interface ISyncContract
	{
		[OperationContract]
		bool IsPersistantsyncRunning();

		[OperationContract]
		bool StartPersistantSync();

		[OperationContract]
		bool StopPersistantSync();
	}
}
