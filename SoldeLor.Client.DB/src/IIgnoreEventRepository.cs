/*
 * Declares storage for ignored events. They can be created from an event, from an existing record,
 * or from a path list sharing one client event info. They can be looked up by relative path, by
 * path key, or by path plus sync path type.
 */
using System.Collections.Generic;
using DB.Repository;
using SoldeLor.DB;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;

namespace SoldeLor.Client.DB
{
    public interface IIgnoreEventRepository : IRepository<IgnoredEvent>
    {
        IgnoredEvent Create(Event @event);
        IgnoredEvent Create(IgnoredEvent @event);
        IEnumerable<IgnoredEvent> Create(List<string> paths, IClientEventInfo info);
        IEnumerable<IgnoredEvent> GetByPath(string relativePath);
        IEnumerable<IgnoredEvent> GetByPathKey(string relativePathKey);
        IEnumerable<IgnoredEvent> DeleteRecursive(string relativePath);
        IgnoredEvent GetByPathAndSyncPath(string relativePath, SyncPathType syncPathType);
    }
}
