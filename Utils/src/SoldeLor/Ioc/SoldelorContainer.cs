using Unity;

namespace SoldeLor.Utils.Ioc
{
    /// <summary>
    /// The process-wide Unity container for the registrations that vault containers resolve
    /// from (path factory, file system actions, node types).
    /// </summary>
    public static class SoldelorContainer
    {
        private static readonly IUnityContainer container = new UnityContainer();

        public static IUnityContainer Get()
        {
            return container;
        }
    }
}
