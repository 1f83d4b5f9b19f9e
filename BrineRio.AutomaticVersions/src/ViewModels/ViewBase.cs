/*
 * Base for view models that raises PropertyChanged with the given property name and does nothing
 * when no handler is attached.
 */
using System.ComponentModel;

namespace BrineRio.AutomaticVersions.ViewModels
{
    public class ViewBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
