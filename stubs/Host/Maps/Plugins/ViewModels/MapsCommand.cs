// Stand-in for the host's plug-in SDK: a named command that runs an action.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.ViewModels
{
    public class MapsCommand : IMapsCommand
    {
        private readonly Action<object> execute;
        private readonly Func<bool> canExecute;

        public MapsCommand(Action<object> execute, string name = null) : this(execute, null, name)
        {
        }

        public MapsCommand(Action<object> execute, Func<bool> canExecute, string name = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            Name = name;
        }

        public string Name { get; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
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
