namespace API.Request
{
    /// <summary>
    /// Asks the controller for the client settings of this platform and brand.
    /// </summary>
    public class GetSettings : ControllerRequest
    {
        public GetSettings(string pOSPlatform, string pBrandingID)
        {
            Params.Add("OSPlatform", pOSPlatform);
            Params.Add("BrandingID", pBrandingID);
        }
    }
}
