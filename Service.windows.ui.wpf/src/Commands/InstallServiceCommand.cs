/*
 * Installs the running program as a Windows service under the current user's account, using the
 * password typed into a PasswordBox. Execute builds an InstallerParams from the entry assembly's
 * folder and file name plus the current Windows identity, stores it in GlobalInstallerParam.Param,
 * then calls ServiceSelfInstaller.InstallService. The base class then switches to ServicePage on
 * success; on an exception it shows the message text and switches to InstallPage.
 */
using Service.installer.Params;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;

namespace Service.windows.ui.wpf.Commands
{
    public class InstallServiceCommand:ViewSwitchableCommand
    {
        
        public InstallServiceCommand(IViewModelSwitcher switcher)
            : base(switcher, ViewEnum.ServicePage, ViewEnum.InstallPage)
        {

        }
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            // The command parameter must be the PasswordBox itself; any other object makes this
            // cast throw, and it runs before the try block.
            PasswordBox passwordBox = (PasswordBox)parameter;
            InstallerParams param = new InstallerParams()
            {
                ServicePath = GetServicePath(),
                ServiceName = GetServiceName(),
                UserName = GetUserName(),
                Password = passwordBox.Password,
                ServiceAccount = ServiceAccount.User,
                AutoAccept = true,

                AllowedServiceAccounts = new List<ServiceAccount>()
                {
                    ServiceAccount.User
                }
            };
            try
            {
                GlobalInstallerParam.Param = param;
                installer.ServiceSelfInstaller.InstallService(param);
                Success();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occurred \r\n " + ex.Message, "Install Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Failed();
            }
        }

        private string GetUserName()
        {
            string userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

            // Turns a domain-qualified name into a local-machine one: for HOST\svc, pos is 4,
            // Substring keeps \svc, and the dot prefix gives .\svc.
            int pos = userName.IndexOf("\\");
            if (pos != 0 && pos < userName.Length)
            {
                userName = userName.Substring(pos, userName.Length - pos);
                userName = "." + userName;

            }
            else
            {
                userName = ".\\" + userName;
            }
            return userName;
        }

        private string GetServicePath()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));

            // GetDirectoryName returns a folder without a trailing separator except for a root, so
            // one is added: C:\Apps\Svc becomes C:\Apps\Svc\.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path = path + Path.DirectorySeparatorChar.ToString();
            }

            return path;
        }

        private string GetServiceName()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
            return Path.GetFileName(Uri.UnescapeDataString(uri.Path));
        }
    }
}
