/*
 * Base for view models that raise PropertyChanged by property name for data binding.
 */
using System.ComponentModel;

namespace ActsExpertise
{
    internal abstract class ViewModelBase : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) {
            // With no subscribers nothing is raised.
            if (this.PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
