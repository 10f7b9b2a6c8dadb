namespace MelneVel.DornevioFile
{
    using System.Collections.Concurrent;

    /// <summary>
    /// A process-wide store of signatures or deltas by relative path, through which a large one
    /// is handed to the transfer in chunks instead of in one request.
    /// </summary>
    public abstract class NmdFileCache<T> where T : class
    {
        private readonly ConcurrentDictionary<string, T> cache = new ConcurrentDictionary<string, T>();

        public void AddToCache(string path, T item)
        {
            cache[path] = item;
        }

        public T GetFromCache(string path)
        {
            return path != null && cache.TryGetValue(path, out var item) ? item : null;
        }

        public void RemoveFromCache(string path)
        {
            if (path != null)
                cache.TryRemove(path, out _);
        }
    }

    public class NmdFileSignatureCache : NmdFileCache<NmdFileSignature>
    {
        public static NmdFileSignatureCache Instance { get; } = new NmdFileSignatureCache();
    }

    public class NmdFileDeltaCache : NmdFileCache<NmdFileDelta>
    {
        public static NmdFileDeltaCache Instance { get; } = new NmdFileDeltaCache();
    }
}
