/*
 * The application's settings for the plug-in. Most sections are get-only objects, created once and
 * changed in place, and changes inside them raise nothing here. Only Processing and
 * PreviewSettings can be replaced, and each replacement raises PropertyChanged under its own name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    public class SemAppSettings : ISemAppSettingsNoExtDep, INotifyPropertyChanged
    {
        private IProcessingSettings processing = new ProcessingSettings();
        /// <summary>
        /// One parameter set per beam, electron first and ion second.
        /// </summary>
        private List<ISemAcquisitionParameters> previewSettings = new List<ISemAcquisitionParameters>
        {
            new SemAcquisitionParameters(BeamType.Electron),
            new SemAcquisitionParameters(BeamType.Ion),
        };

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A plain settings object. Changes to its fields raise no event here.
        /// </summary>
        public InstrumentSettings Instrument { get; } = new InstrumentSettings();

        public StabilizationSettings Stabilization { get; } = new StabilizationSettings();

        public AcquisitionSettings Acquisition { get; } = new AcquisitionSettings();

        public StageSettings Stage { get; } = new StageSettings();

        public XtuiSettings XtuiSettings { get; } = new XtuiSettings();

        public TemplatesSettings TemplatesSettings { get; } = new TemplatesSettings();

        /// <summary>The scan rotation that the workflow sets the microscope to, in degrees.</summary>
        public double DefaultScanRotation_deg { get; set; }

        public EmailNotificationSettings EmailNotification { get; } = new EmailNotificationSettings();

        public SlicerSettings Slicer { get; } = new SlicerSettings();

        public DebrisAnalysisSettings DebrisAnalysis { get; } = new DebrisAnalysisSettings();

        /// <summary>
        /// A plain auto-property, so a change raises nothing.
        /// </summary>
        public bool PreferScanRotationForCreate { get; set; }

        public IProcessingSettings Processing
        {
            get => processing;
            set
            {
                // The new object's own PropertyChanged is not forwarded from here.
                processing = value;
                // Raised on every set, even with the same object.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Processing)));
            }
        }

        /// <summary>
        /// How a snapshot or preview is taken with each beam.
        /// </summary>
        public List<ISemAcquisitionParameters> PreviewSettings
        {
            get => previewSettings;
            set
            {
                // Replaces the whole list. Changes made to the list itself raise nothing.
                previewSettings = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PreviewSettings)));
            }
        }
    }
}
