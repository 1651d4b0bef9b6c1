// The host's part: creates the host stand-in, loads and starts the plug-in, and prints what it exposes.
using System;
using System.Linq;
using Maps.Host;
using Maps.Plugins.Interfaces;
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
                Print(place.Name, place.GetValue(plugin));
            }
            foreach (var page in plugin.SettingsPages)
            {
                page.ImportSettings();
                Print("Settings page", page);
            }
        }

        private static void Print(string place, object viewModel)
        {
            Console.WriteLine(place + ": " + viewModel.GetType().Name);
            foreach (var property in viewModel.GetType().GetProperties().Where(p => typeof(IMapsCommand).IsAssignableFrom(p.PropertyType)))
            {
                var command = (IMapsCommand)property.GetValue(viewModel);
                Console.WriteLine("  command " + property.Name + (command.CanExecute(null) ? "" : " (disabled)"));
            }
        }
    }
}
