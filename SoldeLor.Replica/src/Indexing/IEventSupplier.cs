namespace SoldeLor.EventSuply
{
    /// <summary>
    /// Source that adds events to a replica when its folder changes.
    /// </summary>
    public interface IEventSupplier
    {
        void Start();

        void Stop();
    }
}
