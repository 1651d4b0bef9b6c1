/*
 * Four processing switches, each kept in its own field. Every setter goes through one helper,
 * which raises PropertyChanged only when the value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    public class ProcessingSettings : IProcessingSettings
    {
        private bool suspendProcessingWhenManualStop;
        private bool amiraPrecomputeEnabled;
        private bool generateAmiraInfoFiles;
        private bool liveTrackerEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool SuspendProcessingWhenManualStop
        {
            get => suspendProcessingWhenManualStop;
            set => Set(ref suspendProcessingWhenManualStop, value);
        }

        public bool AmiraPrecomputeEnabled
        {
            get => amiraPrecomputeEnabled;
            set => Set(ref amiraPrecomputeEnabled, value);
        }

        public bool GenerateAmiraInfoFiles
        {
            get => generateAmiraInfoFiles;
            set => Set(ref generateAmiraInfoFiles, value);
        }

        public bool LiveTrackerEnabled
        {
            get => liveTrackerEnabled;
            set => Set(ref liveTrackerEnabled, value);
        }

        /// <summary>
        /// CallerMemberName gives the calling property's name, so each setter raises its own name.
        /// </summary>
        private void Set(ref bool field, bool value, [CallerMemberName] string propertyName = null)
        {
            // Equal values raise nothing.
            if (field != value)
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
