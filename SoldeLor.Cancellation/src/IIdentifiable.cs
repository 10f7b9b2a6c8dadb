using System;

namespace SoldeLor
{
    /// <summary>
    /// Something with an id of its own (a sync job, a handler executor).
    /// </summary>
    public interface IIdentifiable
    {
        Guid UniqueId { get; }
    }
}
