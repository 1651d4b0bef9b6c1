// Stand-in for the host's plug-in SDK: a named command whose action runs on a worker thread, one run at a time.
using System;
using System.Threading.Tasks;
using Maps.Plugins.Interfaces;

namespace Maps.Plugins.ViewModels
{
    public class MapsAsyncCommand : IMapsAsyncCommand
    {
        private readonly Func<object, Task> execute;
        private readonly Func<bool> canExecute;
        private volatile bool isExecuting;

        /// <summary>The last flag is an option of the host's views; the stand-in has none and ignores it.</summary>
        public MapsAsyncCommand(Action<object> execute, Func<bool> canExecute, string name, bool runsWhenLocked)
            : this(parameter => Task.Run(() => execute(parameter)), canExecute, name)
        {
        }

        /// <summary>A command that runs until the task ends.</summary>
        public MapsAsyncCommand(Func<Task> execute, Func<bool> canExecute, string name, bool runsWhenLocked)
            : this(parameter => Task.Run(execute), canExecute, name)
        {
        }

        private MapsAsyncCommand(Func<object, Task> execute, Func<bool> canExecute, string name)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            Name = name;
        }

        public string Name { get; }

        public bool IsExecuting => isExecuting;

        public event EventHandler CanExecuteChanged;

        /// <summary>The predicate is asked even while the command runs, so that it may tell why it waits.</summary>
        public bool CanExecute(object parameter)
        {
            return canExecute() && !isExecuting;
        }

        public async void Execute(object parameter)
        {
            isExecuting = true;
            RaiseCanExecuteChanged();
            try
            {
                await execute(parameter);
            }
            finally
            {
                isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
