using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Service.windows.ui.wpf.ViewModels
{
    /// <summary>
    /// Base of the setup screens' view models; tells the bound views of changed properties.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
