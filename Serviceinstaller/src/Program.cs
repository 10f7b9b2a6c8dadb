/*
 * Entry point: all four service accounts are allowed, LocalService is the fallback for a
 * disallowed account= value, and the arguments are handed to CommandLine.
 */
using System.ServiceProcess;
using Service.installer.Actions;
using Service.installer.Params;

namespace Service.installer
{
    class Program
    {
        static void Main(string[] args)
        {
            var serviceAccountRestriction = new CommandLine.ServiceAccountRestrictions
            {
                Default = ServiceAccount.LocalService,
                Allowed = CommandLine.ServiceAccountRestrictions.GetAllowAllList()
            };

            var cli = new CommandLine();
            cli.Run(args, serviceAccountRestriction);
        }
    }
}
