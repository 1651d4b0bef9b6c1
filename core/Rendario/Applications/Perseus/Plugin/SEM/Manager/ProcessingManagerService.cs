using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Whether acquired data goes to the processing service.
    /// </summary>
    public class ProcessingManagerService : IProcessingManagerService
    {
        public bool UseProcessingService { get; set; }
    }
}
