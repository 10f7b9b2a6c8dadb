/*
 * Records sync failures per path and per replica side, and reindexes a path once certain failures
 * repeat on it. AddError writes each failure into two stores. errorsOnPath counts codes per path
 * key with both sides merged, and the auto handling reads it. pathErrors keeps a SyncError per
 * path and side, and the query methods read it. The auto handling runs only from pathErrors'
 * update delegate, so it starts on the second error for the same path and side. It then calls
 * ReindexPathSolution, which reindexes the opposite replica, or both replicas when the side is
 * neither Local nor Remote.
 */
using IO.Path;
using Messaging.Enum;
using SoldeLor.DB;
using SoldeLor.Replica;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SoldeLor.Syncing
{
    public class SyncErrors
    {
        private readonly ILocalReplica localReplica;
        private readonly IRemoteReplica remoteReplica;

        public SyncErrors(ILocalReplica localReplica, IRemoteReplica remoteReplica)
        {
            this.localReplica = localReplica;
            this.remoteReplica = remoteReplica;
        }

        /// <summary>
        /// This is a public static, mutable field, so changing it changes the reindex threshold for
        /// every instance. A path is reindexed once its merged count for a handled code reaches it.
        /// </summary>
        public static int MAX_ERROR_COUNT = 3;

        /// <summary>
        /// Two keys are equal when their Path.Key strings and sides match, so separate IPath
        /// objects for one path share an entry.
        /// </summary>
        internal class SyncErrorKey
        {
            internal IPath Path { get; private set; }
            internal SyncPathType SyncType { get; private set; }
            internal string PathKey { get => Path.Key; }

            public SyncErrorKey(IPath Path, SyncPathType syncType)
            {
                this.Path = Path;
                SyncType = syncType;
            }

            public override bool Equals(object obj)
            {
                if (obj == null || !GetType().Equals(obj.GetType())) { return false; }
                SyncErrorKey syncError = obj as SyncErrorKey;
                return PathKey == syncError.PathKey && SyncType == syncError.SyncType;
            }

            public override int GetHashCode()
            {
                // The shift binds tighter than XOR. For example, a side whose enum value is 1
                // hashes to 4 XOR the hash of the path key.
                return ((int)SyncType) << 2 ^ PathKey.GetHashCode();
            }

            public override string ToString()
            {
                return $"{PathKey}{SyncType.ToString()}";
            }

        }

        internal class SyncError
        {
            public SyncError(IPath Path, ResponseCode code)
            {
                this.Path = Path;
                AddError(code);
            }
            public IPath Path { get; private set; }

            /// <summary>
            /// Counts each response code for a single path and side. The count starts at 1 when the
            /// code is first added and rises by one with each later AddError.
            /// </summary>
            private readonly ConcurrentDictionary<ResponseCode, int> codeAndCount = new ConcurrentDictionary<ResponseCode, int>();


            public List<ResponseCode> GetCodes() => codeAndCount.Select(kv => kv.Key).ToList();
            public Dictionary<ResponseCode, int> GetCodesWithCount() => codeAndCount.ToDictionary(kv => kv.Key, kv => kv.Value);

            public bool ContainsErrorCode(ResponseCode code) => codeAndCount.Any(kv => kv.Key == code);


            /// <summary>
            /// Returns 0 for a code that was never added, or one that is missing at lookup time.
            /// </summary>
            public int GetErrorCount(ResponseCode code)
            {
                if (!codeAndCount.ContainsKey(code)) { return 0; }
                if (codeAndCount.TryGetValue(code, out int count)) { return count; }
                return 0;
            }

            public void AddError(ResponseCode code) => codeAndCount.AddOrUpdate(code, 1, (k, v) => v = (v + 1));

        }

        private readonly ConcurrentDictionary<SyncErrorKey, SyncError> pathErrors = new ConcurrentDictionary<SyncErrorKey, SyncError>();

        /// <summary>
        /// Any exception, including one thrown by a reindex from the update delegate, makes
        /// AddError return false. The counts incremented before the throw stay in place.
        /// </summary>
        public bool AddError(IPath path, ResponseCode error, SyncPathType syncPathType)
        {
            try
            {
                // Counted per path for the auto handling, the first error included.
                errorsOnPath.GetOrAdd(path.Key, k => new ConcurrentDictionary<ResponseCode, int>()).AddOrUpdate(error, 1, (k, v) => v + 1);
                // The first error for a key creates a SyncError with a count of 1 and does not run
                // the auto handling. Only repeat errors reach the update delegate.
                // The delegate returns the instance it was given and nothing removes an entry, so
                // the update always succeeds the first time and the delegate runs once per call.
                pathErrors.AddOrUpdate(new SyncErrorKey(path, syncPathType), new SyncError(path, error), (k, v) =>
                {
                    v.AddError(error);
                    // Trace with the default threshold of 3. Three Local PathDoesntExist errors on
                    // one path bring the merged count to 3 on the third call, so that call
                    // reindexes the remote replica. The counts are never reset, so each later
                    // repeat reindexes it again.
                    if (v.GetErrorCount(error) > 0)
                    {
                        AutoHandleErrorsForPath(path, syncPathType);
                    }
                    return v;
                }
                );
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each dictionary is a copy of the codes and counts for one side. A side with no recorded
        /// errors gives an empty dictionary rather than null.
        /// </summary>
        public (Dictionary<ResponseCode, int> LocalReplicaError, Dictionary<ResponseCode, int> RemoteReplicaError) GetErrorCodesForPath(IPath path)
        {
            var localReplicaError = pathErrors.Where(kv => kv.Key.Equals(new SyncErrorKey(path, SyncPathType.Local))).Select(kv => kv.Value.GetCodesWithCount()).FirstOrDefault();
            var remoteReplicaError = pathErrors.Where(kv => kv.Key.Equals(new SyncErrorKey(path, SyncPathType.Remote))).Select(kv => kv.Value.GetCodesWithCount()).FirstOrDefault();
            if (localReplicaError == null) { localReplicaError = new Dictionary<ResponseCode, int>(); }
            if (remoteReplicaError == null) { remoteReplicaError = new Dictionary<ResponseCode, int>(); }
            return (localReplicaError, remoteReplicaError);
        }

        /// <summary>
        /// A path appears in a list once for each side whose SyncError has recorded this code at
        /// least once.
        /// </summary>
        public (List<IPath> LocalReplicaPaths, List<IPath> RemoteReplicaPaths) GetPathsForError(ResponseCode error)
        {
            var localReplicaPaths = pathErrors.Where(kv => kv.Key.SyncType == SyncPathType.Local && kv.Value.ContainsErrorCode(error)).Select(kv => kv.Key.Path).ToList();
            var remoteReplicaPaths = pathErrors.Where(kv => kv.Key.SyncType == SyncPathType.Remote && kv.Value.ContainsErrorCode(error)).Select(kv => kv.Key.Path).ToList();
            if (localReplicaPaths == null) { localReplicaPaths = new List<IPath>(); }
            if (remoteReplicaPaths == null) { remoteReplicaPaths = new List<IPath>(); }
            return (localReplicaPaths, remoteReplicaPaths);
        }

        public bool ContainsErrorCode(ResponseCode code) => pathErrors.Any(kv => kv.Value.ContainsErrorCode(code));

        /// <summary>
        /// This matches both sides of the path, unlike the per-side lookups in
        /// GetErrorCodesForPath.
        /// </summary>
        public bool ContainsErrorCodeForPath(IPath path,ResponseCode code) => pathErrors.Any(kv => kv.Key.PathKey == path.Key && kv.Value.ContainsErrorCode(code));

        /// <summary>
        /// The sum is taken over path-and-side entries from pathErrors. Two Local and one Remote
        /// error of one code on the same path give 3.
        /// </summary>
        public int GetErrorCount(ResponseCode code) => pathErrors.Where(kv => kv.Value.ContainsErrorCode(code)).Sum(kv => kv.Value.GetErrorCount(code));

        public int GetErrorCountForPath(IPath path,ResponseCode code) => pathErrors.Where(kv => kv.Key.PathKey == path.Key && kv.Value.ContainsErrorCode(code)).Sum(kv => kv.Value.GetErrorCount(code));


        /// <summary>
        /// The per-path code counts that the auto handling reads. This dictionary is separate from
        /// pathErrors and counts both sides of a path together; AddError counts each error here.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<ResponseCode, int>> errorsOnPath = new ConcurrentDictionary<string, ConcurrentDictionary<ResponseCode, int>>();

        private void AutoHandleErrorsForPath(IPath path, SyncPathType syncPathType)
        {
            // The count here merges both sides. One Local and two Remote PathDoesntExist errors
            // reach 3 on the third call, but only if that call repeats an earlier path-and-side
            // key.
            if (errorsOnPath.ContainsKey(path.Key))
            {
                var codeCounts = errorsOnPath[path.Key];
                if (codeCounts == null || codeCounts.Count == 0) { return; }
                // When both codes reach the threshold, a single call reindexes twice.
                if (codeCounts.ContainsKey(ResponseCode.PathDoesntExist) && codeCounts[ResponseCode.PathDoesntExist] >= MAX_ERROR_COUNT)
                {
                    ReindexPathSolution(path,syncPathType);
                }

                if (codeCounts.ContainsKey(ResponseCode.PathAlreadyExist) && codeCounts[ResponseCode.PathAlreadyExist] >= MAX_ERROR_COUNT)
                {
                    ReindexPathSolution(path, syncPathType);
                }
            }
        }

        /// <summary>
        /// A LOCAL error reindexes the remote replica, and a REMOTE error reindexes the local
        /// replica; each returns. Any other side type reindexes both replicas and ignores failures.
        /// </summary>
        private void ReindexPathSolution(IPath path, SyncPathType syncPathType)
        {
            // Exceptions from these two single-side reindexes are not caught here, so they reach
            // the catch in AddError.
            if (syncPathType == SyncPathType.Local) { remoteReplica.ReindexPath(path); return; }
            if (syncPathType == SyncPathType.Remote) { localReplica.ReindexPath(path); return; }
            try { localReplica.ReindexPath(path); }
            catch { }
            try { remoteReplica.ReindexPath(path); }
            catch { }

        }


    }
}
