/*
 * Removes the service through ServiceSelfInstaller, printing the service location when anything
 * other than a cancellation fails; every exception is rethrown so Installer can classify the
 * outcome.
 */
using Service.installer.Params;
using System;

namespace Service.installer.Actions
{
    static class UninstallAction
    {
        internal static void Uninstall(ref InstallerParams @params)
        {
            try
            {
                ServiceSelfInstaller.UninstallService(@params);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error uninstalling service at {@params.ServiceLocation} : {e.Message}");
                throw;
            }
        }
    }
}
