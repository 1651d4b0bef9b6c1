/*
 * Holds the scan resolution, dwell time and frame count for an image grab. It loads them from the
 * acquisition parameters and writes them back in SaveSettings. The resolutions offered come from
 * the microscope for the current beam type, or from a fixed fallback list. The DwellTime and
 * NumberOfFrames setters enforce ranges. An out-of-range value sets IsValid false, raises
 * ImageGrabSettingsChanged and throws ValidationException, and the stored value stays as it was.
 * Every assignment to IsDirty also raises ImageGrabSettingsChanged.
 */
using System;
using System.Collections.Generic;
using Rendario.Applications.SAL;
using Rendario.Types;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    /// <summary>
    /// SemImageGrabSettingsViewModel class - contains all scan settings and resolutions available on AC
    /// </summary>
    public class SemImageGrabSettingsViewModel : BindableBase
    {
        /// <summary>
        /// May be null. The constructor and ImportSettings both check for that.
        /// </summary>
        private readonly ISemAcquisitionParameters semAcquisitionParameters;
        private readonly ISemMicroscopeManager semMicroscopeManager;
        private ScanResolution scanResolution;
        private Dwell dwellTime;
        private uint numberOfFrames;
        /// <summary>
        /// ImportSettings can append to this list, so it may end up holding a resolution the filter
        /// below removed.
        /// </summary>
        private IList<ScanResolution> availableResolutions;
        private bool isDirty;

        public event EventHandler ImageGrabSettingsChanged;

        /// <summary>
        /// Starts true and turns false only while a rejected dwell time or frame count is pending.
        /// </summary>
        private bool isValid = true;

        public SemImageGrabSettingsViewModel(ISemAcquisitionParameters semAcquisitionParameters, ISemMicroscopeManager semMicroscopeManager)
        {
            this.semAcquisitionParameters = semAcquisitionParameters;
            this.semMicroscopeManager = semMicroscopeManager;

            // Creating AvailableResolutionsList
            if (semMicroscopeManager != null && semAcquisitionParameters != null && semMicroscopeManager.AvailableBeams.Contains(semAcquisitionParameters.BeamType))
            {
                // This branch needs both dependencies present and the beam type among the
                // microscope's available beams.
                var availableResolutions = new List<ScanResolution>();
                var acqResolutions =
                    semMicroscopeManager.Acquisition.GetAvailableResolutions(semAcquisitionParameters.BeamType, false);
                foreach (var resolution in acqResolutions)
                {
                    // Square resolutions are dropped. For example, 1024x1024 is skipped and
                    // 1024x884 is kept.
                    if (resolution.Width != resolution.Height)
                    {
                        availableResolutions.Add(resolution);
                    }
                }
                this.availableResolutions = availableResolutions;
                // Enabled is set only here. The fallback branch leaves it untouched.
                Enabled = true;
            }
            else
            {
                // No local variable is in scope in this branch, so the field receives this fixed
                // list of six.
                availableResolutions = new List<ScanResolution>
                {
                    new ScanResolution(128, 111),
                    new ScanResolution(256, 221),
                    new ScanResolution(512, 442),
                    new ScanResolution(1024, 884),
                    new ScanResolution(2048, 1768),
                    new ScanResolution(4096, 3536),
                };
            }

            // Runs last, so availableResolutions is set before ImportSettings looks up or indexes
            // into it.
            ImportSettings();
        }

        #region IProperties

        public ScanResolution ScanResolution
        {
            get => scanResolution;
            set
            {
                // A change goes through here only after a successful import, and it marks the grab
                // settings dirty.
                if (!scanResolution.Equals(value))
                {
                    scanResolution = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(ScanResolution));
                }
            }
        }

        
        public Dwell DwellTime
        {
            get => dwellTime;
            set
            {
                if (dwellTime != value)
                {
                    // The range is inclusive: 50 ns up to 1 ms, taken from DwellMin and DwellMax.
                    // The throw happens before assignment, so dwellTime keeps its old value.
                    // Listeners are told about the invalid state first.
                    if (value > DwellMax || value < DwellMin)
                    {
                        IsValid = false;
                        OnImageGrabSettingsChanged();
                        throw new ValidationException(string.Format("Must be between {0} and {1}",
                            DwellMin.ToString("0.####"), DwellMax.ToString("0.####")));
                    }
                    dwellTime = value;
                    IsDirty = true;
                    // A valid value clears any earlier rejection.
                    IsValid = true;
                    OnPropertyChanged(nameof(DwellTime));
                }
            }
        }

        private void OnImageGrabSettingsChanged()
        {
            ImageGrabSettingsChanged?.Invoke(this, EventArgs.Empty);
        }
        public bool IsValid
        {
            get => isValid;
            set
            {
                if (isValid != value)
                {
                    isValid = value;
                    OnPropertyChanged(nameof(IsValid));
                }
            }
        }
        public uint NumberOfFrames
        {
            get => numberOfFrames;
            set
            {
                if (numberOfFrames != value)
                {
                    // The range is 1 to 256, inclusive. For example, 0 or 300 sets IsValid false,
                    // raises the event and throws, and numberOfFrames is not changed.
                    if (value > NumberOfFramesMax || value < NumberOfFramesMin)
                    {
                        IsValid = false;
                        OnImageGrabSettingsChanged();
                        throw new ValidationException(string.Format("Must be between {0} and {1}",
                            NumberOfFramesMin, NumberOfFramesMax));
                    }
                    numberOfFrames = value;
                    // IsValid is updated before IsDirty, so the event raised by IsDirty already
                    // sees the valid state.
                    IsValid = true;
                    IsDirty = true;
                    OnPropertyChanged(nameof(NumberOfFrames));
                }
            }
        }

        public IList<ScanResolution> AvailableResolutions
        {
            get => availableResolutions;
            set
            {
                // The comparison is by reference. Assigning a different list, even with equal
                // contents, marks the settings dirty.
                if (availableResolutions != value)
                {
                    availableResolutions = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(AvailableResolutions));
                }
            }
        }

        public bool Enabled
        {
            get => Get();
            set => Set(value);
        }

        #endregion

        #region Limiter Properties

        /// <summary>
        /// Each of these limit getters builds a new value on every call.
        /// </summary>
        public Dwell DwellMin
        {
            get
            {
                return new Dwell(50, TimeUnit.NanoSeconds);
            }
        }
        public Dwell DwellMax
        {
            get
            {
                return new Dwell(1, TimeUnit.MilliSeconds);
            }
        }
        public uint NumberOfFramesMin
        {
            get
            {
                return 1;
            }
        }
        public uint NumberOfFramesMax
        {
            get
            {
                return 256;
            }
        }


        #endregion

        public bool IsDirty
        {
            get => isDirty;
            set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    OnPropertyChanged(nameof(IsDirty));
                }
                // Raised on every assignment, so ImportSettings and SaveSettings always notify
                // listeners.
                OnImageGrabSettingsChanged();
            }
        }

        /// <summary>
        /// Imports settings and values on AC by which viewmodel is not affected
        /// </summary>
        public void ImportSettings()
        {
            if (semAcquisitionParameters != null)
            {
                // The fields are written directly, so no PropertyChanged is raised for them and
                // the range checks are skipped. An imported frame count outside 1 to 256 is kept
                // as it is.
                dwellTime = semAcquisitionParameters.DwellTime;
                scanResolution = semAcquisitionParameters.ScanResolution;
                // Keeps the current resolution selectable. For example, a stored 1024x1024 that
                // the square filter removed is appended back to the end of the list.
                if (!availableResolutions.Contains(scanResolution))
                {
                    availableResolutions.Add(scanResolution);
                }
                numberOfFrames = (uint)(semAcquisitionParameters.MeaSettings.ReferenceNumberOfFrames);
            }
            else
            {
                // Null parameters also took the constructor's fallback branch, so index 0 is
                // 128x111, the dwell time is null and the frame count is 1.
                dwellTime = null;
                scanResolution = AvailableResolutions[0];
                numberOfFrames = 1; // default value
            }
            IsDirty = false;
        }

        /// <summary>
        /// Saves settings to semAcquisitionParameter objekt
        /// </summary>
        public void SaveSettings()
        {
            // The values are read through the getters and written to the parameters object, and
            // then IsDirty is cleared.
            semAcquisitionParameters.ScanResolution = ScanResolution;
            semAcquisitionParameters.DwellTime = DwellTime;
            semAcquisitionParameters.MeaSettings.ReferenceNumberOfFrames = (int)NumberOfFrames;
            IsDirty = false;
        }
    }
}
