using Service.windows.ui.wpf.Commands;
using System.Windows.Input;

namespace Service.windows.ui.wpf.ViewModels
{
    /// <summary>
    /// A page of the setup screens. Each page offers the service commands its view shows; the
    /// command parameter is the page's PasswordBox.
    /// </summary>
    public abstract class PageViewModel : BaseViewModel
    {
        protected PageViewModel(IViewModelSwitcher switcher, string message)
        {
            Message = message;
            InstallCommand = new InstallServiceCommand(switcher);
            UninstallCommand = new UninstallServiceCommand(switcher);
            ReinstallCommand = new ReinstallServiceCommand(switcher);
        }

        public string Message { get; }
        public ICommand InstallCommand { get; }
        public ICommand UninstallCommand { get; }
        public ICommand ReinstallCommand { get; }
    }

    /// <summary>
    /// ServicePage: start page and the page after every successful command.
    /// </summary>
    public class ServiceViewModel : PageViewModel
    {
        public ServiceViewModel(IViewModelSwitcher switcher, string message) : base(switcher, message) { }
    }

    /// <summary>
    /// InstallPage: shown when installing failed.
    /// </summary>
    public class InstallViewModel : PageViewModel
    {
        public InstallViewModel(IViewModelSwitcher switcher) : base(switcher, "Installing the service failed. Enter your Windows password and try again.") { }
    }

    /// <summary>
    /// UninstallPage: shown when uninstalling failed.
    /// </summary>
    public class UninstallViewModel : PageViewModel
    {
        public UninstallViewModel(IViewModelSwitcher switcher) : base(switcher, "Uninstalling the service failed. Try again or reinstall it.") { }
    }
}
