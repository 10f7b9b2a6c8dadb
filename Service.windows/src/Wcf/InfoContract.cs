/*
 * Answers service info requests with a fixed name and status string, whatever the service's actual
 * state.
 */
using Service.datacontracts;
using Service.datacontracts.Data;

namespace Service.windows.Wcf
{
	public class InfoContract : IInfoContract
	{
		public ServiceInfo GetServiceInfo()
		{
			return new ServiceInfo()
			{
				ServiceName = "Windows client service (HARDCODED)"
				, StatusStringMessage = "Running (HARDCODED)"
			};
		}
	}
}
