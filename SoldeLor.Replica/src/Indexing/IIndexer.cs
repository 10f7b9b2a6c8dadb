using System.Threading.Tasks;
using IO.Path;
using SoldeLor.DB.Indexing;

namespace SoldeLor.Indexing
{
    /// <summary>
    /// Compares the workspace folder with the archive and turns the differences into events.
    /// </summary>
    public interface IIndexer
    {
        IndexStatus GetIndexStatus();

        void Index();

        Task IndexAsync();

        void IndexPath(IPath pPath);
    }
}
