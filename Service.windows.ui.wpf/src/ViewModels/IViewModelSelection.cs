/*
 * Activates a page by pairing its ViewEnum with the view model shown.
 */
using Service.windows.ui.wpf.ViewModels;

namespace Service.windows.ui.wpf.ViewModels
{
    public interface IViewModelSelection
    {
        void SetView(ViewEnum activeView, BaseViewModel selectedViewModel);
    }
}
