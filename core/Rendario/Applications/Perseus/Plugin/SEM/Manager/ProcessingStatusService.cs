using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class ProcessingStatusService : IProcessingStatusService
    {
    }
}
