/*
 * Lists five outcomes of a full sync check; the default value is Required.
 */
namespace DB.Client
{
	public enum FullSyncStatus
	{
		Required,
		NotRequired,
		Busy,
		ClientIndexed,
		NoResponse
	}
}
