using System;
using System.Threading;

namespace Utils
{
    /// <summary>
    /// One lazily created instance of T per process. T may hide its constructor (a class such as
    /// SyncManager : Singleton&lt;SyncManager&gt; with a private constructor): the instance is
    /// created through the non-public parameterless constructor as well.
    /// </summary>
    public abstract class Singleton<T> where T : class
    {
        private static readonly Lazy<T> instance =
            new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true), LazyThreadSafetyMode.ExecutionAndPublication);

        public static T Instance => instance.Value;
    }
}
