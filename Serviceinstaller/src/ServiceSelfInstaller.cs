/*
 * Runs the framework's managed installer on the assembly at ServiceLocation, adding /u to remove
 * it, after storing the current parameters in GlobalInstallerParam.Param so they are set before
 * the helper starts.
 */
using System.Configuration.Install;
using Service.installer.Params;

namespace Service.installer
{
    public class ServiceSelfInstaller
    {

        public static void InstallService(InstallerParams @params)
		{
            GlobalInstallerParam.Param = @params;
            ManagedInstallerClass.InstallHelper(new string[] { @params.ServiceLocation });
        }

        public static void UninstallService(InstallerParams @params)
		{
            GlobalInstallerParam.Param = @params;
            ManagedInstallerClass.InstallHelper(new string[] { "/u", @params.ServiceLocation });
		}
    }
}
