// Stand-in for the host's plug-in SDK: base of the host's view models.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Maps.Plugins.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
