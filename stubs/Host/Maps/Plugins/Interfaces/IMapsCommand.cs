// Stand-in for the host's plug-in SDK: a command bound by the host's views.
using System.Windows.Input;

namespace Maps.Plugins.Interfaces
{
    public interface IMapsCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }
}
