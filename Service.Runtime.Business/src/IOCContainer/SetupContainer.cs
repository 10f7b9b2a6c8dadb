/*
 * Builds the first container, holding one SetupController and one Settings, which
 * BusinessContainer reads before building the main container.
 */
using Unity;
using Unity.Lifetime;
namespace Service.Runtime.Business.IOCContainer
{
    class SetupContainer
    {
        internal IUnityContainer ConstructContainer()
        {
            var container = new UnityContainer();
            container.RegisterType<SetupController, SetupController>(new ContainerControlledLifetimeManager());
            container.RegisterType<Client.Settings.ISettings, Client.Settings.Settings>(new ContainerControlledLifetimeManager());
            return container;
        }

    }
}
