/*
 * Contract taking compare events and an auto-solve flag and returning a list of compare events.
 */
using System.Collections.Generic;
using SoldeLor.Event;

namespace SoldeLor.Syncing
{
    public interface IConflictHandler
    {
        List<ICompareEvent> HandleConflicts(List<ICompareEvent> pEvents, bool pAutoSolve);
    }
}
