/*
 * Reinstalls the running program as a Windows service. Execute builds the same user-account
 * InstallerParams as the install command, stores it in GlobalInstallerParam.Param, then uninstalls
 * and installs again with that one object. Each step has its own try block, so a failed uninstall
 * shows an Uninstall Error and switches to UninstallPage but does not stop the install attempt.
 * The install outcome decides the last view: ServicePage through Success, or InstallPage set
 * directly on the switcher after an Install Error.
 */
using Service.installer.Params;
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using Service.installer;
using System.IO;
using System.Reflection;

namespace Service.windows.ui.wpf.Commands
{
    public class ReinstallServiceCommand : ViewSwitchableCommand
    {
        public event EventHandler CanExecuteChanged;

        public ReinstallServiceCommand(IViewModelSwitcher switcher)
            : base(switcher, ViewEnum.ServicePage, ViewEnum.UninstallPage)
        {

        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override  void Execute(object parameter)
        {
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
                ServiceSelfInstaller.UninstallService(param);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occurred \r\n " + ex.Message, "Uninstall Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Failed();
            }
            // Runs even after a failed uninstall; a later Success here replaces the UninstallPage
            // view chosen by Failed above.
            try
            {
                ServiceSelfInstaller.InstallService(param);
                Success();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occurred \r\n " + ex.Message, "Install Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Sets InstallPage directly rather than calling Failed, whose target for this
                // command is UninstallPage.
                switcher.SetView(ViewEnum.InstallPage);
            }
        }

        private string GetUserName()
        {
            string userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

            int pos = userName.IndexOf("\\");
            // Same local-account conversion as in the install command: the part from the backslash
            // at index pos is kept and prefixed with a dot, so HOST\svc becomes .\svc.
            if (pos != 0 && pos < userName.Length)
            {
                userName = userName.Substring(pos, userName.Length - pos);
                userName = "."+userName;                

            }
            else{
                userName = ".\\" + userName;
            }
            return userName;
        }

        private string GetServicePath()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
            string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString())){
                path = path + Path.DirectorySeparatorChar.ToString();
            }

            return path;
        }

        private string GetServiceName()
        {
            // The entry assembly's file name, such as Svc.exe, becomes ServiceName with its
            // extension kept.
            UriBuilder uri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase);
            return Path.GetFileName(Uri.UnescapeDataString(uri.Path));
        }

    }
}
