namespace SoldeLor.Events
{
    /// <summary>
    /// A change of a node found by indexing or watching.
    /// </summary>
    public interface INodeEvent
    {
        /// <summary>
        /// The change is already known and gets no stored event.
        /// </summary>
        bool SkipEventCreation { get; set; }
    }
}
