/*
 * Backs a focus-options panel for SEM acquisition settings: its properties read from or write to
 * the FocusSettings of the selected SemAcquisitionParameters, and fall back to Locked, false, zero
 * or Length.Empty when that object or its sub-objects are null. Commands read the working distance
 * and stage position from the microscope manager and store them as interpolation points, as a
 * fixed focus, or as top and bottom focus-stack planes; read failures are logged and shown in an
 * error dialog. UpdateState recomputes CanEditFocus and the auto-focus flags, then raises change
 * notifications for the bound properties, so it is called after model writes that several
 * properties depend on. A TypeDescriptor value-changed hook on CurrentFocusStrategy refreshes the
 * visibility flags and the interpolation overlay, and is removed on dispose.
 */
using AutoFunctionLibrarySem.Interfaces.Types;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Maps.Common.Extensions;
using Maps.LoggingService;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    /// <summary>
    /// SemAcquisitionParameters, TileLayer, MicroscopeIsConnected, dispatcherService and the
    /// Get/Set store used below are inherited from SelectionBase.
    /// </summary>
    public class FocusOptionsViewModel : SelectionBase
    {
        /// <summary>
        /// Lists every FocusStrategy value in the order Enum.GetValues returns them, which is by
        /// underlying value, so a new enum member shows up in the choice list without further code.
        /// </summary>
        public ObservableCollection<FocusStrategy> FocusStrategies { get; set; } = new ObservableCollection<FocusStrategy>(Enum.GetValues(typeof(FocusStrategy)).Cast<FocusStrategy>());

        /// <summary>
        /// Reads Locked when there is no selection or no focus settings, and the setter ignores
        /// writes in that case.
        /// </summary>
        public FocusStrategy SelectedFocusOption
        {
            get
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null)
                    return SemAcquisitionParameters.FocusSettings.CurrentFocusStrategy;

                return FocusStrategy.Locked;
            }

            set
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null)
                {
                    SemAcquisitionParameters.FocusSettings.CurrentFocusStrategy = value;

                    // Switching to AutoFunctionWd with a connected microscope immediately captures
                    // the current working distance and stage position as the fixed focus, so the
                    // fixed-focus field is filled without pressing the get-focus command.
                    if (SemAcquisitionParameters.FocusSettings.CurrentFocusStrategy == FocusStrategy.AutoFunctionWd
                        && MicroscopeIsConnected)
                    {
                        GetFocus(nameof(CurrentFocus));
                    }

                    // UpdateState raises SelectedFocusOption and the visibility flags, and
                    // recomputes IsFocusStrategyOrAutoFocusSelected, which depends on whether the
                    // strategy is Locked.
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// True only for Acquisition jobs; OnModelChanged raises it again when the job type or the
        /// selected parameters change.
        /// </summary>
        public bool Visibility
        {
            get { return SemAcquisitionParameters != null && SemAcquisitionParameters.CurrentJobType == JobType.Acquisition; }
        }

        public ICommand SetFocus1Command { get; }

        public ICommand SetFocus2Command { get; }

        public ICommand SetFocus3Command { get; }

        public bool InterpolatedFocusOptionsVisible
        {
            get
            {
                return SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null
                    && SemAcquisitionParameters.FocusSettings.CurrentFocusStrategy == FocusStrategy.Interpolated;
            }
        }

        /// <summary>
        /// Held in the base Get/Set store rather than in the model; UpdateState computes it from
        /// the connection, the layer lock, edit permission and whether tiles were acquired.
        /// </summary>
        public bool CanEditFocus
        {
            get { return Get(nameof(CanEditFocus)); }
            set { Set(value, nameof(CanEditFocus)); }
        }

        /// <summary>
        /// A point counts as set when its stage location is non-null; the working distance is not
        /// checked, and unsetting a point clears only the location.
        /// </summary>
        public bool FocusPoint1Set
        {
            get
            {
                if (SemAcquisitionParameters == null || SemAcquisitionParameters.FocusSettings == null)
                    return false;

                return SemAcquisitionParameters.FocusSettings.FocusInterpolationData.StageLocation1 != null;
            }
        }

        /// <summary>
        /// Working distances are kept as raw doubles and wrapped in a meter Length here; an unset
        /// point gives Length.Empty.
        /// </summary>
        public Length FocusPoint1Value
        {
            get
            {
                if (!FocusPoint1Set)
                    return Length.Empty;

                return new Length(SemAcquisitionParameters.FocusSettings.FocusInterpolationData.WorkingDistance1, Length.LengthUnit.Meter);
            }
        }

        /// <summary>
        /// Same rule as FocusPoint1Set, applied to the second stage location.
        /// </summary>
        public bool FocusPoint2Set
        {
            get
            {
                if (SemAcquisitionParameters == null || SemAcquisitionParameters.FocusSettings == null)
                    return false;

                return SemAcquisitionParameters.FocusSettings.FocusInterpolationData.StageLocation2 != null;
            }
        }

        public Length FocusPoint2Value
        {
            get
            {
                if (!FocusPoint2Set)
                    return Length.Empty;

                return new Length(SemAcquisitionParameters.FocusSettings.FocusInterpolationData.WorkingDistance2, Length.LengthUnit.Meter);
            }
        }

        /// <summary>
        /// Same rule as FocusPoint1Set, applied to the third stage location.
        /// </summary>
        public bool FocusPoint3Set
        {
            get
            {
                if (SemAcquisitionParameters == null || SemAcquisitionParameters.FocusSettings == null)
                    return false;

                return SemAcquisitionParameters.FocusSettings.FocusInterpolationData.StageLocation3 != null;
            }
        }

        public Length FocusPoint3Value
        {
            get
            {
                if (!FocusPoint3Set)
                    return Length.Empty;

                return new Length(SemAcquisitionParameters.FocusSettings.FocusInterpolationData.WorkingDistance3, Length.LengthUnit.Meter);
            }
        }

        /// <summary>
        /// Returns the stored fixed focus value, not a live reading; SetCurrentFocusFromMicroscope
        /// refreshes it.
        /// </summary>
        public Length CurrentFocus
        {
            get
            {
                if (SemAcquisitionParameters == null || SemAcquisitionParameters.FocusSettings == null)
                    return Length.Empty;

                return SemAcquisitionParameters.FocusSettings.FixedFocusValue;
            }
        }

        public ICommand GetFocusCommand { get; }

        public bool FocalPlaneAvailable
        {
            get
            {
                if (SemAcquisitionParameters == null || SemAcquisitionParameters.FocusSettings == null)
                    return false;

                return SemAcquisitionParameters.FocusSettings.FocalPlaneAvailable;
            }
        }

        /// <summary>
        /// Writes straight to the model and raises only itself, because no other property in this
        /// class derives from it.
        /// </summary>
        public bool UseFocalPlane
        {
            get { return SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null && SemAcquisitionParameters.FocusSettings.UseFocalPlane; }
            set
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null)
                {
                    SemAcquisitionParameters.FocusSettings.UseFocalPlane = value;
                    OnPropertyChanged(nameof(UseFocalPlane));
                }
            }
        }

        /// <summary>
        /// Visible only under AutoFunctionWd; Property_Changed raises it again whenever
        /// CurrentFocusStrategy changes in the model.
        /// </summary>
        public bool FixedFocusOptionsVisible
        {
            get
            {
                return SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null
                    && SemAcquisitionParameters.FocusSettings.CurrentFocusStrategy == FocusStrategy.AutoFunctionWd;
            }
        }

        public ICommand GetTopFocusPlaneCommand { get; }
        public ICommand GetBottomFocusPlaneCommand { get; }

        #region Acquisition focus stack settings

        /// <summary>
        /// Recomputed from the working-distance auto-functions in UpdateState and OnModelChanged;
        /// the private auto-setter raises nothing, so InfoMessage is raised explicitly after each
        /// change.
        /// </summary>
        public bool IsAutoFocusSelected { get; private set; }

        /// <summary>
        /// Enum names are inserted as they are, so with Interpolated selected and no auto focus the
        /// text ends in "offsets from the Interpolated working distance."
        /// </summary>
        public string InfoMessage => IsAutoFocusSelected ? "The top and bottom focus planes are the offsets from the Auto Focus working distance." : $"The top and bottom focus planes are offsets from the {SelectedFocusOption} working distance.";

        /// <summary>
        /// Chooses the TotalStackDepth mode: when false the depth is derived from the captured top
        /// and bottom planes, and when true the depth stored in FocusStackingData is used. The
        /// getter also requires AutofunctionsDefinitions, so it reads false while those definitions
        /// are null.
        /// </summary>
        public bool IsFocusStrategyOrAutoFocusSelected
        {
            get
            {
                return SemAcquisitionParameters != null && SemAcquisitionParameters.AutofunctionsDefinitions != null &&
                    SemAcquisitionParameters.FocusSettings != null && SemAcquisitionParameters.FocusSettings.FocusStackingData != null
                    && SemAcquisitionParameters.FocusSettings.FocusStackingData.IsFocusStrategyOrAutoFocusSelected;
            }

            set
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null &&
                    SemAcquisitionParameters.FocusSettings.FocusStackingData != null)
                {
                    SemAcquisitionParameters.FocusSettings.FocusStackingData.IsFocusStrategyOrAutoFocusSelected = value;
                    OnPropertyChanged(nameof(IsFocusStrategyOrAutoFocusSelected));
                    // The mode switch changes what TotalStackDepth returns, so its binding is
                    // refreshed here too.
                    OnPropertyChanged(nameof(TotalStackDepth));
                }
            }
        }

        public bool IsFocusStackEnabled
        {
            get { return SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null && SemAcquisitionParameters.FocusSettings.FocusStackingData != null &&
                    SemAcquisitionParameters.FocusSettings.FocusStackingData.IsFocusStackEnabled; }
            set
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null &&
                    SemAcquisitionParameters.FocusSettings.FocusStackingData != null)
                {
                    SemAcquisitionParameters.FocusSettings.FocusStackingData.IsFocusStackEnabled = value;
                    OnPropertyChanged(nameof(IsFocusStackEnabled));
                }
            }
        }

        /// <summary>
        /// An absolute working distance captured by TrySetTopFocusPlane; Length.Empty until it is
        /// captured or when stacking data is missing.
        /// </summary>
        public Length TopFocusPlane
        {
            get
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null && SemAcquisitionParameters.FocusSettings.FocusStackingData != null)
                    return SemAcquisitionParameters.FocusSettings.FocusStackingData.TopFocusPlane;
                return Length.Empty;
            }
        }

        public Length BottomFocusPlane
        {
            get
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null && SemAcquisitionParameters.FocusSettings.FocusStackingData != null)
                    return SemAcquisitionParameters.FocusSettings.FocusStackingData.BottomFocusPlane;
                return Length.Empty;
            }
        }

        /// <summary>
        /// Shows half of the total depth on either side of the reference focus; a 10 µm depth gives
        /// "+" followed by 5 µm as formatted by Length.ToString, and no depth gives an empty
        /// string.
        /// </summary>
        public string TopFocusPlaneOffset
        {
            get
            {
                if (TotalStackDepth != Length.Empty)
                    return "+" + (TotalStackDepth / 2).ToString();

                return string.Empty;
            }
        }

        /// <summary>
        /// Negative counterpart of TopFocusPlaneOffset, using the same half depth.
        /// </summary>
        public string BottomFocusPlaneOffset
        {
            get
            {
                if (TotalStackDepth != Length.Empty)
                    return "-" + (TotalStackDepth / 2).ToString();

                return string.Empty;
            }
        }

        /// <summary>
        /// Plane mode (IsFocusStrategyOrAutoFocusSelected false) derives the depth from the
        /// captured planes and stays Empty until both exist: a top of 2010 µm and a bottom of 2000
        /// µm give |2010 − 2000| = 10 µm. The other mode returns the depth stored in
        /// FocusStackingData, which the user enters directly.
        /// </summary>
        public Length TotalStackDepth
        {
            get
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null && SemAcquisitionParameters.FocusSettings.FocusStackingData != null)
                {
                    if (!IsFocusStrategyOrAutoFocusSelected)
                    {
                        if (TopFocusPlane == Length.Empty || BottomFocusPlane == Length.Empty)
                            return Length.Empty;

                        return new Length(Math.Abs((TopFocusPlane - BottomFocusPlane).Micrometers), Length.LengthUnit.Micrometer);
                    }
                    else
                    {
                        return SemAcquisitionParameters.FocusSettings.FocusStackingData.TotalStackDepth;
                    }
                }
                    
                return Length.Empty;
            }
            set
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null &&
                    SemAcquisitionParameters.FocusSettings.FocusStackingData != null)
                {
                    // Equal values are skipped, so entering the same depth again raises no
                    // notifications.
                    if (SemAcquisitionParameters.FocusSettings.FocusStackingData.TotalStackDepth != value)
                    {
                        SemAcquisitionParameters.FocusSettings.FocusStackingData.TotalStackDepth = value;

                        // Out-of-range depths throw ValidationException using the 1 nm to 2 mm
                        // bounds declared below, and the notifications after it are then skipped.
                        if (value < minTotalStackDepth || value > maxTotalStackDepth)
                            throw new ValidationException($"Total focus stack size must be between {minTotalStackDepth} and {maxTotalStackDepth}");

                        // PlaneSpacing and both offset strings are derived from TotalStackDepth,
                        // so all of them are refreshed together.
                        OnPropertyChanged(nameof(TotalStackDepth));
                        OnPropertyChanged(nameof(PlaneSpacing));
                        OnPropertyChanged(nameof(TopFocusPlaneOffset));
                        OnPropertyChanged(nameof(BottomFocusPlaneOffset));
                    }
                }
            }
        }

        /// <summary>
        /// Reads 0 when there is no stacking data.
        /// </summary>
        public int NumberOfPlanes
        {
            get
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null &&
                    SemAcquisitionParameters.FocusSettings.FocusStackingData != null)
                    return SemAcquisitionParameters.FocusSettings.FocusStackingData.NumberOfPlanes;

                return 0;
            }
            set
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null &&
                    SemAcquisitionParameters.FocusSettings.FocusStackingData != null)
                {
                    if (SemAcquisitionParameters.FocusSettings.FocusStackingData.NumberOfPlanes != value)
                    {
                        // The range check comes first, so an invalid count never reaches the
                        // model; the throw surfaces it as a validation error.
                        if (value < minNumberOfPlanes || value > maxNumberOfPlanes)
                            throw new ValidationException($"Must be between {minNumberOfPlanes} and {maxNumberOfPlanes}");

                        SemAcquisitionParameters.FocusSettings.FocusStackingData.NumberOfPlanes = value;

                        OnPropertyChanged(nameof(NumberOfPlanes));
                        // Spacing divides the depth by the plane count, so it is refreshed with
                        // the count.
                        OnPropertyChanged(nameof(PlaneSpacing));
                    }
                }
            }
        }

        /// <summary>
        /// Divides the depth by the gaps between planes, NumberOfPlanes − 1: a 10 µm depth with 5
        /// planes gives 10 / 4 = 2.5 µm. It is Empty whenever TotalStackDepth is Empty.
        /// </summary>
        public Length PlaneSpacing
        {
            get
            {
                if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null && SemAcquisitionParameters.FocusSettings.FocusStackingData != null)
                {
                    if (TotalStackDepth != Length.Empty)
                    {
                        if (!IsFocusStrategyOrAutoFocusSelected && TopFocusPlane == Length.Empty && BottomFocusPlane == Length.Empty)
                            return Length.Empty;
                        return TotalStackDepth / (NumberOfPlanes - 1);
                    }
                }

                return Length.Empty;
            }
        }

        /// <summary>
        /// Multi-energy acquisition counts as enabled with more than one energy level; Message then
        /// explains why focus stacking cannot be set up.
        /// </summary>
        public bool IsMEAEnabled
        {
            get { return SemAcquisitionParameters != null && SemAcquisitionParameters.MeaSettings != null && SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels > 1; }
        }

        /// <summary>
        /// Null when multi-energy acquisition is off, which leaves nothing to display.
        /// </summary>
        public string Message
        {
            get
            {
                if (IsMEAEnabled)
                    return "Cannot setup focus stack acquisition because multi-energy acquisition is enabled";
                return null;
            }
        }

        /// <summary>
        /// Plane-count bounds used by the NumberOfPlanes setter; a minimum of 2 keeps the
        /// PlaneSpacing divisor NumberOfPlanes − 1 at least 1.
        /// </summary>
        private readonly int minNumberOfPlanes = 2;
        private readonly int maxNumberOfPlanes = 100;
        /// <summary>
        /// Depth bounds shared by the TotalStackDepth setter and by the range checks in
        /// TrySetTopFocusPlane and TrySetBottomFocusPlane.
        /// </summary>
        private readonly Length minTotalStackDepth = new Length(1, Length.LengthUnit.Nanometer);
        private readonly Length maxTotalStackDepth = new Length(2, Length.LengthUnit.Millimeter);

        #endregion


        public FocusOptionsViewModel(ISelectionService selectionService,
                                    Maps.Plugins.Interfaces.Services.ILayersManagerService layersManagerService,
                                    ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
                                    ILayerLockService layerLockService, ISemMicroscopeManager semMicroscopeManager,
                                    IViewerObjectsService viewerObjectsService, IDialogService dialogService, IDispatcherService dispatcherService)
            : base(selectionService, layersManagerService, tileLayerDataCache, semMicroscopeManager, dispatcherService)
        {
            this.semMicroscopeManager = semMicroscopeManager;
            this.layerLockService = layerLockService;
            this.viewerObjectsService = viewerObjectsService;
            this.dialogService = dialogService;
            // The Interpolation helper is built on the viewer objects service and shows or hides
            // the working-distance interpolation for the tile layer; it is hidden again on
            // dispose.
            interpolation = new global::Plugin.SEM.Infrastructure.Interpolation(viewerObjectsService);

            // Registers for events from the MeaSettings and FocusSettings members by name;
            // RegisterChangesIfNeeded registers MeaSettings once more.
            RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");
            RegisterForEventsFrom<IFocusSettings>("FocusSettings");

            // All six commands share the same can-execute rule, a connected microscope;
            // OnMicroscopeIsConnected raises the set and get focus command properties again when
            // the connection changes.
            SetFocus1Command = new MapsCommand(_ => SetFocusPoint1(), _ => MicroscopeIsConnected, nameof(SetFocus1Command));
            SetFocus2Command = new MapsCommand(_ => SetFocusPoint2(), _ => MicroscopeIsConnected, nameof(SetFocus2Command));
            SetFocus3Command = new MapsCommand(_ => SetFocusPoint3(), _ => MicroscopeIsConnected, nameof(SetFocus3Command));
            GetFocusCommand = new MapsCommand(_ => GetFocusCommandExecuted(), _ => MicroscopeIsConnected, nameof(GetFocusCommand));
            GetTopFocusPlaneCommand = new MapsCommand(_ => GetTopFocusPlaneCommandExecuted(), _ => MicroscopeIsConnected, nameof(GetTopFocusPlaneCommand));
            GetBottomFocusPlaneCommand = new MapsCommand(_ => GetBottomFocusPlaneCommandExecuted(), _ => MicroscopeIsConnected, nameof(GetBottomFocusPlaneCommand));

            // Hooks the CurrentFocusStrategy change notification for whatever parameters are
            // selected at construction.
            RegisterChangesIfNeeded();

            // Publishes the initial state so bindings pick up any selection that already exists.
            UpdateState();
        }

        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);
            switch (propertyName)
            {
                case "Permissions":
                case nameof(SemAcquisitionParameters):
                    // Permission and selection changes defer UpdateState to the dispatcher, and
                    // the deferred call checks for null again because the selection may have been
                    // cleared by the time it runs.
                    dispatcherService.BeginInvoke(() =>
                    {
                        if (SemAcquisitionParameters != null)
                        {
                            UpdateState();
                        }
                    });
                    // Visibility is raised at once instead of waiting for the deferred call.
                    OnPropertyChanged(nameof(Visibility));
                    break;
                // Auto focus counts as selected when any working-distance auto-function is
                // selected locally, briefly or once; either that or a strategy other than Locked
                // switches TotalStackDepth to its stored value.
                case nameof(SemAcquisitionParameters.AutofunctionsDefinitions):
                    IsAutoFocusSelected = SemAcquisitionParameters.AutofunctionsDefinitions.Where(s => s.Settings.Type == AutoFunctionType.WorkingDistance)
                            .Any(s => s.LocalSelected || s.BriefSelected || s.OnceSelected);
                    IsFocusStrategyOrAutoFocusSelected = SelectedFocusOption != FocusStrategy.Locked || IsAutoFocusSelected;
                    OnPropertyChanged(nameof(InfoMessage));
                    break;
                case nameof(ISemMeaSettingsCheckable.NumberOfEnergyLevels):
                    OnPropertyChanged(nameof(IsMEAEnabled));
                    OnPropertyChanged(nameof(Message));
                    break;
                case nameof(ISemAcquisitionParametersNoExtDep.CurrentJobType):
                    OnPropertyChanged(nameof(Visibility));
                    break;
                // A replaced FocusSettings object refreshes every bound property through
                // UpdateState.
                case nameof(SemAcquisitionParameters.FocusSettings):
                    UpdateState();
                    break;
            }
        }

        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);

            OnPropertyChanged(nameof(SetFocus1Command));
            OnPropertyChanged(nameof(SetFocus2Command));
            OnPropertyChanged(nameof(SetFocus3Command));
            OnPropertyChanged(nameof(GetFocusCommand));
            // The base has UpdateState recompute CanEditFocus first.
            OnPropertyChanged(nameof(CanEditFocus));
        }
        
        private ILayerLockService layerLockService;
        private IDialogService dialogService;
        private ISemMicroscopeManager semMicroscopeManager;
        private IViewerObjectsService viewerObjectsService;
        private global::Plugin.SEM.Infrastructure.Interpolation interpolation;

        /// <summary>
        /// Acts only when stacking data exists and the microscope is connected, and goes through
        /// GetFocus so microscope read errors are caught and reported.
        /// </summary>
        private void GetTopFocusPlaneCommandExecuted()
        {
            if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null &&
                    SemAcquisitionParameters.FocusSettings.FocusStackingData != null && MicroscopeIsConnected)
            {
                GetFocus(nameof(TopFocusPlane));
            }
        }

        private void GetBottomFocusPlaneCommandExecuted()
        {
            if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null &&
                    SemAcquisitionParameters.FocusSettings.FocusStackingData != null && MicroscopeIsConnected)
            {
                GetFocus(nameof(BottomFocusPlane));
            }
        }

        /// <summary>
        /// Shows the interpolation overlay for the tile layer only under the Interpolated strategy
        /// and hides it otherwise; UpdateState and Property_Changed both call it.
        /// </summary>
        private void SetPointsVisibility()
        {
            if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings.CurrentFocusStrategy == FocusStrategy.Interpolated)
            {
                interpolation.ShowWDInterpolation(SemAcquisitionParameters.FocusSettings.FocusInterpolationData, TileLayer);
            }
            else
            {
                interpolation.HideWDInterpolation();
            }
        }

        /// <summary>
        /// Toggles point 1: a set point is cleared by nulling its stage location, and an unset
        /// point is captured from the working distance and stage position for the parameters' beam
        /// type. The working distance is written first, so if the stage read fails the point stays
        /// unset even though its working distance may already be updated.
        /// </summary>
        private void SetFocusPoint1()
        {
            if (SemAcquisitionParameters != null)
            {
                if (FocusPoint1Set)
                {
                    SemAcquisitionParameters.FocusSettings.FocusInterpolationData.StageLocation1 = null;
                }
                else if (MicroscopeIsConnected)
                {
                    var beamType = SemAcquisitionParameters.BeamType;

                    try
                    {
                        SemAcquisitionParameters.FocusSettings.FocusInterpolationData.WorkingDistance1 =
                            (double)semMicroscopeManager.GetWorkingDistance(beamType);

                        SemAcquisitionParameters.FocusSettings.FocusInterpolationData.StageLocation1 =
                            semMicroscopeManager.Stage.GetCurrentStagePosition(SemPositionParameters.GetAcquisitionNoCorrection(beamType));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(this, "Exception thrown while trying to read stage pos and WD", ex);
                        dialogService.ShowMessage("Error", "Cannot read stage position and working distance from microscope.",
                            MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Error);
                    }
                }

                // Runs after either branch, including a failed read, so the set flags and values
                // refresh; ShowWDInterpolation is then called directly, after the
                // SetPointsVisibility inside UpdateState.
                UpdateState();
                interpolation.ShowWDInterpolation(SemAcquisitionParameters.FocusSettings.FocusInterpolationData, TileLayer);
            }
        }

        /// <summary>
        /// Same toggle as SetFocusPoint1, applied to the second point's location and working
        /// distance.
        /// </summary>
        private void SetFocusPoint2()
        {
            if (SemAcquisitionParameters != null)
            {
                if (FocusPoint2Set)
                {
                    SemAcquisitionParameters.FocusSettings.FocusInterpolationData.StageLocation2 = null;
                }
                else if (MicroscopeIsConnected)
                {
                    var beamType = SemAcquisitionParameters.BeamType;

                    try
                    {
                        SemAcquisitionParameters.FocusSettings.FocusInterpolationData.WorkingDistance2 =
                            (double)semMicroscopeManager.GetWorkingDistance(beamType);

                        SemAcquisitionParameters.FocusSettings.FocusInterpolationData.StageLocation2 =
                            semMicroscopeManager.Stage.GetCurrentStagePosition(SemPositionParameters.GetAcquisitionNoCorrection(beamType));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(this, "Exception thrown while trying to read stage pos and WD", ex);
                        dialogService.ShowMessage("Error", "Cannot read stage position and working distance from microscope.",
                            MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Error);
                    }

                }

                UpdateState();
                interpolation.ShowWDInterpolation(SemAcquisitionParameters.FocusSettings.FocusInterpolationData, TileLayer);
            }
        }

        /// <summary>
        /// Same toggle as SetFocusPoint1, applied to the third point's location and working
        /// distance.
        /// </summary>
        private void SetFocusPoint3()
        {
            if (SemAcquisitionParameters != null)
            {
                if (FocusPoint3Set)
                {
                    SemAcquisitionParameters.FocusSettings.FocusInterpolationData.StageLocation3 = null;
                }
                else if (MicroscopeIsConnected)
                {
                    var beamType = SemAcquisitionParameters.BeamType;

                    try
                    {
                        SemAcquisitionParameters.FocusSettings.FocusInterpolationData.WorkingDistance3 =
                            (double)semMicroscopeManager.GetWorkingDistance(beamType);

                        SemAcquisitionParameters.FocusSettings.FocusInterpolationData.StageLocation3 =
                            semMicroscopeManager.Stage.GetCurrentStagePosition(SemPositionParameters.GetAcquisitionNoCorrection(beamType));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(this, "Exception thrown while trying to read stage pos and WD", ex);
                        dialogService.ShowMessage("Error", "Cannot read stage position and working distance from microscope.",
                            MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Error);
                    }
                }

                UpdateState();
                interpolation.ShowWDInterpolation(SemAcquisitionParameters.FocusSettings.FocusInterpolationData, TileLayer);
            }
        }

        private void GetFocusCommandExecuted()
        {
            if (SemAcquisitionParameters != null && MicroscopeIsConnected)
            {
                GetFocus(nameof(CurrentFocus));
            }
        }

        /// <summary>
        /// Dispatches by property name to the matching capture routine; any exception from the
        /// microscope reads is logged and shown in a single error dialog, and names it does not
        /// know do nothing.
        /// </summary>
        private void GetFocus(string propertyName)
        {
            try
            {
                switch (propertyName)
                {
                    case nameof(CurrentFocus):
                        SetCurrentFocusFromMicroscope();
                        break;

                    case nameof(TopFocusPlane):
                        TrySetTopFocusPlane();
                        break;

                    case nameof(BottomFocusPlane):
                        TrySetBottomFocusPlane();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(this, "Exception thrown while trying to read stage pos and WD", ex);
                dialogService.ShowMessage("Error", "Error occured while trying to read stage position and working distance from microscope.",
                            MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Error);
            }
        }

        /// <summary>
        /// Stores the stage position and then the working distance for the parameters' beam type as
        /// the fixed focus; if the position read throws, the fixed value is left unchanged.
        /// </summary>
        private void SetCurrentFocusFromMicroscope()
        {
            var beamType = SemAcquisitionParameters.BeamType;
            SemAcquisitionParameters.FocusSettings.FixedFocusPosition = semMicroscopeManager.Stage.GetCurrentStagePosition(SemPositionParameters.GetAcquisitionNoCorrection(beamType));
            SemAcquisitionParameters.FocusSettings.FixedFocusValue = semMicroscopeManager.GetWorkingDistance(beamType).ToBaseType();
            OnPropertyChanged(nameof(CurrentFocus));
        }

        /// <summary>
        /// Reads the working distance for the microscope's current beam type, not the beam type
        /// stored in the parameters. When a bottom plane exists, the resulting depth must be within
        /// 1 nm to 2 mm, otherwise a warning is shown and nothing is stored: a bottom of 2000 µm
        /// and a focus of 2010 µm give 10 µm, so the top is stored and the depth set. Without a
        /// bottom plane the top is stored unchecked.
        /// </summary>
        private void TrySetTopFocusPlane()
        {
            var focusPlane = semMicroscopeManager.GetWorkingDistance(semMicroscopeManager.CurrentBeamType).ToBaseType();

            if (BottomFocusPlane != Length.Empty)
            {
                var stackDepth = new Length(Math.Abs(focusPlane.Micrometers - BottomFocusPlane.Micrometers), Length.LengthUnit.Micrometer);

                if (stackDepth > maxTotalStackDepth || stackDepth < minTotalStackDepth)
                {
                    string message = "Setting the top focus plane at the current focus will result in a \n" +
                                        string.Format("total focus stack of {0} which is outside the valid range of \n", stackDepth) +
                                        string.Format("{0} to {1}.\n\n", minTotalStackDepth, maxTotalStackDepth) +
                                        "Please adjust the microscope focus to a value which would be valid.";

                    dialogService.ShowMessage("Invalid focus stack setting", message, MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Warning);
                }
                else
                {
                    SemAcquisitionParameters.FocusSettings.FocusStackingData.TopFocusPlane = focusPlane;
                    OnPropertyChanged(nameof(TopFocusPlane));
                    // Going through the setter also refreshes PlaneSpacing and the offset strings.
                    TotalStackDepth = stackDepth;
                }
            }
            else
            {
                SemAcquisitionParameters.FocusSettings.FocusStackingData.TopFocusPlane = focusPlane;
                OnPropertyChanged(nameof(TopFocusPlane));
            }
        }

        /// <summary>
        /// Mirror of TrySetTopFocusPlane with the two planes' roles swapped; the depth is again the
        /// absolute difference, so the order of capture does not matter.
        /// </summary>
        private void TrySetBottomFocusPlane()
        {
            var focusPlane = semMicroscopeManager.GetWorkingDistance(semMicroscopeManager.CurrentBeamType).ToBaseType();

            if (TopFocusPlane != Length.Empty)
            {
                var stackDepth = new Length(Math.Abs(TopFocusPlane.Micrometers - focusPlane.Micrometers), Length.LengthUnit.Micrometer);

                if (stackDepth > maxTotalStackDepth || stackDepth < minTotalStackDepth)
                {
                    string message = "Setting the bottom focus plane at the current focus will result in a \n" +
                                        string.Format("total focus stack of {0} which is outside the valid range of \n", stackDepth) +
                                        string.Format("{0} to {1}.\n\n", minTotalStackDepth, maxTotalStackDepth) +
                                        "Please adjust the microscope focus to a value which would be valid.";

                    dialogService.ShowMessage("Invalid focus stack setting", message, MessageDialog.ButtonPreset.Ok, MessageDialog.DialogIcon.Warning);
                }
                else
                {
                    SemAcquisitionParameters.FocusSettings.FocusStackingData.BottomFocusPlane = focusPlane;
                    OnPropertyChanged(nameof(BottomFocusPlane));
                    TotalStackDepth = stackDepth;
                }
            }
            else
            {
                SemAcquisitionParameters.FocusSettings.FocusStackingData.BottomFocusPlane = focusPlane;
                OnPropertyChanged(nameof(BottomFocusPlane));
            }
        }

        /// <summary>
        /// Attaches a TypeDescriptor value-changed handler for CurrentFocusStrategy on the concrete
        /// FocusSettings instance, so strategy changes made elsewhere also reach Property_Changed;
        /// only the selection present at call time is hooked.
        /// </summary>
        private void RegisterChangesIfNeeded()
        {
            if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null)
            {
                TypeDescriptor.GetProperties(SemAcquisitionParameters.FocusSettings.GetType())["CurrentFocusStrategy"].AddValueChanged(SemAcquisitionParameters.FocusSettings, Property_Changed);
            }

            RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");
        }

        /// <summary>
        /// Removal affects only the FocusSettings instance currently selected, so it detaches the
        /// handler only when that is the same instance that was hooked.
        /// </summary>
        private void UnregisterChangesIfNeeded()
        {
            if (SemAcquisitionParameters != null && SemAcquisitionParameters.FocusSettings != null)
            {
                TypeDescriptor.GetProperties(SemAcquisitionParameters.FocusSettings.GetType())["CurrentFocusStrategy"].RemoveValueChanged(SemAcquisitionParameters.FocusSettings, Property_Changed);
            }
        }

        /// <summary>
        /// Strategy changes made outside the SelectedFocusOption setter still reach the visibility
        /// flags and the overlay through this handler.
        /// </summary>
        private void Property_Changed(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(FixedFocusOptionsVisible));
            OnPropertyChanged(nameof(InterpolatedFocusOptionsVisible));
            SetPointsVisibility();
        }

        protected override void UpdateState()
        {
            if (SemAcquisitionParameters != null)
            {
                // The layer counts as locked when there is no tile layer, when the lock service
                // reports it locked, or when it lacks the Editable permission; with a tile layer
                // and a null lock service it counts as unlocked.
                var isLocked = (TileLayer != null) ? layerLockService != null && (layerLockService[TileLayer.Guid].IsLocked || !TileLayer.Permissions.HasFlag(Maps.Plugins.DataTypes.LayerPermission.Editable)) : true;
                // Editing needs a connected microscope, an unlocked layer and no acquired tiles on
                // it.
                CanEditFocus = MicroscopeIsConnected && ! isLocked && !TileLayer.HasAcquiredTiles;
                SetPointsVisibility();

                // The auto-focus flags are recomputed only when definitions exist; otherwise they
                // keep their previous values.
                if (SemAcquisitionParameters.AutofunctionsDefinitions != null)
                {
                    IsAutoFocusSelected = SemAcquisitionParameters.AutofunctionsDefinitions.Where(s => s.Settings.Type == AutoFunctionType.WorkingDistance)
                            .Any(s => s.LocalSelected || s.BriefSelected || s.OnceSelected);
                    IsFocusStrategyOrAutoFocusSelected = SelectedFocusOption != FocusStrategy.Locked || IsAutoFocusSelected;
                }
            }
            else
            {
                CanEditFocus = false;
            }

            // These notifications run in both branches, so bindings refresh even after the
            // selection is cleared, when the getters return their fallbacks.
            OnPropertyChanged(nameof(CanEditFocus));
            OnPropertyChanged(nameof(FocusPoint1Set));
            OnPropertyChanged(nameof(FocusPoint2Set));
            OnPropertyChanged(nameof(FocusPoint3Set));
            OnPropertyChanged(nameof(FocusPoint1Value));
            OnPropertyChanged(nameof(FocusPoint2Value));
            OnPropertyChanged(nameof(FocusPoint3Value));
            OnPropertyChanged(nameof(CurrentFocus));
            OnPropertyChanged(nameof(SelectedFocusOption));
            OnPropertyChanged(nameof(FocalPlaneAvailable));
            OnPropertyChanged(nameof(UseFocalPlane));
            OnPropertyChanged(nameof(FixedFocusOptionsVisible));
            OnPropertyChanged(nameof(InterpolatedFocusOptionsVisible));
            OnPropertyChanged(nameof(TopFocusPlane));
            OnPropertyChanged(nameof(BottomFocusPlane));
            OnPropertyChanged(nameof(TotalStackDepth));
            OnPropertyChanged(nameof(IsFocusStackEnabled));
            OnPropertyChanged(nameof(PlaneSpacing));
            OnPropertyChanged(nameof(NumberOfPlanes));
            OnPropertyChanged(nameof(IsMEAEnabled));
            OnPropertyChanged(nameof(Message));
            OnPropertyChanged(nameof(TopFocusPlaneOffset));
            OnPropertyChanged(nameof(BottomFocusPlaneOffset));
            OnPropertyChanged(nameof(InfoMessage));
        }

        protected override void OnDispose(bool disposing)
        {
            // The strategy hook and the overlay are removed only on explicit disposal, before the
            // base cleanup runs.
            if(disposing)
            {
                UnregisterChangesIfNeeded();
                interpolation.HideWDInterpolation();
            }
            base.OnDispose(disposing);
        }
    }
}
