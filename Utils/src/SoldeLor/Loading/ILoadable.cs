using System;
using System.Threading.Tasks;

namespace SoldeLor.Utils.Loading
{
    /// <summary>
    /// Something that loads its content (a cache) and reports the end of each load through Loaded.
    /// </summary>
    public interface ILoadable
    {
        event EventHandler<LoadedEventArgs> Loaded;

        bool IsLoaded { get; }

        void Load();

        Task LoadAsync();
    }
}
