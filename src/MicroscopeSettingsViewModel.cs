using System;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Common.Metadata;
using Rendario.Types;
using Angle = Rendario.Applications.Perseus.Base.Types.Angle;
using Maps.Common.Extensions;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Interfaces;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    /// <summary>
    ///     View model for the SEM microscope settings UI.
    /// </summary>
    public class MicroscopeSettingsViewModel : BindableBase, ISettings
    {
        #region Fields

        /// <summary>
        /// The settings service is the baseline for the dirty check: a field counts as changed only
        /// when it differs from the value stored there.
        /// </summary>
        private readonly ISemMicroscopeManager semMicroscopeManager;
        private readonly ISemSettingsService semAppSettingsService;
        private readonly IImageDataService imageDataService;
        private bool navCamIsExternal;
        private bool focusUseDegauss;
        private bool stabilizeToSem;
        private int stageSettleDelay;
        private int opticsSettleDelay;
        private bool isValid;
        private bool isDirty;
        private TimeSpan criticalTileAcquisitionTime;
        private bool displayCriticalAcquisitionTimeWarning;
        private bool isStageDelayValid = true;
        private int electronBeamWakeUpTime = 10;
        private bool isOpticsDelayValid = true;
        #endregion

        #region Events

        /// <summary>
        ///     Fired when the settings state changes
        /// </summary>
        public event EventHandler AreSettingsChanged;
        #endregion

        #region Constructors

        /// <summary>
        ///     Creates new instance
        /// </summary>
        /// <param name="semMicroscopeManager">The microscope</param>
        /// <param name="semAppSettingsService">The application settings</param>
        /// <param name="factory">The service factory</param>
        public MicroscopeSettingsViewModel(
            ISemMicroscopeManager semMicroscopeManager,
            ISemSettingsService semAppSettingsService,
            IServiceLocator factory)
        {
            this.semMicroscopeManager = semMicroscopeManager;
            this.semAppSettingsService = semAppSettingsService;
            imageDataService = factory.GetService<IImageDataService>();
            // The clear command is enabled only while a correction other than the neutral
            // multiplier of 1 is stored for the current beam; with no manager, null differs from
            // 1, so the command stays enabled.
            ClearHfwCorrectionValueCommand = new MapsCommand(
                _ => ClearHfwCorrectionValue(),
                () => semMicroscopeManager?.GetHfwCorrectionMultiplier(semMicroscopeManager.CurrentBeamType) != 1);
            // Enabled only while a scan rotation offset is stored for the current beam; with no
            // manager the check yields false and the command is disabled.
            ClearScanRotationAlignmentValueCommand = new MapsCommand(
                _ => ClearScanRotationAlignmentValue(),
                () => semMicroscopeManager?.GetScanRotationCalibrationOffset(semMicroscopeManager.CurrentBeamType) !=
                      null);
            ClearNavCamAlignmentCommand = new MapsCommand(_ => ClearNavCamAlignment());
            // Navigation camera options are read only when a camera is reported; with no manager
            // the camera counts as unavailable.
            NavCamIsAvailable = semMicroscopeManager?.NavCamAvailable ?? false;
            if (NavCamIsAvailable)
            {
                // A missing stored value leaves the field at false, the same default that the
                // import and the dirty check use.
                if (semAppSettingsService.Settings.Instrument.NavCamIsExternal.HasValue)
                    NavCamIsExternal = semAppSettingsService.Settings.Instrument.NavCamIsExternal.Value;
                ClearNavCamAlignmentEnabled = imageDataService.NavigationImageAlignmentExists();
            }
        }
        #endregion

        #region Properties

        /// <summary>
        ///     Returns true if the navigation camera is available
        /// </summary>
        public bool NavCamIsAvailable { get => Get(); set => Set(value); }

        /// <summary>
        ///     Gets or sets if the navigation camera is external.
        /// </summary>
        public bool NavCamIsExternal
        {
            get => navCamIsExternal;
            set
            {
                if (navCamIsExternal != value)
                {
                    navCamIsExternal = value;
                    UpdateDirty();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        ///     Gets or sets if a degauss should be performed before focusing
        /// </summary>
        public bool FocusUseDegauss
        {
            get => focusUseDegauss;
            set
            {
                if (focusUseDegauss != value)
                {
                    focusUseDegauss = value;
                    UpdateDirty();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        ///     Gets or sets if the stabilization should use the images
        ///     acquired or the stage interferometer
        /// </summary>
        public bool StabilizeToSem
        {
            get => stabilizeToSem;
            set
            {
                if (stabilizeToSem != value)
                {
                    stabilizeToSem = value;
                    UpdateDirty();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        ///     Returns true only for volume scope instruments
        /// </summary>
        public bool StabilizeToSemVisible => semMicroscopeManager.IsVolumeScope;

        /// <summary>
        /// Gets the currently selected beam type.
        /// </summary>
        public BeamType CurrentBeamType => semMicroscopeManager?.CurrentBeamType ?? BeamType.Electron;

        /// <summary>
        /// The alignment calibration offset value.
        /// </summary>
        public Angle ScanRotationAlignmentValue => semMicroscopeManager?.GetScanRotationCalibrationOffset(semMicroscopeManager.CurrentBeamType)
            ?.ToBaseType() ??
                                               new Angle();

        /// <summary>
        /// Gets the command to clear the scan rotation alignment value.
        /// </summary>
        public IMapsCommand ClearScanRotationAlignmentValueCommand { get; }
        /// <summary>
        /// Clears the offset for the current beam only, then refreshes the shown value and
        /// re-evaluates whether the command can still run.
        /// </summary>
        private void ClearScanRotationAlignmentValue()
        {
            semMicroscopeManager.ClearScanRotationCalibrationOffset(semMicroscopeManager.CurrentBeamType);
            OnPropertyChanged(nameof(ScanRotationAlignmentValue));
            ClearScanRotationAlignmentValueCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Gets the field calibration correction value as a percentage.
        /// </summary>
        public Percentage HfwCorrectionValue =>
            new Percentage(100 * (semMicroscopeManager?.GetHfwCorrectionMultiplier(semMicroscopeManager.CurrentBeamType) ?? 1) - 100);

        /// <summary>
        /// Gets the command to clear the field calibration correction value.
        /// </summary>
        public IMapsCommand ClearHfwCorrectionValueCommand { get; }
        /// <summary>
        /// Clears the multiplier for the current beam only; the command then becomes disabled once
        /// the stored multiplier is back to 1.
        /// </summary>
        private void ClearHfwCorrectionValue()
        {
            semMicroscopeManager.ClearHfwCorrectionMultiplier(semMicroscopeManager.CurrentBeamType);
            OnPropertyChanged(nameof(HfwCorrectionValue));
            ClearHfwCorrectionValueCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        ///     Imports the settings configuration data
        /// </summary>
        public void ImportSettings()
        {
            // Backing fields are written directly so that the setters' dirty and validation logic
            // does not run during import; change notifications are raised by hand below.
            criticalTileAcquisitionTime = semAppSettingsService.Settings.Acquisition.CriticalTileAcquisitionTime;
            displayCriticalAcquisitionTimeWarning =
                semAppSettingsService.Settings.Acquisition.DisplayCriticalAcquisitionTimeWarning;
            focusUseDegauss = semAppSettingsService.Settings.Acquisition.FocusUseDegauss;
            stageSettleDelay = semAppSettingsService.Settings.Stage.SettlingTime_ms;
            electronBeamWakeUpTime = semAppSettingsService.Settings.Instrument.ElectronBeamWakeUpTime_s;
            opticsSettleDelay = semAppSettingsService.Settings.Acquisition.SettlingTime_ms;
            navCamIsExternal = semAppSettingsService.Settings.Instrument.NavCamIsExternal ?? false;
            stabilizeToSem = semAppSettingsService.Settings.Stabilization.StabilizeToSem;
            OnPropertyChanged("CriticalTileAcquisitionTime");
            OnPropertyChanged("DisplayCriticalAcquisitionTimeWarning");
            OnPropertyChanged("FocusUseDegauss");
            OnPropertyChanged("StageSettleDelay");
            OnPropertyChanged("OpticsSettleDelay");
            OnPropertyChanged("NavCamIsAvailable");
            OnPropertyChanged("NavCamIsExternal");
            OnPropertyChanged("StabilizeToSem");
            OnPropertyChanged("ElectronBeamWakeUpTime");
            // Stored values are taken as valid, which clears any error left by rejected input from
            // an earlier edit.
            isStageDelayValid = true;
            isOpticsDelayValid = true;
            UpdateValid();
            // Assigned after the validity update so that a freshly imported state is never
            // reported as modified.
            IsDirty = false;
        }

        /// <summary>
        /// Validity must be updated before the dirty state, because the dirty state is only set
        /// while the settings are valid.
        /// </summary>
        private void UpdateState()
        {
            UpdateValid();
            UpdateDirty();
        }

        private void UpdateValid()
        {
            IsValid = isOpticsDelayValid && isStageDelayValid;
        }

        private void UpdateDirty()
        {
            // Invalid input never counts as a change, so Apply cannot be offered while a delay is
            // out of range. The nav camera flag compares with a missing stored value taken as
            // false.
            IsDirty = IsValid && (criticalTileAcquisitionTime !=
                                  semAppSettingsService.Settings.Acquisition.CriticalTileAcquisitionTime ||
                                  displayCriticalAcquisitionTimeWarning !=
                                  semAppSettingsService.Settings.Acquisition.DisplayCriticalAcquisitionTimeWarning ||
                                  focusUseDegauss != semAppSettingsService.Settings.Acquisition.FocusUseDegauss ||
                                  stageSettleDelay != semAppSettingsService.Settings.Stage.SettlingTime_ms ||
                                  opticsSettleDelay != semAppSettingsService.Settings.Acquisition.SettlingTime_ms ||
                                  navCamIsExternal !=
                                  (semAppSettingsService.Settings.Instrument.NavCamIsExternal ?? false) ||
                                  electronBeamWakeUpTime != semAppSettingsService.Settings.Instrument.ElectronBeamWakeUpTime_s ||
                                  stabilizeToSem != semAppSettingsService.Settings.Stabilization.StabilizeToSem);
        }

        /// <summary>
        ///     Refreshes the UI settings.
        /// </summary>
        public void RefreshSettings()
        {
            // The alignment may have been created or removed elsewhere while the screen was open,
            // so its existence is checked again.
            if (NavCamIsAvailable)
                ClearNavCamAlignmentEnabled = imageDataService.NavigationImageAlignmentExists();
            OnPropertyChanged(nameof(ScanRotationAlignmentValue));
            OnPropertyChanged(nameof(HfwCorrectionValue));
            OnPropertyChanged(nameof(CurrentBeamType));
            ClearScanRotationAlignmentValueCommand.RaiseCanExecuteChanged();
            ClearHfwCorrectionValueCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        ///     Applies and saves the configuration settings.
        /// </summary>
        /// <returns>The resultiong state</returns>
        public ApplySettingsResult Apply()
        {
            // Writes to the in-memory settings object only; persisting them is left to the
            // settings service.
            semAppSettingsService.Settings.Acquisition.CriticalTileAcquisitionTime = CriticalTileAcquisitionTime;
            semAppSettingsService.Settings.Acquisition.DisplayCriticalAcquisitionTimeWarning =
                DisplayCriticalAcquisitionTimeWarning;
            semAppSettingsService.Settings.Acquisition.FocusUseDegauss = FocusUseDegauss;
            semAppSettingsService.Settings.Stage.SettlingTime_ms = StageSettleDelay;
            semAppSettingsService.Settings.Acquisition.SettlingTime_ms = OpticsSettleDelay;
            semAppSettingsService.Settings.Instrument.NavCamIsExternal = NavCamIsExternal;
            semAppSettingsService.Settings.Instrument.ElectronBeamWakeUpTime_s = ElectronBeamWakeUpTime;
            semAppSettingsService.Settings.Stabilization.StabilizeToSem = StabilizeToSem;
            IsDirty = false;
            return ApplySettingsResult.Ok;
        }

        #region Delays 
        /// <summary>
        ///     Gets or sets the delay (in ms) after stage moves before
        ///     setting the beam
        /// </summary>
        public int StageSettleDelay
        {
            get => stageSettleDelay;
            set
            {
                // An unchanged value is still checked again while the field is marked invalid, so
                // re-entering the last good value clears the error.
                if (stageSettleDelay != value || !isStageDelayValid)
                {
                    // Allowed range is 0 to 60000 ms inclusive. Out-of-range input keeps the
                    // previous value, marks the settings invalid, and throws so that binding can
                    // show the message.
                    if (value > 60000 || value < 0)
                    {
                       isStageDelayValid = false;
                       UpdateState();
                       throw new ValidationException($"The delay must be between 0 and 60000 ms");
                    }
                    stageSettleDelay = value;
                    OnPropertyChanged();
                    isStageDelayValid = true;
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// Gets or sets the time value that the electron beam must be in sleep mode before waking up when requested.
        /// </summary>
        public int ElectronBeamWakeUpTime
        {
            get => electronBeamWakeUpTime;
            set
            {
                // Only negative values are rejected; there is no upper bound, and a rejected value
                // does not change the validity state.
                if (electronBeamWakeUpTime != value)
                {
                    if (value < 0)
                    {
                        throw new ValidationException($"The time value must not be lower than 0 s");
                    }

                    electronBeamWakeUpTime = value;

                    UpdateDirty();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        ///     Gets or sets the delay (in ms) before acquiring
        ///     after setting of parameters.  Applied before an image
        ///     is acquired.
        /// </summary>
        public int OpticsSettleDelay
        {
            get => opticsSettleDelay;
            set
            {
                // Same rules as the stage delay: 0 to 60000 ms inclusive, and repeating the last
                // good value clears the invalid state.
                if (opticsSettleDelay != value || !isOpticsDelayValid)
                {
                    if (value > 60000 || value < 0)
                    {
                        isOpticsDelayValid = false;
                        UpdateState();
                        throw new ValidationException("The delay must be between 0 and 60000 ms");
                    }
                    opticsSettleDelay = value;
                    OnPropertyChanged();
                    isOpticsDelayValid = true;
                    UpdateState();
                }
            }
        }
        #endregion

        private void OnAreSettingsChanged()
        {
            AreSettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Returns true if the settings are valid
        /// </summary>
        public bool IsValid
        {
            get => isValid;
            set
            {
                // The event fires on every assignment, even when the value is unchanged, so
                // listeners re-read the state after each validity update.
                if (isValid != value)
                {
                    isValid = value;
                    OnPropertyChanged();
                }

                OnAreSettingsChanged();
            }
        }

        /// <summary>
        ///     Returns true if the settings have been modified
        /// </summary>
        public bool IsDirty
        {
            get => isDirty;
            private set
            {
                // No property change is raised here; listeners learn of changes only through
                // AreSettingsChanged, which fires on every assignment.
                if (isDirty != value)
                    isDirty = value;
                OnAreSettingsChanged();
            }
        }

        /// <summary>
        /// Gets or sets the value of the time after which a tile has
        /// been acquired to be considered critical.
        /// Values of 0 or negative mean that the value should never
        /// be considered critical.
        /// </summary>
        public TimeSpan CriticalTileAcquisitionTime
        {
            get => criticalTileAcquisitionTime;
            set
            {
                if (criticalTileAcquisitionTime != value)
                {
                    criticalTileAcquisitionTime = value;
                    UpdateDirty();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        ///     Determines when to display (or hide) the message warning of a
        ///     tile which is acquired at a value greater than given threshold.
        /// </summary>
        public bool DisplayCriticalAcquisitionTimeWarning
        {
            get => displayCriticalAcquisitionTimeWarning;
            set
            {
                if (displayCriticalAcquisitionTimeWarning != value)
                {
                    displayCriticalAcquisitionTimeWarning = value;
                    UpdateDirty();
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region Navcam alignment
        /// <summary>
        /// ICommand to clear the existing NavCam alignment matrix
        /// </summary>
        public IMapsCommand ClearNavCamAlignmentCommand { get; }


        /// <summary>
        /// Removes the stored alignment and disables the clear button without checking the store
        /// again.
        /// </summary>
        private void ClearNavCamAlignment()
        {
            imageDataService.ClearNavigationImageAlignment();
            ClearNavCamAlignmentEnabled = false;
        }

        /// <summary>
        /// <see langword="bool"/>: If the NavCam Alignment Matrix exists, the clear button will be activated
        /// </summary>
        public bool ClearNavCamAlignmentEnabled { get => Get(); set => Set(value); }
        #endregion
    }
}
