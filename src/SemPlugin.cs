using Maps.Plugins.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM
{
    /// <summary>
    /// The plug-in's start: the host calls Initialize once, and shows the view models exposed here.
    /// </summary>
    public class SemPlugin : IPlugin
    {
        public ViewModels.PluginPanelViewModel PluginPanel { get; private set; }

        public void Initialize(IServiceLocator services)
        {
            PluginPanel = new ViewModels.PluginPanelViewModel(services);
        }
    }
}
