/*
 * Lets commands change the displayed page; they ignore the returned ViewEnum.
 */
namespace Service.windows.ui.wpf
{
    public interface IViewModelSwitcher
    {
        ViewEnum SetView(ViewEnum view);
    }
}
