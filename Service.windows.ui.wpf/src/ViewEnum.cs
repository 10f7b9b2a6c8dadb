/*
 * Names the pages that the commands switch between after each operation.
 */
namespace Service.windows.ui.wpf
{
    public enum ViewEnum
    {
        Init = 0,        
        ServicePage = 1,
        InstallPage = 2,
        UninstallPage = 3,
        ErrorPage = 4,
    }
}
