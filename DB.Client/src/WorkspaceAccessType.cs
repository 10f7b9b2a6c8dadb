namespace DB.Client
{
	/// <summary>
	/// Member order fixes the numeric values, so None is 2, not 0.
	/// </summary>
	public enum WorkspaceAccessType
	{
		/// <summary>Read-only access</summary>
		ReadOnly,
		/// <summary>Read/write access</summary>
		ReadWrite,
		/// <summary>No access</summary>
		None

	}
}
