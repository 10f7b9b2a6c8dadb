namespace SoldeLor.Cancellation
{
    /// <summary>
    /// Where an object stands in its cancellation. Until Cancel is called it is NotInitiated,
    /// which callers also name Idle and active (the object is running normally).
    /// </summary>
    public enum CancellationState
    {
        NotInitiated = 0,
        Idle = NotInitiated,
        active = NotInitiated,
        /// <summary>Cancel was called; the object has not confirmed yet.</summary>
        Initiated = 1,
        /// <summary>The object confirmed its cancellation.</summary>
        Cancelled = 2,
    }
}
