// Stand-in for the host's plug-in SDK: a named command that runs an action.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.ViewModels
{
    public class MapsCommand : IMapsCommand
    {
        private readonly Action<object> execute;

        public MapsCommand(Action<object> execute, string name)
        {
            this.execute = execute;
            Name = name;
        }

        public string Name { get; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
