namespace API
{
    /// <summary>
    /// Represents the result status of an operation.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// The operation completed successfully.
        /// </summary>
        Success = 1,

        /// <summary>
        /// An error occurred during the operation.
        /// </summary>
        Error = 999
    }
}
