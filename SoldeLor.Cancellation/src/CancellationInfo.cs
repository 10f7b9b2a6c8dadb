namespace SoldeLor.Cancellation
{
    /// <summary>
    /// Who asked for a cancellation and why.
    /// </summary>
    public class CancellationInfo
    {
        public string Caller { get; }
        public string Reason { get; }

        public CancellationInfo(string caller, string reason)
        {
            Caller = caller;
            Reason = reason;
        }

        public override string ToString() => Caller + ": " + Reason;
    }
}
