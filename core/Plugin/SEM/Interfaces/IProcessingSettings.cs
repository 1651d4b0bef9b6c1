/*
 * Processing switches in the application settings, each notified by name: manual-stop suspension,
 * precompute, info files and live tracking.
 */
using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    public interface IProcessingSettings : INotifyPropertyChanged
    {
        bool SuspendProcessingWhenManualStop { get; set; }

        bool AmiraPrecomputeEnabled { get; set; }

        bool GenerateAmiraInfoFiles { get; set; }

        bool LiveTrackerEnabled { get; set; }
    }
}
