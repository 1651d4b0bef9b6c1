using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The host's services that the plug-in's screens reach through its project helper.
    /// </summary>
    public interface IMapsServices
    {
        IJobDirector JobDirector { get; }

        IDialogService DialogService { get; }

        ILayersManagerService LayersManagerService { get; }

        ISelectionService SelectionService { get; }
    }
}
