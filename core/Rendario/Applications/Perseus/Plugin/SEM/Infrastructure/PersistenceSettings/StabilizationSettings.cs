namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    public class StabilizationSettings
    {
        public bool StopAfterFailedRegistration { get; set; }
    }
}
