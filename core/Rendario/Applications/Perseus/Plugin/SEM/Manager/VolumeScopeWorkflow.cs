using Maps.Plugins.Interfaces.Workflow;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// The guided workflow of a serial block-face job.
    /// </summary>
    public class VolumeScopeWorkflow : IWorkflow
    {
    }
}
