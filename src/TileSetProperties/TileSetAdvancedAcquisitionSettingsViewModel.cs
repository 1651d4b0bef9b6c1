/*
 * Backs a panel of advanced acquisition settings for a SEM tile set: beam current, high voltage,
 * beam mode, 16-bit pixels, drift correction and every-Nth-cut. It reads these from the selected
 * layer's SemAcquisitionParameters and writes user edits back into its VsAcquisitionParameters and
 * MeaSettings. Model changes arrive through OnModelChanged. On a layer or job type change, that
 * method fills the preset lists from the microscope once and then calls ReadFromModel, which
 * copies model values into the view values and raises notifications. Current presets depend on the
 * chosen high voltage and beam mode, so changing either re-runs InitializeBeamCurrents, which
 * checks a per-setting cache before querying the microscope.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.Constants;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared;
using Rendario.Common;
using Rendario.Common.Quantities;
using Rendario.Types;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating;
using Rendario.Applications.SAL;
using Maps.Common.Types;
using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugin.SEM.API;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Helpers;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Plugin.SEM.Model.Project;
using Maps.Plugins.Services.Layers.DataCache;
using System.Windows.Data;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using System.Windows.Media;
using Rendario.Common.Metadata;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties
{
    public class TileSetAdvancedAcquisitionSettingsViewModel : SemTilesetBase
    {
        #region public properties

        /// <summary>
        /// Bound to the view and changed only inside beamModesLock; the constructor registers that
        /// lock with WPF, so the collection can be updated off the UI thread.
        /// </summary>
        public ObservableCollection<BeamModeDescription> AvailableBeamModes { get; private set; }

        /// <summary>
        /// Rebuilt by InitializeBeamCurrents as an ascending list. It is null only until the first
        /// call of that method, which always leaves it non-null.
        /// </summary>
        public IList<CurrentItem> BeamCurrentPresets { get; private set; }

        /// <summary>
        /// A beam mode choice is offered only for electron beams, and only when UpdateBeamModes has
        /// left at least one entry.
        /// </summary>
        public bool SomeBeamModeIsAvailable
        {
            get
            {
                return SemAcquisitionParameters != null &&
                       SemAcquisitionParameters.BeamType == BeamType.Electron &&
                       AvailableBeamModes != null &&
                       AvailableBeamModes.Count() != 0;
            }
        }
        public bool BeamCurrentInitialized { get { return BeamCurrentPresets != null && BeamCurrentPresets.Count() != 0; } }

        /// <summary>
        /// Reads the custom-current flag from the VS parameters. The setter sends the flag through
        /// SetVoltageAndCurrentIsUsed, which turns it off whenever high voltage is not in use.
        /// Switching it on also copies the microscope's live current into the model.
        /// </summary>
        public bool BeamCurrentIsSet
        {
            get
            {
                if (VSAcquisitionParameters == null)
                    return false;

                return VSAcquisitionParameters.UseCustomBeamCurrent;
            }

            set
            {
                SetVoltageAndCurrentIsUsed(HighVoltageIsSet, value);
                if (value)
                    UseUiBeamCurrent();
            }
        }

        /// <summary>
        /// Editing requires at least one energy level and custom MEA settings, on top of the base
        /// class edit permission.
        /// </summary>
        public bool CanSetBeamCurrent
        {
            get
            {
                return CanEditAcquisitionParameters
                    && SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels > 0
                    && SemAcquisitionParameters.MeaSettings.IsCustom;
            }
        }

        public LimitedPhysicalValueViewModel<double> BeamCurrent
        {
            get { return Get(); }
            set { Set(value); }
        }

        public bool IsBeamCurrentEditable { get { return true; } }

        /// <summary>
        /// Current values are in amperes, so equality is checked with a 1e-13 tolerance rather than
        /// exactly. A value within that tolerance of the current one does nothing. Otherwise, with
        /// several custom energy levels that already hold optical values, the user must confirm,
        /// because the new current is pushed to every level.
        /// </summary>
        public double SelectedBeamCurrent
        {
            get { return BeamCurrent.Value; }
            set
            {
                if (!Maps.Common.Types.Decimal.DoubleEqualsWithDelta(BeamCurrent.Value, value, 1e-13))
                {
                    bool response = false;

                    // special workaround for this client, user should be able to change beamcurrent, because changing of 
                    // beamcurrent is used as quick basic optic setting  
                    if (SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels == 1)
                    {
                        response = true;
                    }
                    else if (SemAcquisitionParameters.MeaSettings.IsCustom && SemAcquisitionParameters.MeaSettings.SomeOpticalSettingHasValues())
                    {
                        String message = "Change of BeamCurrent";
                        String caption = "Are you sure to change BeamCurrent for all Energy Levels? \r\n" +
                                         "It will devaluate optical settings very likely.";

                        response = (dialogService.ShowMessage(message, caption, MessageDialog.ButtonPreset.YesNo,
                                                              MessageDialog.DialogIcon.Question) == MessageDialog.Result.Yes);
                    }
                    else
                    {
                        response = true;
                    }

                    // The request is logged whether or not it will be carried out.
                    Log.Trace(this, String.Format("[Request] To Change beamcurrent to {0} {1}", value, (response ? "will be done." : "will not be done.")), method: "SelectedBeamCurrent");
                    if (response)
                    {
                        try
                        {
                            // BeamCurrent applies its own limits. If the stored value differs from
                            // the requested one after assignment, the value was rejected, so an
                            // exception is raised before anything is propagated to the energy
                            // stack.
                            BeamCurrent.Value = value;
                            if (!Maps.Common.Types.Decimal.DoubleEqualsWithDelta(BeamCurrent.Value, value, 1e-13))
                            {
                                throw new ArgumentOutOfRangeException("BeamCurrent");
                            }

                            SemAcquisitionParameters.MeaSettings.PropagateBeamCurrentToEnergyStack(value);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(this, "Some error during changing of beamcurrent!", ex, method: "SelectedBeamCurrent");
                            // The error is logged here and then rethrown, so the binding layer
                            // still sees the failure.
                            throw;
                        }

                    }
                    // These fire even when the user declined, so a bound control re-reads the
                    // unchanged value and drops the rejected selection.
                    OnPropertyChanged("BeamCurrent");
                    OnPropertyChanged("SelectedBeamCurrent");
                }
            }
        }

        /// <summary>
        /// Only Maps tilesets show the voltage controls; with no parameters the answer is false.
        /// </summary>
        public bool HighVoltageIsVisible
        {
            get { return SemAcquisitionParameters?.IsMapsTileset ?? false; }
        }

        public List<String> HighVoltagePresets { get; private set; }

        /// <summary>
        /// High voltage counts as set exactly when the MEA settings hold a reference energy level.
        /// The setter changes that through SetVoltageAndCurrentIsUsed and keeps the current flag as
        /// it is. Turning it on then adopts the microscope's live voltage.
        /// </summary>
        public bool HighVoltageIsSet
        {
            get
            {
                if (SemAcquisitionParameters == null)
                    return false;

                return SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel != null;
            }

            set
            {
                SetVoltageAndCurrentIsUsed(value, BeamCurrentIsSet);
                if (value)
                    UseUiHighVoltage();
            }
        }
        /// <summary>
        /// For Maps tileset jobs, using high voltage means one energy level with reference index 0,
        /// and not using it means none with index -1. A custom current is allowed only together
        /// with high voltage: for example, (false, true) stores UseCustomBeamCurrent = false.
        /// Current presets are rebuilt afterwards, because they depend on the voltage choice.
        /// </summary>
        private void SetVoltageAndCurrentIsUsed(bool useHighVoltage, bool useCurrent)
        {
            if (SemAcquisitionParameters.CurrentJobType == JobType.MapsTileSet)
            {
                SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels = useHighVoltage ? 1 : 0;
                SemAcquisitionParameters.MeaSettings.ReferenceEnergyIndex = useHighVoltage ? 0 : -1;
            }

            if (!useHighVoltage)
                VSAcquisitionParameters.UseCustomBeamCurrent = false;
            else
                VSAcquisitionParameters.UseCustomBeamCurrent = useCurrent;

            InitializeBeamCurrents();
            OnPropertyChanged("HighVoltageIsSet");
            OnPropertyChanged("BeamCurrentIsSet");
        }

        /// <summary>
        /// True once InitializeHighVoltage has found at least one voltage on a connected
        /// microscope, including any temporary entry added by SetHighVoltage.
        /// </summary>
        public bool HighVoltageInitialized { get { return HighVoltagePresets != null && HighVoltagePresets.Count() != 0; } }

        public bool CanSetHighVoltage { get { return CanEditAcquisitionParameters; } }

        public LimitedPhysicalValueViewModel<double> HighVoltage
        {
            get { return Get(); }
            set { Set(value); }
        }

        /// <summary>
        /// The getter returns the formatted string, so the view can match it against
        /// HighVoltagePresets. The setter ignores null and ignores a value whose string, after
        /// prefix removal, equals the current string.
        /// </summary>
        public String SelectedHighVoltage
        {
            get { return HighVoltage.ValueStr; }
            set
            {
                if (value != null)
                {
                    string valueStr = HighVoltage.ValueStr;
                    String newValueStr = value;
                    // Presets read from the instrument UI carry a prefix, which is assumed to sit at
                    // the start.
                    if (newValueStr.Contains(xtuiPrefix))
                    {
                        newValueStr = newValueStr.Substring(xtuiPrefix.Length);
                    }

                    if (valueStr != newValueStr) // Same value => do nothing
                    {
                        Log.Trace(this, "[Request] To Change beamenergy to " + newValueStr, method: "SelectedHighVoltage");
                        try
                        {
                            // The string is parsed with the same unit and format used to build the
                            // presets. A parse error is logged and swallowed, and the model is
                            // left unchanged.
                            double voltage = Formatter.StringToValue(newValueStr, HighVoltage.Unit, HighVoltage.Format);
                            SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel.BeamHighVoltage = new Volt(voltage, VoltUnit.Volts);

                            // The model already holds the new voltage, so the view value skips its
                            // limit check to stay in step with it.
                            HighVoltage.SetValueNoLimitsCheck(voltage);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(this, "Some error during changing of beamenergy!", ex, method: "SelectedHighVoltage");
                        }

                        // After a real choice, any temporary preset is dropped. Current presets
                        // are rebuilt for the new voltage.
                        DeleteTemporaryHighVoltageValue();
                        InitializeBeamCurrents();
                        OnPropertyChanged("HighVoltage");
                        OnPropertyChanged("SelectedHighVoltage");
                        OnPropertyChanged("HighVoltageIsSet");
                    }
                }
            }
        }

        /// <summary>
        /// Copies the microscope's live voltage for the current beam type into the reference energy
        /// level, which must already exist. Nothing happens when there is no microscope manager or
        /// it returns no value.
        /// </summary>
        private void UseUiHighVoltage()
        {
            double? hv = semMicroscopeManager?.GetBeamHighVoltage(SemAcquisitionParameters.BeamType);
            if (hv.HasValue)
            {
                SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel.BeamHighVoltage = new Volt(hv.Value, VoltUnit.Volts);
                SetHighVoltage(hv.Value);
                OnPropertyChanged("HighVoltageIsSet");
            }
        }

        private void SetHighVoltageFromAcqParameters()
        {
            SetHighVoltage(SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel.BeamHighVoltage.RawValue);
        }

        /// <summary>
        /// Shows a voltage that may not be among the presets. In that case its formatted string is
        /// added as a temporary entry, and the list is re-sorted numerically rather than by text.
        /// For example, presets for 1 and 5 kV plus a value of 2 kV give 1, 2, 5. Any earlier
        /// temporary entry is removed first, so at most one exists at a time.
        /// </summary>
        private void SetHighVoltage(double rawValue)
        {
            DeleteTemporaryHighVoltageValue();
            if (SemAcquisitionParameters != null)
            {
                HighVoltage.SetValueNoLimitsCheck(rawValue);

                if (HighVoltagePresets != null && !HighVoltagePresets.Contains(HighVoltage.ValueStr))
                {
                    temporaryHighVoltageValue = HighVoltage.ValueStr;
                    // A new list is built and assigned, instead of changing the old one in place,
                    // so the binding sees a different instance.
                    List<String> newVoltages = HighVoltagePresets.ToList();
                    newVoltages.Add(temporaryHighVoltageValue);
                    newVoltages.Sort((s1, s2) =>
                    {
                        double value1 = Formatter.StringToValue(s1, HighVoltage.Unit, HighVoltage.Format);
                        double value2 = Formatter.StringToValue(s2, HighVoltage.Unit, HighVoltage.Format);
                        return value1.CompareTo(value2);
                    });
                    HighVoltagePresets = newVoltages;
                    OnPropertyChanged("HighVoltagePresets");
                }

                OnPropertyChanged("SelectedHighVoltage");
                OnPropertyChanged("HighVoltageIsSet");
            }
        }

        /// <summary>
        /// Removes the extra entry added by SetHighVoltage, if the presets still contain it. The
        /// marker is cleared in every case.
        /// </summary>
        private void DeleteTemporaryHighVoltageValue()
        {
            if (temporaryHighVoltageValue != null && HighVoltagePresets.Contains(temporaryHighVoltageValue))
            {
                List<String> newVoltages = HighVoltagePresets.ToList();
                newVoltages.Remove(temporaryHighVoltageValue);
                HighVoltagePresets = newVoltages;
                OnPropertyChanged("HighVoltagePresets");
            }

            temporaryHighVoltageValue = null;
        }

        /// <summary>
        /// The setter writes only on a real change, then refreshes the invalid-mode warning, which
        /// depends on this flag.
        /// </summary>
        public bool UseBeamMode
        {
            get
            {
                if (VSAcquisitionParameters == null)
                    return false;

                return VSAcquisitionParameters.UseBeamMode;
            }

            set
            {
                if (VSAcquisitionParameters.UseBeamMode != value)
                {
                    VSAcquisitionParameters.UseBeamMode = value;
                    OnPropertyChanged("UseBeamMode");
                    UpdateBeamModeWarning();
                }
            }
        }

        public bool CanChangeBeamMode
        {
            get
            {
                return semAppSettingsService.Settings.Instrument.CanChangeBeamMode;
            }
        }

        /// <summary>
        /// Information text replaces the mode choice when the settings forbid changing the beam
        /// mode and a microscope manager exists.
        /// </summary>
        public bool BeamModeInfoVisible
        {
            get
            {
                return !CanChangeBeamMode &&
                    semMicroscopeManager != null;
            }
        }

        /// <summary>
        /// The selected mode is cached in a field as well as written to the VS parameters. It keeps
        /// its value while no parameters are present, and UpdateBeamModes can still add it to the
        /// list.
        /// </summary>
        public BeamMode? BeamMode
        {
            get
            {
                return beamMode;
            }

            set
            {
                if (beamMode != value)
                {
                    beamMode = value;
                    if (VSAcquisitionParameters != null)
                    {
                        VSAcquisitionParameters.BeamMode = value;
                    }

                    OnPropertyChanged("BeamMode");
                    UpdateBeamModeWarning();
                }
            }
        }

        public bool BeamModeWarningVisible
        {
            get
            {
                return beamModeWarningVisible;
            }

            set
            {
                if (beamModeWarningVisible != value)
                {
                    beamModeWarningVisible = value;
                    OnPropertyChanged("BeamModeWarningVisible");
                }
            }
        }

        /// <summary>
        /// Maps 16-bit to a Gray16 pixel format on the selected tile layer and false to Gray8. When
        /// no tile layer is selected, the getter is false and the setter does nothing.
        /// </summary>
        public bool Use16bit
        {
            get
            {
                ITileLayer tileLayer = SelectedLayer as ITileLayer;
                if (tileLayer is not null)
                {
                    return tileLayer.PixelFormat.BitsPerPixel == 16;
                }

                return false;
            }

            set
            {
                ITileLayer tileLayer = SelectedLayer as ITileLayer;
                if (tileLayer is not null)
                {
                    tileLayer.PixelFormat = value ? PixelFormats.Gray16 : PixelFormats.Gray8;
                    OnPropertyChanged("Use16bit");
                }
            }
        }

        public bool Use16bitEnabled
        {
            get { return Get(); }
            set { Set(value); }
        }

        public String Use16bitDisabledToolTip
        {
            get { return Get(); }
            set { Set(value); }
        }

        public bool DriftCorrected
        {
            get
            {
                if (VSAcquisitionParameters == null) return false;
                return VSAcquisitionParameters.DriftCorrected;
            }

            set
            {
                if (VSAcquisitionParameters != null && VSAcquisitionParameters.DriftCorrected != value)
                {
                    VSAcquisitionParameters.DriftCorrected = value;
                    OnPropertyChanged("DriftCorrected");
                }
            }
        }

        #region Drift Correction

        public bool IsDriftCorrectionEnabled
        {
            get
            {
                return isDriftCorrectionEnabled;
            }

            set
            {
                isDriftCorrectionEnabled = value;
                OnPropertyChanged(nameof(IsDriftCorrectionEnabled));
            }
        }

        #endregion

        #region AcquireEveryNthCut backing member

        /// <summary>
        /// Shared by the whole panel. While no acquisition parameters are loaded, ReadFromModel
        /// resets the values to their minimums.
        /// </summary>
        public bool Visibility
        {
            get { return (SemAcquisitionParameters != null); }
        }

        /// <summary>
        /// Defaults to 1 when no parameters are loaded. A value of 0 is not stored, but the
        /// notification still fires, so the view falls back to the stored count.
        /// </summary>
        public UInt32 AcquireEveryNthCut
        {
            get { return (UInt32)(VSAcquisitionParameters?.AcquireEveryNthCut ?? 1); }
            set
            {
                if (VSAcquisitionParameters != null)
                {
                    if (value > 0)
                    {
                        VSAcquisitionParameters.AcquireEveryNthCut = (int)value;
                    }
                    OnPropertyChanged("AcquireEveryNthCut");
                }
            }
        }

        /// <summary>
        /// Allowed only for Maps snapshot jobs that use exactly one energy level, and only when
        /// editing is permitted.
        /// </summary>
        public Boolean CanUseEveryNthCut
        {
            get
            {
                return (CanEditAcquisitionParameters && SemAcquisitionParameters != null &&
                        SemAcquisitionParameters.CurrentJobType == JobType.MapsSnapshot &&
                        SemAcquisitionParameters.MeaSettings.NumberOfUsedEnergyLevels == 1);
            }
        }
        #endregion

        #endregion

        #region constructor and dtor

        /// <summary>
        /// The order matters. BeamCurrent and HighVoltage must exist before UpdateBeamModes and
        /// later handlers touch them. The frames watcher may start with null levels when no layer
        /// is selected yet. The microscope event handler is attached only when a manager is
        /// supplied.
        /// </summary>
        public TileSetAdvancedAcquisitionSettingsViewModel(ISelectionService selectionService, ILayersManagerService layersManagerService,
                                    ISemMicroscopeManager semMicroscopeManager, ISemSettingsService semAppSettingsService,
                                    ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, ISemTileLayerManager semTileLayerManager,
                                    IServiceLocator serviceFactory, ILayerLockService layerLockService, IDispatcherService dispatcherService)
            : base(selectionService, layersManagerService, tileLayerDataCache, layerLockService, serviceFactory, semTileLayerManager, semMicroscopeManager, dispatcherService)
        {
            AvailableBeamModes = new ObservableCollection<BeamModeDescription>();
            BindingOperations.EnableCollectionSynchronization(AvailableBeamModes, beamModesLock);
            this.semMicroscopeManager = semMicroscopeManager;
            this.semTileLayerManager = semTileLayerManager;
            this.semAppSettingsService = semAppSettingsService;
            dialogService = serviceFactory.GetService<IDialogService>();
            
            RegisterForEventsFrom<IVsAcquisitionParameters>("VsAcquisitionParameters");
            RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");

            BeamCurrent = new LimitedPhysicalValueViewModel<double>(0.0, double.MaxValue, Formats.BeamCurrentUnit, Formats.BeamCurrentFormat);
            HighVoltage = new LimitedPhysicalValueViewModel<double>(0.0, double.MaxValue, Formats.HighVoltageUnit, Formats.HighVoltageFormat);

            semAppSettingsService.Settings.PropertyChanged += Settings_PropertyChanged;
            if (semMicroscopeManager != null)
            {
                semMicroscopeManager.AvailableElectronBeamModesChanged += (o, e) => SemMicroscopeManager_AvailableElectronBeamModesChanged();
            }

            UpdateBeamModes();
            UpdateBeamModeWarning();

            this.framesWatcher = new FramesWatcher(SemAcquisitionParameters?.MeaSettings?.UsedEnergyLevels);

            this.PropertyChanged += TileSetAdvancedAcquisitionSettingsViewModel_PropertyChanged;
            SemApi.Current.ExternalTileSetValidationService.ValidationRequested += ExternalTileSetValidationService_ValidationRequested;
        }
        #endregion

        #region private members
        /// <summary>
        /// External validators can force 16-bit acquisition. A validation request re-evaluates the
        /// checkbox only when it is for the layer shown here.
        /// </summary>
        private void ExternalTileSetValidationService_ValidationRequested(object sender, Guid e)
        {
            if (TileLayer == null || e != selectedLayer.Guid)
                return;

            UpdateUse16bitEnabled();
        }

        /// <summary>
        /// The base class only reports CanEditAcquisitionParameters. Every property derived from it
        /// is re-announced here, and the 16-bit state is recomputed.
        /// </summary>
        private void TileSetAdvancedAcquisitionSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(CanEditAcquisitionParameters)))
            {
                this.OnPropertyChanged(nameof(CanSetHighVoltage));
                this.OnPropertyChanged(nameof(CanSetBeamCurrent));
                this.OnPropertyChanged(nameof(CanUseEveryNthCut));
                UpdateUse16bitEnabled();
            }
        }

        private IVsAcquisitionParameters VSAcquisitionParameters
        {
            get
            {
                return SemAcquisitionParameters?.VsAcquisitionParameters;
            }
        }

        /// <summary>
        /// Setting the layer always re-evaluates the 16-bit checkbox, because its state depends on
        /// the layer's size and on validators keyed by its Guid.
        /// </summary>
        private ILayer SelectedLayer
        {
            get
            {
                return selectedLayer;
            }

            set
            {
                selectedLayer = value;
                UpdateUse16bitEnabled();
            }
        }

        /// <summary>
        /// Checks run in order. First, any external validation that forces 16-bit wins: it sets
        /// 16-bit on, locks the checkbox with the validator's tooltip, and returns. Otherwise,
        /// 16-bit is editable only for NPASS acquisitions that the user may edit and that are not
        /// big snapshots. A big snapshot also forces 8-bit and explains why in the tooltip. Without
        /// VS parameters the checkbox is disabled.
        /// </summary>
        private void UpdateUse16bitEnabled()
        {
            String toolTip = String.Empty;
            Use16bitDisabledToolTip = String.Empty;

            if (SelectedLayer != null)
            {
                foreach (Maps.Plugin.SEM.API.Injectables.IExternalTileSetValidation currentValidation in SemApi.Current.ExternalTileSetValidationService.Validations)
                {
                    if (currentValidation.Is16BitAcquisitionForced(SelectedLayer.Guid, out toolTip))
                    {
                        Use16bit = true;
                        Use16bitEnabled = false;
                        Use16bitDisabledToolTip = toolTip;
                        return;
                    }
                }
            }

            bool largeSnapshot = TileLayer != null && AcquisitionCommonHelper.IsBigSnapshotResolution(TileLayer.TilePixelWidth, TileLayer.TilePixelHeight);
            
            if (VSAcquisitionParameters != null)
            {
                Use16bitEnabled = CanEditAcquisitionParameters && SemAcquisitionParameters.AcquisitionType == AcquisitionType.NPASS && !largeSnapshot;
                if (largeSnapshot)
                {
                    Use16bitDisabledToolTip = "16-bit is not available for the selected resolution.";
                    Use16bit = false;
                }
            }
            else
            {
                Use16bitEnabled = false;
            }
        }

        /// <summary>
        /// Copies the model into the view values. A connected microscope's live current is used
        /// only when no reference energy level exists. Without parameters, the values fall back to
        /// their minimums and the beam mode is cleared. On a job type change, the current flag is
        /// requested as on, so it stays on whenever high voltage is in use.
        /// </summary>
        private void ReadFromModel(bool isJobTypeChange)
        {
            UpdateUse16bitEnabled();
            if (Visibility)
            {
                String value = string.Empty;

                // Presets
                if (SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel != null)
                {
                    value = Formatter.ValueToString(
                      SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel.BeamCurrent.RawValue,
                      Formats.BeamCurrentUnit, Formats.BeamCurrentFormat);
                }

                // set property
                if (MicroscopeIsConnected)
                {
                    var microscopeBeamCurrent = semMicroscopeManager.GetBeamCurrent(SemAcquisitionParameters.BeamType);
                    BeamCurrent.SetValueNoLimitsCheck(SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel?.BeamCurrent.RawValue ?? microscopeBeamCurrent);
                }
                else if (SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel != null)
                {
                    BeamCurrent.SetValueNoLimitsCheck(SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel.BeamCurrent.RawValue);
                }

                if (SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel != null)
                {
                    SetHighVoltageFromAcqParameters();
                }
                else
                {
                    HighVoltage.SetValueNoLimitsCheck(HighVoltage.Minimum);
                }

                // Assigning through the property also writes the value back to the VS parameters
                // and refreshes the warning; UpdateBeamModes then makes sure this mode appears in
                // the list.
                BeamMode = VSAcquisitionParameters.BeamMode;

                UpdateBeamModes();
            }
            else
            {
                BeamCurrent.SetValueNoLimitsCheck(BeamCurrent.Minimum);
                HighVoltage.SetValueNoLimitsCheck(HighVoltage.Minimum);
                BeamMode = null;
            }


            if (SemAcquisitionParameters != null)
            {
                SetVoltageAndCurrentIsUsed((SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels > 0), isJobTypeChange || BeamCurrentIsSet);
            }

            OnCurrentLayerSet();
        }

        /// <summary>
        /// Refreshes every bound property after a layer load. Properties that do not need
        /// parameters are raised even when none are loaded.
        /// </summary>
        private void OnCurrentLayerSet()
        {
            if (SemAcquisitionParameters != null)
            {
                OnPropertyChanged("DriftCorrected");
                OnPropertyChanged("BeamCurrent");
                OnPropertyChanged("SelectedBeamCurrent");
                OnPropertyChanged("BeamCurrentInitialized");
                OnPropertyChanged("CanSetBeamCurrent");
                OnPropertyChanged("HighVoltage");
                OnPropertyChanged("SelectedHighVoltage");
                OnPropertyChanged("HighVoltageInitialized");
                OnPropertyChanged("CanSetHighVoltage");
                OnPropertyChanged("HighVoltageIsSet");
                OnPropertyChanged("SomeBeamModeIsAvailable");
                OnPropertyChanged("AcquireEveryNthCut");
                OnPropertyChanged("Use16bit");
                OnPropertyChanged("Use16bitEnabled");
                OnPropertyChanged("UseBeamMode");
                OnPropertyChanged("HighVoltageIsVisible");
            }

            OnPropertyChanged("Visibility");
            OnPropertyChanged("CanUseEveryNthCut");
        }

        /// <summary>
        /// Only a change of the Instrument settings can change whether beam modes may be changed.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Instrument")
            {
                OnPropertyChanged("CanChangeBeamMode");
                OnPropertyChanged("BeamModeInfoVisible");
                UpdateBeamModeWarning();
            }
        }

        private void SemMicroscopeManager_AvailableElectronBeamModesChanged()
        {
            UpdateBeamModes();
            UpdateBeamModeWarning();
        }

        /// <summary>
        /// Sends each model property change to the view values it affects. A layer or job type
        /// change fills the presets on the first pass that has parameters, then re-reads the model
        /// and restarts the frames watcher. A beam type change resets the beam mode flag and
        /// voltage presets, and turns off both voltage and custom current.
        /// </summary>
        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);

            switch (propertyName)
            {
                case "TilePixelWidth":
                case "TilePixelHeight":
                    UpdateUse16bitEnabled();
                    break;
                case "CurrentJobType":
                case "TileLayer":
                    SelectedLayer = TileLayer;

                    // Presets are fetched once per instance. Later layer changes only re-read
                    // values.
                    if (!isInitialized && SemAcquisitionParameters != null)
                    {
                        InitializeHighVoltage();
                        InitializeBeamCurrents();
                        this.isInitialized = true;
                    }
                    ReadFromModel(propertyName == "CurrentJobType");
                    this.framesWatcher = new FramesWatcher(SemAcquisitionParameters?.MeaSettings?.UsedEnergyLevels);
                    break;
                case "NumberOfFramesString":
                    // Drift correction is possible only when some used energy level takes more
                    // than one frame. Otherwise it is forced off.
                    IsDriftCorrectionEnabled = SemAcquisitionParameters.MeaSettings.UsedEnergyLevels.Any(x => x.NumberOfFrames > 1);
                    if (!IsDriftCorrectionEnabled)
                    {
                        DriftCorrected = false;
                    }

                    // When the watcher reports a frame count crossing one for the current levels,
                    // drift correction is switched on automatically, but only while it is allowed.
                    if (this.framesWatcher.AnyFrameCrossedOne(this.SemAcquisitionParameters.MeaSettings.UsedEnergyLevels) && isDriftCorrectionEnabled)
                    {
                        this.DriftCorrected = true;
                    }
                    break;
                case "NumberOfEnergyLevels":
                case "UsedEnergyPositions":
                    OnPropertyChanged("CanSetBeamCurrent");
                    OnPropertyChanged("CanUseEveryNthCut");
                    OnPropertyChanged("HighVoltageIsVisible");
                    OnPropertyChanged("HighVoltageIsSet");
                    OnPropertyChanged("BeamCurrentIsSet");
                    if (this.framesWatcher.AnyFrameCrossedOne(this.SemAcquisitionParameters.MeaSettings.UsedEnergyLevels) && isDriftCorrectionEnabled)
                    {
                        this.DriftCorrected = true;
                    }
                    break;
                case "EnergyLevels":
                    // A changed energy stack can carry a different reference current and voltage,
                    // so the presets and both view values are reloaded from it.
                    if (SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel != null)
                    {
                        InitializeBeamCurrents();
                        BeamCurrent.SetValueNoLimitsCheck(SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel.BeamCurrent.RawValue);
                        OnPropertyChanged("SelectedBeamCurrent");
                        SetHighVoltageFromAcqParameters();
                    }
                    break;
                // Both voltage and current availability depend on the beam mode, so both preset
                // lists are rebuilt.
                case nameof(IVsAcquisitionParameters.BeamMode):
                    BeamMode = VSAcquisitionParameters.BeamMode;
                    InitializeHighVoltage();
                    InitializeBeamCurrents();
                    break;
                case nameof(IVsAcquisitionParameters.DriftCorrected):
                    OnPropertyChanged("DriftCorrected");
                    break;
                case "VsAcquisitionParameters":
                    BeamMode = VSAcquisitionParameters?.BeamMode;                    
                    InitializeHighVoltage();
                    InitializeBeamCurrents();
                    OnPropertyChanged("DriftCorrected");
                    break;
                case nameof(SemTilesetBase.SemAcquisitionParameters):
                    this.framesWatcher = new FramesWatcher(SemAcquisitionParameters?.MeaSettings?.UsedEnergyLevels);
                    break;
                case nameof(IVsAcquisitionParameters.BeamType):
                    this.framesWatcher = new FramesWatcher(SemAcquisitionParameters?.MeaSettings?.UsedEnergyLevels);
                    if (SemAcquisitionParameters != null)
                    {
                        UseBeamMode = false;
                        InitializeHighVoltage();
                        SetVoltageAndCurrentIsUsed(false, false);
                    }
                    OnPropertyChanged(nameof(SomeBeamModeIsAvailable));
                    break;
                case nameof(SemTilesetBase.Permissions):
                    this.UpdateState();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the current presets only when a microscope is connected and reports currents.
        /// The limits become the smallest and largest reported values. The source's live current is
        /// added if it lies strictly inside that range. The shown current is always added, so the
        /// view can select it. For example, [1e-10, 1e-9] with a shown current of 5e-10 gives
        /// [1e-10, 5e-10, 1e-9].
        /// </summary>
        private void InitializeBeamCurrents()
        {
            if (SemAcquisitionParameters != null)
            {
                if (MicroscopeIsConnected)
                {
                    IList<double> availableCurrents = GetAvailableCurrents();

                    if (availableCurrents != null && availableCurrents.Count > 0)
                    {
                        List<CurrentItem> presets = new List<CurrentItem>();
                        BeamCurrent.Minimum = availableCurrents.Min();
                        BeamCurrent.Maximum = availableCurrents.Max();
                        var sourceBeamCurrent = semMicroscopeManager?.GetBeamCurrent(SemAcquisitionParameters.BeamType);
                        if (sourceBeamCurrent.HasValue)
                        {
                            // Source beam current must be added into presets or presets won't be initialized in the view!
                            if (availableCurrents.Min() < sourceBeamCurrent.Value && availableCurrents.Max() > sourceBeamCurrent.Value)
                            {
                                AddCurrentToList(availableCurrents, sourceBeamCurrent.Value);
                            }
                        }

                        AddCurrentToList(availableCurrents, BeamCurrent.Value);

                        foreach (var availableCurrent in availableCurrents)
                        {
                            presets.Add(new CurrentItem(availableCurrent));
                        }

                        BeamCurrentPresets = presets;
                    }
                    else
                    {
                        // With no reported currents, the limits collapse to 0, and any existing
                        // presets stay in place.
                        BeamCurrent.Minimum = 0;
                        BeamCurrent.Maximum = 0;
                    }
                }
            }

            // Reached on first use without a microscope, this falls back to a single preset
            // holding the shown current, so the list is never null afterwards.
            if (BeamCurrentPresets == null)
            {
                BeamCurrentPresets = new List<CurrentItem>();
                if (BeamCurrent != null)
                    BeamCurrentPresets.Add(new CurrentItem(BeamCurrent.Value));
            }

            OnPropertyChanged("BeamCurrentPresets");
            OnPropertyChanged("BeamCurrentInitialized");
            OnPropertyChanged("SelectedBeamCurrent");
            return;

            // Inserts into an ascending list while keeping it ordered. An equal entry leaves the
            // list unchanged. A value above every entry is appended. An empty list gets nothing,
            // which the caller prevents by checking the count first.
            static void AddCurrentToList(IList<double> beamCurrents, double value)
            {
                for (int currentIndex = 0;  currentIndex < beamCurrents.Count; currentIndex++)
                {
                    if (beamCurrents[currentIndex] == value)
                        break;

                    if (beamCurrents[currentIndex] > value)
                    {
                        beamCurrents.Insert(currentIndex, value);
                        break;
                    }
                    else if (currentIndex == beamCurrents.Count - 1)
                    {
                        beamCurrents.Add(value);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the key as whole volts × 10000 + mode value × 100 + beam type value. A missing
        /// mode counts as 99, and a missing voltage as 0. For example, 5000 V, mode value 3 and
        /// beam type value 1 give 50000301. A cached list is reused for that key; otherwise the
        /// microscope is asked.
        /// </summary>
        private IList<double> GetAvailableCurrents()
        {
            int cacheKey = (int)(HighVoltageIsSet ? HighVoltage.Value : semMicroscopeManager?.GetBeamHighVoltage(SemAcquisitionParameters.BeamType) ?? 0.0) * 10000 +
                ((int?)(BeamMode ?? semMicroscopeManager?.GetCurrentElectronBeamMode()?.Mode) ?? 99) * 100 +
                (int)SemAcquisitionParameters.BeamType;

            // If we don't have cached values for the current settings, ask the microscope for new availability data
            if (!beamModeHVCurrentsCache.TryGetValue(cacheKey, out IList<double> availableCurrents))
            {
                // With a chosen voltage, currents for that voltage are requested. Otherwise the
                // currents for the microscope's present state are used.
                if (HighVoltageIsSet)
                {
                    availableCurrents = semMicroscopeManager?.GetAvailableCurrents(SemAcquisitionParameters.BeamType, new Voltage(HighVoltage.Value));
                }
                else
                {
                    availableCurrents = semMicroscopeManager?.GetCurrentlyAvailableCurrents(SemAcquisitionParameters.BeamType);
                }

                // A null answer is not cached, so the next call asks the microscope again.
                if (availableCurrents != null)
                {
                    beamModeHVCurrentsCache.Add(cacheKey, availableCurrents);
                }
            }

            // Important: return a copy of the list and not the list itself, so that there is no accidental modification of the cached list
            return availableCurrents != null ? new List<double>(availableCurrents) : null;
        }

        /// <summary>
        /// Runs only with a microscope connected. Otherwise the presets and limits keep their
        /// previous values, and only the notifications are raised.
        /// </summary>
        private void InitializeHighVoltage()
        {
            if (MicroscopeIsConnected)
            {
                IList<double> availableVoltages = semMicroscopeManager?.GetCurrentlyAvailableVoltages(SemAcquisitionParameters.BeamType);

                if (availableVoltages != null)
                {
                    List<String> presets = new List<String>();
                    foreach (double availableVoltage in availableVoltages)
                    {
                        presets.Add(Formatter.ValueToString(availableVoltage, Formats.HighVoltageUnit, Formats.HighVoltageFormat));
                    }

                    // The preset strings are formatted exactly as SelectedHighVoltage formats the
                    // shown value, so a string comparison can find the selection.
                    HighVoltagePresets = presets;

                    HighVoltage.Minimum = availableVoltages.Min();
                    HighVoltage.Maximum = availableVoltages.Max();
                }
                else
                {
                    HighVoltagePresets = null;
                    HighVoltage.Minimum = 0;
                    HighVoltage.Maximum = 0;
                }
            }

            OnPropertyChanged("HighVoltagePresets");
            OnPropertyChanged("HighVoltageInitialized");
        }

        /// <summary>
        /// Copies the microscope's live current for the beam type into the reference energy level
        /// and the view. This assumes that level exists.
        /// </summary>
        private void UseUiBeamCurrent()
        {
            double? beamCurrent = semMicroscopeManager?.GetBeamCurrent(SemAcquisitionParameters.BeamType);
            if (beamCurrent.HasValue)
            {
                SemAcquisitionParameters.MeaSettings.ReferenceEnergyLevel.BeamCurrent = new Ampere(beamCurrent.Value, AmpereUnit.Ampere);

                BeamCurrent.SetValueNoLimitsCheck(beamCurrent.Value);
                OnPropertyChanged("SelectedBeamCurrent");
            }
        }

        /// <summary>
        /// Merges the microscope's modes into the bound list instead of replacing it, so the view
        /// keeps its items. Modes that are no longer reported are dropped, except the selected one.
        /// For Maps snapshot jobs, only Acceleration and AdaptiveBeamTracking are kept or added,
        /// again except the selected mode.
        /// </summary>
        private void UpdateBeamModes()
        {
            if (MicroscopeIsConnected)
            {
                IBeamModes currentAvailableBeamModes = semMicroscopeManager.GetAvailableElectronBeamModes();

                // Delete the items which are not available now
                lock (beamModesLock)
                {
                    for (int i = AvailableBeamModes.Count - 1; i >= 0; i--)
                    {
                        if (!currentAvailableBeamModes.Any(modeDesc => modeDesc.Mode == AvailableBeamModes[i].Mode))
                        {
                            if (AvailableBeamModes[i].Mode != BeamMode)
                            {
                                AvailableBeamModes.RemoveAt(i);
                                // After removal, index i now points to the next element, so the
                                // snapshot filter below must not run on it.
                                continue;
                            }                        
                        }

                        //AlphaRelease..only preset and existing beam modes are enough [12] acceleration and [7] adaptiveBeamTracking are being preset
                        if (SemAcquisitionParameters?.CurrentJobType == JobType.MapsSnapshot &&
                            AvailableBeamModes[i].Mode != Rendario.Applications.SAL.BeamMode.Acceleration &&
                            AvailableBeamModes[i].Mode != Rendario.Applications.SAL.BeamMode.AdaptiveBeamTracking)
                        {
                            if (AvailableBeamModes[i].Mode != BeamMode)
                            {
                                AvailableBeamModes.RemoveAt(i);
                            }
                        }
                    }
                }

                // Add currently available items which haven't been added before
                foreach (IBeamModeDescription beamMode in currentAvailableBeamModes)
                {
                    if (!AvailableBeamModes.Any(modeDesc => modeDesc.Mode == beamMode.Mode))
                    {
                        //AlphaRelease..only preset and existing beam modes are enough [12] acceleration and [7] adaptiveBeamTracking are being preset
                        if (SemAcquisitionParameters?.CurrentJobType == JobType.MapsSnapshot &&
                            beamMode.Mode != Rendario.Applications.SAL.BeamMode.Acceleration &&
                            beamMode.Mode != Rendario.Applications.SAL.BeamMode.AdaptiveBeamTracking)
                        {
                            continue;
                        }

                        lock (beamModesLock)
                        {
                            AvailableBeamModes.Add(new BeamModeDescription(beamMode.Description, beamMode.Mode));
                        }
                    }
                }
            }

            // A selected mode that is missing from the list, for example while disconnected, is
            // added with its enum name as description. This lets the view still display the
            // selection.
            if (BeamMode.HasValue && !AvailableBeamModes.Any(mode => mode.Mode == BeamMode))
            {
                lock (beamModesLock)
                {
                    AvailableBeamModes.Add(new BeamModeDescription(BeamMode.ToString(), BeamMode.Value));
                }
                OnPropertyChanged("BeamMode");
            }

            OnPropertyChanged("SomeBeamModeIsAvailable");
        }

        private bool IsBeamModeValid(BeamMode beamMode)
        {
            return semMicroscopeManager != null && semMicroscopeManager.IsElectronBeamModeAvailable(beamMode);
        }

        /// <summary>
        /// Warns only when a microscope is connected, a beam mode is selected and in use, changing
        /// modes is allowed, and the microscope reports that mode as unavailable.
        /// </summary>
        private void UpdateBeamModeWarning()
        {
            if (MicroscopeIsConnected)
            {
                BeamModeWarningVisible = UseBeamMode && BeamMode.HasValue && CanChangeBeamMode && !IsBeamModeValid(BeamMode.Value);
            }
            else
            {
                BeamModeWarningVisible = false;
            }
        }
        #endregion

        #region private fields

        private const String exceptionMessage = "Unable to reset alignment data. Value was not accepted.";
        /// <summary>
        /// Guards AvailableBeamModes and is registered with WPF collection synchronization in the
        /// constructor.
        /// </summary>
        private readonly object beamModesLock = new object();
        /// <summary>
        /// The prefix is removed from incoming preset strings before they are compared or parsed.
        /// </summary>
        private const String xtuiPrefix = "XTUI ";
        private ISemMicroscopeManager semMicroscopeManager;
        private ISemTileLayerManager semTileLayerManager;
        private IDialogService dialogService;
        private ISemSettingsService semAppSettingsService;
        private FramesWatcher framesWatcher;
        /// <summary>
        /// Formatted voltage added to HighVoltagePresets by SetHighVoltage, or null when no
        /// temporary entry exists.
        /// </summary>
        private String temporaryHighVoltageValue;
        private BeamMode? beamMode = null;
        private bool beamModeWarningVisible;
        private ILayer selectedLayer;
        /// <summary>
        /// Set once the presets have been loaded for the first layer that has parameters.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Starts as true, so automatic drift correction may apply before frame counts are first
        /// checked.
        /// </summary>
        private bool isDriftCorrectionEnabled = true;
        /// <summary>
        /// Lists of available currents keyed as described in GetAvailableCurrents. Callers receive
        /// copies, so the cached lists stay unchanged.
        /// </summary>
        private Dictionary<int, IList<double>> beamModeHVCurrentsCache = new Dictionary<int, IList<double>>();
        #endregion
    }
}
