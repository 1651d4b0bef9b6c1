// The host's part: creates the host stand-in, loads and starts the plug-in, and prints what it exposes.
using System;
using System.IO;
using System.Reflection;
using System.Linq;
using Maps.Host;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM;
using Rendario.Common.Metadata;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            var host = new HostServices();
            // The template is added before Initialize, which lists the templates only once, when
            // it builds its template editors.
            var templateLayer = new TileLayer { PluginGuid = PluginGuidHolder.Guid, DisplayName = "Overview" };
            host.Templates.Templates.Add(new TileSetTemplate(templateLayer, new SemAcquisitionParameters(BeamType.Electron), true));
            var plugin = new SemPlugin();
            plugin.Initialize(host);

            // Each plug-in property whose type lies in a ViewModels namespace is printed. Reading
            // a lazily made one builds it, and one that needs WPF fails with its load error
            // wrapped by reflection.
            foreach (var place in typeof(SemPlugin).GetProperties().Where(p => p.PropertyType.Namespace.Contains(".ViewModels")))
            {
                try
                {
                    Print(place.Name, place.GetValue(plugin));
                }
                catch (TargetInvocationException e) when (e.InnerException is FileNotFoundException || e.InnerException is TypeLoadException)
                {
                    Console.WriteLine(place.Name + ": needs WPF");
                }
            }
            foreach (var step in plugin.WorkflowSteps)
            {
                Console.WriteLine("Workflow step: " + step.DisplayName);
            }
            Print("Project menu", plugin.CreateProjectMenu(Guid.Empty));
            foreach (var template in plugin.TileSetTemplates)
            {
                Print("Template " + template.TileLayer.DisplayName, template);
            }
            foreach (var page in plugin.SettingsPages)
            {
                page.ImportSettings();
                Print("Settings page", page);
            }
        }

        /// <summary>
        /// Prints the view model's type name, then each of its commands and whether it can run with
        /// a null parameter. It then recurses into the view-model properties, two spaces deeper
        /// each level.
        /// </summary>
        private static void Print(string place, object viewModel, string indent = "")
        {
            Console.WriteLine(indent + place + ": " + (viewModel?.GetType().Name ?? "none yet"));
            if (viewModel == null)
            {
                return;
            }
            // Properties whose type cannot load are dropped first, so the later tests on
            // PropertyType do not throw.
            var properties = viewModel.GetType().GetProperties().Where(Loads).ToList();
            foreach (var property in properties.Where(p => typeof(IMapsCommand).IsAssignableFrom(p.PropertyType)))
            {
                var command = (IMapsCommand)property.GetValue(viewModel);
                Console.WriteLine(indent + "  command " + property.Name + (command.CanExecute(null) ? "" : " (disabled)"));
            }
            // Only properties declared on the runtime type itself are followed, not inherited
            // ones.
            foreach (var part in properties.Where(p => p.DeclaringType == viewModel.GetType() && p.PropertyType.Name.EndsWith("ViewModel")))
            {
                Print(part.Name, part.GetValue(viewModel), indent + "  ");
            }
        }

        /// <summary>Whether the property's type loads here: a WPF type does not.</summary>
        private static bool Loads(PropertyInfo property)
        {
            try
            {
                // Reading PropertyType resolves the type, which throws FileNotFoundException when
                // its assembly is absent; the null test only forces that read.
                return property.PropertyType != null;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }
    }
}
