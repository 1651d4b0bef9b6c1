using System.ComponentModel;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The plug-in's settings. PropertyChanged repeats the settings' own changes, such as a replaced part.
    /// </summary>
    public interface ISemSettingsService : INotifyPropertyChanged
    {
        SemAppSettings Settings { get; }
    }
}
