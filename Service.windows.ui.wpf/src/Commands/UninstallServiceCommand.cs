/*
 * Removes the Windows service registered for the running program. Execute builds InstallerParams
 * from the entry assembly's folder and file name, with empty UserName and Password, and passes it
 * to ServiceSelfInstaller.UninstallService. On success the base class switches to ServicePage; on
 * an exception the message is shown and the view moves to UninstallPage.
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
    public class UninstallServiceCommand : ViewSwitchableCommand
    {
        public event EventHandler CanExecuteChanged;

        public UninstallServiceCommand(IViewModelSwitcher switcher)
            : base(switcher, ViewEnum.ServicePage, ViewEnum.UninstallPage)
        {

        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            PasswordBox passwordBox = (PasswordBox)parameter;
            InstallerParams param = new InstallerParams()
            {
                ServicePath = GetServicePath(),
                ServiceName = GetServiceName(),
                UserName = "",
                Password = "",
                ServiceAccount = ServiceAccount.User,
                AutoAccept = true,

                AllowedServiceAccounts = new List<ServiceAccount>()
                {
                    ServiceAccount.User
                }
            };
            try
            {
                installer.ServiceSelfInstaller.UninstallService(param);
                Success();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occurred \r\n " + ex.Message, "Uninstalls Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Failed();

            }
        }

        private string GetServicePath()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
            // Unescaping turns the CodeBase URI path back into a file path, so %20 becomes a
            // space, before the folder is taken from it.
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));

            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path = path + Path.DirectorySeparatorChar.ToString();
            }

            return path;
        }

        private string GetServiceName()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
            // Computed the same way as in the install and reinstall commands, so all three pass
            // the same ServiceName for one executable.
            return Path.GetFileName(Uri.UnescapeDataString(uri.Path));
        }
    }
}
