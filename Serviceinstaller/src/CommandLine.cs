/*
 * Parses the process arguments into InstallerParams, then starts either a one-shot run or the
 * interactive prompt. Each key=value option and the lone "y" flag is pulled out in turn, and each
 * extractor replaces the args array by ref with what it did not consume, so only bare words such
 * as action letters remain. In Run, if any leftover word is an action letter, all leftover words
 * are executed in order; otherwise the console loop starts. The parsed parameters are stored in
 * GlobalInstallerParam.Param before the Installer is built.
 */
using Service.installer.Params;
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.ServiceProcess;

namespace Service.installer
{
    public class CommandLine
    {
        /// <summary>
        /// StartsWith matches these prefixes case-sensitively, so "Path=x" is not taken and stays
        /// among the leftover words.
        /// </summary>
        private static readonly string PATH_ARG = "path=";
        private static readonly string ACCOUNT_ARG = "account=";
        private static readonly string SERVICE_ARG = "service=";
        private static readonly string USERNAME_ARG = "usr=";
        private static readonly string PASSWORD_ARG = "pwd=";
        /// <summary>
        /// Unlike the prefixes, "y" must be the whole argument and matches in either case.
        /// </summary>
        private static readonly string AUTO_ACCEPT_ARG = "y";

        /// <summary>
        /// Default replaces an account= value that is not in Allowed, and Allowed also becomes the
        /// list offered when no account is given.
        /// </summary>
        public struct ServiceAccountRestrictions
        {
            public ServiceAccount Default;
            public System.Collections.Generic.List<ServiceAccount> Allowed;

            /// <summary>
            /// Builds a new list on each call, so one caller changing it does not affect another.
            /// </summary>
            public static System.Collections.Generic.List<ServiceAccount> GetAllowAllList() => new System.Collections.Generic.List<ServiceAccount>()
            {
                    ServiceAccount.LocalService,
                    ServiceAccount.NetworkService,
                    ServiceAccount.LocalSystem,
                    ServiceAccount.User
            };
        }

        public void Run(string[] args, ServiceAccountRestrictions accountRestrictions)
        {
            // args is replaced by ref, so the check below sees only unparsed words; "path=C:\svc y
            // i" leaves just "i".
            var parameters = GetParamsFromArgs(ref args, accountRestrictions);
            GlobalInstallerParam.Param = parameters;

            var installer = new Installer(parameters);

            // One action letter anywhere runs every leftover word, so "i foo" installs and then
            // prints the unmatched message for "foo"; "h" alone is not in Installer.Actions and
            // opens the console loop.
            if( args.Length > 0 && args.Any(arg => Installer.Actions.Any(act => act == arg.ToLower())))
			{
                installer.Execute(args);

                return;
			}

            installer.RunConsoleInstaller();
        }

        private static InstallerParams GetParamsFromArgs(ref string[] args, ServiceAccountRestrictions accountRestrictions)
        {
            string serviceName = GetServiceNameFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnDefaultServiceName(ref args);
            string path = GetPathFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnDefaultPath(ref args);
            string username = GetUserNameFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnEmpty(ref args);
            string password = GetPasswordFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnEmpty(ref args);
            bool autoAccept = GetAutoAcceptFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnFalse(ref args);
            // The account is parsed last and passed through the restrictions; null leaves the
            // choice to InstallAction.
            ServiceAccount? serviceAccount = GetServiceAccountFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnNull(ref args, accountRestrictions);

            return new InstallerParams
            {
                ServiceName = serviceName,
                ServicePath = path,
                UserName = username,
                Password = password,
                AutoAccept = autoAccept,
                ServiceAccount = serviceAccount,
                AllowedServiceAccounts 
                    = accountRestrictions.Allowed
            };
        }

        /// <summary>
        /// Matching is case-sensitive on the "service=" prefix. If the key is repeated, the last
        /// value wins. With no value, the name falls back to InstallerParams.DEFAULT_SERVICE_NAME.
        /// </summary>
        private static string GetServiceNameFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnDefaultServiceName(ref string[] args)
        {
            string serviceName = "";

            var newArgs = new System.Collections.Generic.List<string>();
            foreach (var arg in args)
            {
                if (arg.StartsWith(SERVICE_ARG))
                    serviceName = arg.Replace(SERVICE_ARG, "");
                else
                    newArgs.Add(arg);
            }

            args = newArgs.ToArray();

            if (string.IsNullOrEmpty(serviceName))
                serviceName = InstallerParams.DEFAULT_SERVICE_NAME;


            Console.WriteLine("service name = \"" + serviceName + "\"");

            return serviceName;
        }

        private static string GetPathFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnDefaultPath(ref string[] args)
        {
            string path = "";

            var newArgs = new System.Collections.Generic.List<string>();
            foreach (var arg in args)
            {
                if (arg.StartsWith(PATH_ARG))
                    path = arg.Replace(PATH_ARG, "");
                else
                    newArgs.Add(arg);
            }

            args = newArgs.ToArray();

            // Without path=, the entry assembly's folder is used; CodeBase is a file URI, so its
            // path is unescaped, turning %20 back into a space, before the directory is taken.
            if (string.IsNullOrEmpty(path))
            {
                var uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
                path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }

            // A trailing separator is always present afterwards, so "C:\svc" becomes "C:\svc\".
            path = EndPathWithSeparator(path);

            Console.WriteLine("Application path = \"" + path + "\"");

            return path;
        }

        private static string GetUserNameFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnEmpty(ref string[] args)
        {
            string username = "";

            var newArgs = new System.Collections.Generic.List<string>();
            foreach (var arg in args)
            {
                if (arg.StartsWith(USERNAME_ARG))
                    username = arg.Replace(USERNAME_ARG, "");
                else
                    newArgs.Add(arg);
            }

            args = newArgs.ToArray();

            // A repeated usr= keeps the last value; an empty one such as "usr=" returns "" and
            // prints nothing.
            if (string.IsNullOrEmpty(username))
            {
                return "";
            }

            Console.WriteLine("user = \"" + username + "\"");

            return username;
        }

        private static string GetPasswordFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnEmpty(ref string[] args)
        {
            string password = "";

            var newArgs = new System.Collections.Generic.List<string>();
            foreach (var arg in args)
            {
                if (arg.StartsWith(PASSWORD_ARG))
                    password = arg.Replace(PASSWORD_ARG, "");
                else
                    newArgs.Add(arg);
            }

            args = newArgs.ToArray();

            if (string.IsNullOrEmpty(password))
            {
                return "";
            }

            // Only a mask is printed, never the password value.
            Console.WriteLine("password = ****");

            return password;
        }

        private static ServiceAccount? GetServiceAccountFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnNull(ref string[] args, ServiceAccountRestrictions? accountRestrictions)
        {
            ServiceAccount? serviceAccount = null;

            var newArgs = new System.Collections.Generic.List<string>();
            foreach (var arg in args)
            {
                if (arg.StartsWith(ACCOUNT_ARG))
                {
                    var accountName = arg.Replace(ACCOUNT_ARG, "");
                    // Enum.Parse is case-sensitive here and needs a ServiceAccount member name
                    // such as "LocalSystem" (numbers also parse); an unknown name throws.
                    serviceAccount
                        = (ServiceAccount)Enum.Parse
                        (typeof(ServiceAccount), accountName);
                }
                else
                {
                    newArgs.Add(arg);
                }
            }

            args = newArgs.ToArray();

            // Without account= no restriction applies and null is returned, so the account is
            // chosen later from the allowed list.
            if (serviceAccount == null)
            {
                return null;
            }

            Console.WriteLine("Service account = " + serviceAccount);

            return ApplyRestrictions(serviceAccount, accountRestrictions);
        }

        private static bool GetAutoAcceptFromArgumentsAndRemoveFromArgumentsIfFoundOtherwiseReturnFalse(ref string[] args)
        {
            bool autoAccept = false;

            var newArgs = new System.Collections.Generic.List<string>();
            foreach (var arg in args)
            {
                // Every "y" or "Y" is removed, so it never reaches action matching.
                if (arg.ToLower() == AUTO_ACCEPT_ARG)
                    autoAccept = true;
                else
                    newArgs.Add(arg);
            }

            args = newArgs.ToArray();

            Console.WriteLine("Auto accept = " + autoAccept);

            return autoAccept;
        }

        /// <summary>
        /// A disallowed account is swapped for Default without a message: with Allowed
        /// {LocalService, NetworkService} and Default LocalService, account=User becomes
        /// LocalService, though the line before printed User.
        /// </summary>
        private static ServiceAccount? ApplyRestrictions(ServiceAccount? serviceAccount, ServiceAccountRestrictions? accountRestrictions)
        {
            if (accountRestrictions.Value.Allowed.Contains(serviceAccount.Value))
                return serviceAccount;

            return accountRestrictions.Value.Default;
        }

        private static string EndPathWithSeparator(string path)
        {
            var sep = $"{Path.DirectorySeparatorChar}";
            if (!path.EndsWith(sep))
            {
                path += sep;
            }

            return path;
        }
    }
}
