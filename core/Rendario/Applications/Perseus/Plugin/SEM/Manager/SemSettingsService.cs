using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemSettingsService : ISemSettingsService
    {
        public SemAppSettings Settings { get; } = new SemAppSettings();
    }
}
