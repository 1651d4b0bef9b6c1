// The host's part: creates the host stand-in, loads and starts the plug-in, and prints what it exposes.
using System;
using System.Linq;
using Maps.Host;
using Maps.Plugins.Interfaces;
using Maps.Plugins.ViewModels;
using Rendario.Applications.Perseus.Plugin.SEM;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            var plugin = new SemPlugin();
            plugin.Initialize(new HostServices());

            foreach (var place in typeof(SemPlugin).GetProperties().Where(p => p.PropertyType.Namespace.EndsWith(".ViewModels")))
            {
                var viewModel = place.GetValue(plugin);
                Console.WriteLine(place.Name + ": " + viewModel.GetType().Name);
                var commands = viewModel.GetType().GetProperties()
                    .Where(p => typeof(IMapsCommand).IsAssignableFrom(p.PropertyType))
                    .Select(p => p.GetValue(viewModel) as MapsCommand);
                foreach (var command in commands.Where(c => c != null))
                {
                    Console.WriteLine("  command " + command.Name + (command.CanExecute(null) ? "" : " (disabled)"));
                }
            }
        }
    }
}
