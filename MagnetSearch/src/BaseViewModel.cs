/*
 * Base class for bindable view models: NotifyPropertyChanged raises PropertyChanged with the given
 * property name whenever a handler is subscribed.
 */
using System.ComponentModel;

namespace MagnetSearch
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
