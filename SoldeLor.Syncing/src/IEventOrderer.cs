/*
 * Contract for sorting a list of compare events, with an overload that also takes a cancellation
 * token.
 */
using System.Collections.Generic;

using SoldeLor.Event;
using SoldeLor.Cancellation;
using System.Threading;

namespace SoldeLor.Syncing
{
    public interface IEventOrderer : ITokenCancelled
    {
        List<ICompareEvent> SortEvents(List<ICompareEvent> pEvents);

        List<ICompareEvent> SortEvents(List<ICompareEvent> pEvents, CancellationToken token);
    }
}
