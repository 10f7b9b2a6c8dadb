using System.Collections.Generic;
using System.Linq;
using Connection.Auth;
using Connection.Providers;
using Unity;
using Unity.Extension;
using Unity.Lifetime;

namespace Connection.Manager
{
    /// <summary>
    /// Where the persistent connection goes; the application fills it in from its settings.
    /// </summary>
    public class PersistentConnectionSettings
    {
        public string HostName { get; set; }

        public int Port { get; set; } = 443;

        public bool Secure { get; set; } = true;

        public int KeepAliveSeconds { get; set; } = 30;

        /// <summary>
        /// Wait before a dropped connection is opened again; 0 turns reconnecting off.
        /// </summary>
        public int ReconnectSeconds { get; set; } = 30;

        public double TimeoutInSeconds { get; set; } = 60;
    }

    /// <summary>
    /// The account credentials a connection authenticates with, supplied from outside (the
    /// application registers an AuthInfoProvider, or sets Provider).
    /// </summary>
    public class ExternalAuthInfo
    {
        public AuthInfoProvider Provider { get; set; }

        public List<AuthInfo> GetAuthInfo() => this.Provider?.GetAuthInfo() ?? new List<AuthInfo>();
    }

    /// <summary>
    /// Registers the one ExternalAuthInfo of the container; it takes the AuthInfoProvider
    /// registered in the container, if any, when first resolved.
    /// </summary>
    public class ExternalAuthConnectionManager : UnityContainerExtension
    {
        protected override void Initialize()
        {
            if (!this.Container.IsRegistered<ExternalAuthInfo>())
            {
                this.Container.RegisterFactory<ExternalAuthInfo>(
                    c => new ExternalAuthInfo { Provider = c.IsRegistered<AuthInfoProvider>() ? c.Resolve<AuthInfoProvider>() : null },
                    new ContainerControlledLifetimeManager());
            }
        }
    }

    /// <summary>
    /// Registers the one PersistentConnectionSettings of the container.
    /// </summary>
    public class ExternalPersistentConnectionManager : UnityContainerExtension
    {
        protected override void Initialize()
        {
            if (!this.Container.IsRegistered<PersistentConnectionSettings>())
            {
                this.Container.RegisterInstance(new PersistentConnectionSettings(), new ContainerControlledLifetimeManager());
            }
        }
    }
}
