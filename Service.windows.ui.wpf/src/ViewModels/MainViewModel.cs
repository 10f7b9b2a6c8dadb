/*
 * Chooses the page that MainWindow shows. SetView(ViewEnum) builds a fresh view model for the
 * requested page and hands both to SetView(ViewEnum, BaseViewModel), whose setters raise
 * PropertyChanged for ActiveView and then for SelectedViewModel. The constructor starts with Init,
 * so the window opens on the service page.
 */
namespace Service.windows.ui.wpf.ViewModels
{
    /// <summary>
    /// View model of MainWindow: holds the page shown and switches it for the commands.
    /// </summary>
    public class MainViewModel : BaseViewModel, IViewModelSwitcher, IViewModelSelection
    {
        private ViewEnum activeView;
        private BaseViewModel selectedViewModel;

        public MainViewModel()
        {
            SetView(ViewEnum.Init);
        }

        public ViewEnum ActiveView
        {
            get { return activeView; }
            private set { activeView = value; OnPropertyChanged(); }
        }

        public BaseViewModel SelectedViewModel
        {
            get { return selectedViewModel; }
            private set { selectedViewModel = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Init opens the service page; after a command the service page reports success.
        /// </summary>
        public ViewEnum SetView(ViewEnum view)
        {
            switch (view)
            {
                case ViewEnum.InstallPage:
                    // Each call builds a new page view model, so no page state carries over
                    // between switches.
                    SetView(view, new InstallViewModel(this));
                    break;
                case ViewEnum.UninstallPage:
                    SetView(view, new UninstallViewModel(this));
                    break;
                case ViewEnum.Init:
                    SetView(ViewEnum.ServicePage, new ServiceViewModel(this, "Install, uninstall or reinstall the synchronization service. Installing runs it under your Windows account."));
                    break;
                // Any other value, ServicePage included, shows the service page with the success
                // message.
                default:
                    SetView(ViewEnum.ServicePage, new ServiceViewModel(this, "Done."));
                    break;
            }
            // Returns ActiveView after the switch. This is ServicePage for every value other than
            // InstallPage and UninstallPage, Init included.
            return ActiveView;
        }

        public void SetView(ViewEnum activeView, BaseViewModel selectedViewModel)
        {
            ActiveView = activeView;
            SelectedViewModel = selectedViewModel;
        }
    }
}
