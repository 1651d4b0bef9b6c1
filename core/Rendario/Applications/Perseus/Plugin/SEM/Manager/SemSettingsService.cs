/*
 * Owns one SemAppSettings instance for the service's lifetime and raises its property changes
 * again with this service as sender, so listeners subscribe here.
 */
using System.ComponentModel;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemSettingsService : ISemSettingsService
    {
        public SemSettingsService()
        {
            Settings.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SemAppSettings Settings { get; } = new SemAppSettings();
    }
}
