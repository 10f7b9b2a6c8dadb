using System.Collections.Generic;
using API.Request;
using Utils;

namespace API.Settings
{
    public interface ISettingsApi
    {
        /// <summary>
        /// Throws ApiException when the controller does not answer with Success.
        /// </summary>
        Dictionary<string, string> GetSettings();
    }

    /// <summary>
    /// Fetches the client settings the controller keeps for a platform and brand.
    /// </summary>
    public class SettingsApi : ISettingsApi
    {
        private readonly OSPlatform platform;
        private readonly string brandingID;

        public SettingsApi(OSPlatform pPlatform, string pBrandingID)
        {
            platform = pPlatform;
            brandingID = pBrandingID;
        }

        public Dictionary<string, string> GetSettings()
        {
            var response = new RequestFactory().Send<API.Response.GetSettings>(new GetSettings(platform.ToString(), brandingID));
            if (response.Status != Status.Success)
                throw new ApiException(response.Status, response.Message);

            return response.Settings;
        }
    }
}
