// Stand-in for the host's plug-in SDK: a named command that runs an action.
using System;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.ViewModels
{
    public class MapsCommand : IMapsCommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public MapsCommand(Action<object> execute, string name = null) : this(execute, (Func<object, bool>)null, name)
        {
        }

        public MapsCommand(Action<object> execute, Func<bool> canExecute, string name = null) : this(execute, _ => canExecute == null || canExecute(), name)
        {
        }

        public MapsCommand(Action<object> execute, Func<object, bool> canExecute, string name = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            Name = name;
        }

        /// <summary>The last flag is an option of the host's views; the stand-in has none and ignores it.</summary>
        public MapsCommand(Action<object> execute, string name, bool runsWhenLocked) : this(execute, name)
        {
        }

        /// <summary>
        /// The overloads here and below that take a predicate drop runsWhenLocked too, just as the
        /// one above does.
        /// </summary>
        public MapsCommand(Action<object> execute, Func<bool> canExecute, string name, bool runsWhenLocked) : this(execute, canExecute, name)
        {
        }

        public MapsCommand(Action<object> execute, Func<object, bool> canExecute, string name, bool runsWhenLocked) : this(execute, canExecute, name)
        {
        }

        public string Name { get; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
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
