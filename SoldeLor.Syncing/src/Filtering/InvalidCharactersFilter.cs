/*
 * Sorts compare events by whether their path is rejected. Accepted events go straight to
 * RemainingEvents. Rejected ones are keyed by a path built through the factory and reduced by
 * PathPrioritizer.KeepDistinctRecursivePaths. Only the events whose paths that call returns become
 * FilterCauses; other rejected events appear in neither list.
 */
using IO.Path;
using System.Collections.Generic;
using SoldeLor.Event;
using IO.Helpers;
using System.Linq;

namespace SoldeLor.Syncing.Filtering
{
    public class InvalidCharactersFilter : IEventFilter
    {
        private IPathFactory factory;

        public InvalidCharactersFilter(IPathFactory factory)
        {
            this.factory = factory;
        }

        public EventFilterResult Filter(IEnumerable<ICompareEvent> events)
        {
            var result = new EventFilterResult()
            {
                RemainingEvents = new List<ICompareEvent>(),
                FilterCauses = new List<ICompareEvent>(),
            };

            var mapping = new Dictionary<IPath, ICompareEvent>();

            foreach (var @event in events)
            {
                if (this.Filter(@event.Event.Path))
                {
                    // Dictionary.Add throws if two rejected events produce equal path keys.
                    mapping.Add(this.factory.CreateFromRelativePath(@event.Event.Path), @event);
                }
                else
                {
                    result.RemainingEvents.Add(@event);
                }
            }

            var paths = new PathPrioritizer(this.factory).KeepDistinctRecursivePaths(mapping.Select(ic => ic.Key).ToList());

            foreach (var path in paths)
            {
                result.FilterCauses.Add(mapping[path]);
            }

            return result;
        }

        private bool Filter(string path)
        {
            // Rejects a path that fails PathHelper.IsSafePath, ends with a space, or has a space
            // just before a directory separator, such as "dir /file" where the separator is '/'.
            return !PathHelper.IsSafePath(path)
                || path.EndsWith(" ")
                || path.Contains(string.Format(" {0}", System.IO.Path.DirectorySeparatorChar));
        }
    }
}
