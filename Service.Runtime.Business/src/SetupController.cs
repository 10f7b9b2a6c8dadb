/*
 * Builds the ClientInfo that describes this client from settings: the location id as a string,
 * client version, location type, computer description and message format, read fresh on each call.
 */
using Client.Settings;
using Messaging;
using Messaging.Client;
using BelnoZo.Branding;
using Service.Runtime.Business.Providers;

namespace Service.Runtime.Business
{
    internal class SetupController
    {
        private readonly ISettings settings;

        public SetupController(ISettings settings)
        {
            this.settings = settings;
        }

        public ClientInfo GetClientInfo()
            => new ClientInfo(settings.LocationId.ToString(), settings.ClientVersion, settings.LocationType, settings.ComputerDescription, settings.MessageFormat);
    }
}
