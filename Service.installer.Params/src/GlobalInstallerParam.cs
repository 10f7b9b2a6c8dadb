/*
 * Keeps one shared InstallerParams struct; reading returns a copy, so any change must be assigned
 * back.
 */
namespace Service.installer.Params
{
    public static class GlobalInstallerParam
    {
        private static InstallerParams param;
        public static InstallerParams Param
        {
            get { return param; }
            set { param = value; }
        }
    }
}
