using Service.windows.ui.wpf.ViewModels;
using System.Windows;

namespace Service.windows.ui.wpf
{
    /// <summary>
    /// The setup window that App (Service.windows) starts; it shows the page MainViewModel selects.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }
    }
}
