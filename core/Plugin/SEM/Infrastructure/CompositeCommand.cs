/*
 * Bundles several commands into one ICommand. Executing runs each of them in array order with the
 * same parameter, and CanExecute is true only when every one agrees.
 */
using System;
using System.Linq;
using System.Windows.Input;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// Runs its commands in their order; it may run when each of them may.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly ICommand[] commands;

        public CompositeCommand(params ICommand[] commands)
        {
            this.commands = commands;
        }

        public event EventHandler CanExecuteChanged
        {
            // A handler subscribed here is attached to each inner command, so a state change in
            // any one of them reaches it.
            add => Array.ForEach(commands, command => command.CanExecuteChanged += value);
            remove => Array.ForEach(commands, command => command.CanExecuteChanged -= value);
        }

        public bool CanExecute(object parameter)
        {
            // All returns true on an empty array, so a composite with no commands can always
            // execute.
            return commands.All(command => command.CanExecute(parameter));
        }

        public void Execute(object parameter)
        {
            Array.ForEach(commands, command => command.Execute(parameter));
        }
    }
}
