using System.ComponentModel;

namespace ObdaDex.ViewModels
{
    /// <summary>
    /// Base of every view model: raises PropertyChanged for the view's bindings.
    /// </summary>
    class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
