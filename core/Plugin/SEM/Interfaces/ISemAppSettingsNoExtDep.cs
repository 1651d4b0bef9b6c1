/*
 * Application settings for the instrument and for processing, needing no outside library.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings;

namespace Plugin.SEM.Interfaces
{
    public interface ISemAppSettingsNoExtDep
    {
        InstrumentSettings Instrument { get; }

        IProcessingSettings Processing { get; }
    }
}
