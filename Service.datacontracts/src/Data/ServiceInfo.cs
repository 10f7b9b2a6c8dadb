/*
 * Data contract returned by IInfoContract.GetServiceInfo: a service's name and status text.
 */
using System.Runtime.Serialization;

namespace Service.datacontracts.Data
{
	[DataContract]
	public class ServiceInfo
	{
		[DataMember]
		public string ServiceName { get; set; }

		[DataMember]
		public string StatusStringMessage { get; set; }
	}
}
