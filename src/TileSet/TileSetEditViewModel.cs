/*
 * Keeps the editing state of one SEM tile layer's acquisition parameters in step with the
 * microscope, the acquisition job director, the project settings and the external SemApi services.
 * The constructor builds four child view models that share the same services, then subscribes to
 * events from the microscope manager, job director, project helper and SemApi. Nearly every event
 * ends in UpdateState, which recomputes the estimated acquisition time and raises change
 * notifications for the bound properties and both commands. The number-of-frames properties read
 * and write the MeaSettings of the current SemAcquisitionParameters and check input against the
 * tile layer limits. Two async commands copy settings between microscope and tile layer behind a
 * waiting dialog, and OnDispose removes the constructor's event subscriptions.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared;
using Maps.Common.PerseusBase;
using Maps.Common.Services;
using Maps.Plugin.SEM.API;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using Plugin.SEM.Model.Project.TilesetSettings;
using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSet
{
    public class TileSetEditViewModel : TileSetViewModel
    {
        #region Private Fields

        private readonly ISemMicroscopeManager semMicroscopeManager;
        private readonly IServiceLocator serviceFactory;
        private readonly ISelectionService selectionService;
        /// <summary>
        /// Resolved from the service locator in the constructor; its State must be JobState.Idle
        /// for either microscope command to be enabled.
        /// </summary>
        private readonly IAcquisitionJobDirector jobDirector;
        private readonly ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache;
        private readonly ILayersManagerService layersManagerService;
        private readonly ISemProjectHelper projectHelper;
        /// <summary>
        /// Checked by both command-enable properties; while the system is locked neither command
        /// can execute.
        /// </summary>
        private readonly ISystemLockService systemLockService;
        #endregion Private Fields

        /// <summary>
        /// Field assignments and child view models come first, so everything UpdateState and the
        /// command predicates touch exists before the first UpdateState call.
        /// </summary>
        public TileSetEditViewModel(ISelectionService selectionService,
            ILayersManagerService layersManagerService,
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
            ILayerLockService layerLockService,
            ISemMicroscopeManager semMicroscopeManager,
            ISemTileLayerManager tileLayerManager,
            IServiceLocator serviceFactory,
            ISemSettingsService semAppSettingsService,
            ReducedAreaManager raManager,
            ILayerToReducedAreaLink layerToReducedAreaLink,
            ISemProjectHelper projectHelper,
            IDispatcherService dispatcherService)
            : base(selectionService,
                 layersManagerService,
                 tileLayerDataCache,
                 layerLockService,
                 serviceFactory,
                 tileLayerManager,
                 projectHelper,
                 semMicroscopeManager, dispatcherService)
        {
            this.semMicroscopeManager = semMicroscopeManager;
            this.serviceFactory = serviceFactory;
            this.tileLayerDataCache = tileLayerDataCache;
            this.selectionService = serviceFactory.GetService<ISelectionService>();
            this.layersManagerService = layersManagerService;
            this.projectHelper = projectHelper;
            systemLockService = serviceFactory.GetService<ISystemLockService>();

            // Only the dimensions child is observed here, because its ScanResolution changes
            // affect frame integration.
            TileSetDimensionsViewModel = new TileSetDimensionsViewModel(selectionService, layersManagerService, tileLayerDataCache, layerLockService, serviceFactory, tileLayerManager, semMicroscopeManager, dispatcherService);
            TileSetReducedAreaViewModel = new TileSetReducedAreaViewModel(selectionService, layersManagerService, tileLayerDataCache, layerToReducedAreaLink, raManager, layerLockService, serviceFactory, tileLayerManager, microscopeManager, dispatcherService);
            TileSetBeamTypeViewModel = new TileSetBeamTypeViewModel(selectionService, layersManagerService, tileLayerDataCache, layerLockService, semMicroscopeManager, semAppSettingsService, serviceFactory, tileLayerManager, dispatcherService);
            TileSetDwellTimeViewModel = new TileSetDwellTimeViewModel(selectionService, layersManagerService, tileLayerDataCache, layerLockService, semMicroscopeManager, serviceFactory, tileLayerManager, dispatcherService);

            // The execute delegates ignore the command parameter, and can-execute is re-queried
            // through RaiseCanExecuteChanged in UpdateState.
            FromMicroscopeCommand = new MapsAsyncCommand((_) => ApplyMicroscopeSettingsToGrid(),
                () => IsFromMicroscopeCommandEnabled, nameof(FromMicroscopeCommand), false);
            ToMicroscopeCommand = new MapsAsyncCommand((_) => ApplyGridSettingsToMicroscope(),
                () => IsToMicroscopeCommandEnabled, nameof(ToMicroscopeCommand), false);

            TileSetDimensionsViewModel.PropertyChanged += TileSetDimensionsViewModel_PropertyChanged;
            jobDirector = serviceFactory.GetService<IAcquisitionJobDirector>();
            jobDirector.CurrentJobChanged += JobDirector_CurrentJobChanged;
            jobDirector.StateChanged += JobDirector_StateChanged;
            projectHelper.SemProjectSettingsChanged += ProjectHelper_SemProjectSettingsChanged;
            // Set reports a change only when the stored value differs, and a change runs
            // UpdateState, so this line sits after both commands and jobDirector are assigned.
            NumberOfFramesViewOK = true;

            RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");
            RegisterForEventsFrom<IProcessingParameters>("ProcessingParameters");

            // A null microscope manager is tolerated: no microscope events are wired and
            // MicroscopeConnected reports false.
            if (semMicroscopeManager != null)
            {
                semMicroscopeManager.AvailableAxesChanged += SemMicroscopeManager_AvailableAxesChanged;
                semMicroscopeManager.IsConnectedChanged += SemMicroscopeManager_IsConnectedChanged;
            }
            UpdateState();

            // These services are reached through the static SemApi.Current, so they keep a
            // delegate to this instance until OnDispose removes these handlers.
            SemApi.Current.ExternalTileSetValidationService.ValidationRequested += ExternalTileSetValidationService_ValidationRequested;
            SemApi.Current.ExternalTimeEstimationService.TimeEstimationChanged += ExternalTimeEstimationService_TimeEstimationChanged;
        }

        /// <summary>
        /// The Guid names the tile layer the request is for; requests for other layers, or any
        /// request while no layer is set, are ignored.
        /// </summary>
        private void ExternalTileSetValidationService_ValidationRequested(object sender, Guid e)
        {
            if (TileLayer == null || e != TileLayer.Guid)
                return;

            UpdateTimeNeeded();
        }

        /// <summary>
        /// When TileLayer is null, TileLayer?.Guid is null, and comparing null with a Guid is
        /// false, so no refresh runs.
        /// </summary>
        private void ExternalTimeEstimationService_TimeEstimationChanged(object sender, Guid tileLayerGuid)
        {
            if (TileLayer?.Guid == tileLayerGuid)
            {
                UpdateTimeNeeded();
            }
        }

        /// <summary>
        /// Only a change to NumberOfSlicesToPerform causes a refresh; every other project setting
        /// name is ignored.
        /// </summary>
        private void ProjectHelper_SemProjectSettingsChanged(object sender, Rendario.Applications.Perseus.Base.Types.EventArgs<string> e)
        {
            if (e.Data == nameof(ISemProject.NumberOfSlicesToPerform))
            {
                UpdateState();
            }
        }


        #region Private Properties

        public TileSetDimensionsViewModel TileSetDimensionsViewModel { get; private set; }
        public TileSetReducedAreaViewModel TileSetReducedAreaViewModel { get; private set; }
        public TileSetBeamTypeViewModel TileSetBeamTypeViewModel { get; private set; }
        public TileSetDwellTimeViewModel TileSetDwellTimeViewModel { get; private set; }
        /// <summary>
        /// Uses an as-cast, so this is null when the limits are not SemTileLayerLimits; the
        /// NumberOfFrames setter calls CheckTileLayerLimitsExistence before it reads the limits.
        /// </summary>
        protected SemTileLayerLimits SemTileLayerLimits { get { return TileLayerLimits as SemTileLayerLimits; } }

        /// <summary>
        /// Reports false when no manager was supplied, and otherwise reports the manager's
        /// IsConnected flag.
        /// </summary>
        public bool MicroscopeConnected
        {
            get
            {
                return semMicroscopeManager != null &&
                    semMicroscopeManager.IsConnected;
            }
        }
        #endregion Private Properties

        #region Private Methods

        /// <summary>
        /// A new scan resolution re-announces FrameIntegrationAvailable. If integration is no
        /// longer available but the count is otherwise editable, the count is reset to "1" through
        /// the NumberOfFrames setter, so the reset value is validated against the limits like user
        /// input.
        /// </summary>
        private void TileSetDimensionsViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TileSetDimensionsViewModel.ScanResolution))
            {
                OnPropertyChanged(nameof(FrameIntegrationAvailable));
                if (!FrameIntegrationAvailable && GetCanEditNumberOfFrames())
                    NumberOfFrames = "1";
                UpdateState();
            }
        }

        private void SemMicroscopeManager_AvailableAxesChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void SemMicroscopeManager_IsConnectedChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(MicroscopeConnected));
            UpdateState();
        }

        /// <summary>
        /// The base handles the change first. The listed parameter names trigger a full
        /// UpdateState. The dotted VsAcquisitionParameters.Quads path only refreshes the time
        /// estimate, and any other name is left to the base alone.
        /// </summary>
        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);
            switch (propertyName)
            {
                case nameof(SemAcquisitionParameters.IsSelectedForAcquisition):
                case nameof(SemAcquisitionParameters.AutofunctionsDefinitions):
                case nameof(SemAcquisitionParameters.LineIntegration):
                case nameof(SemAcquisitionParameters.NumberOfEnergyLevels):
                case nameof(SemAcquisitionParameters.NumberOfFramesString):
                case nameof(SemAcquisitionParameters.ReferenceNumberOfFrames):
                case nameof(SemAcquisitionParameters.ProcessAfterAcquisition):
                case nameof(SemAcquisitionParameters.UsedEnergyPositions):
                case nameof(SemAcquisitionParameters.DwellTime):
                case nameof(SemAcquisitionParameters.TileLayer):
                case nameof(SemAcquisitionParameters.IsUsed):
                case nameof(SemAcquisitionParameters.Location):
                case nameof(SemAcquisitionParameters.ScanResolution):
                case nameof(SemAcquisitionParameters.Deconvolution):
                case nameof(SemAcquisitionParameters.Permissions):
                case nameof(SemAcquisitionParameters.Rows):
                case nameof(SemAcquisitionParameters.Columns):
                case nameof(SemAcquisitionParameters.Tiles):
                    UpdateState();
                    break;

                case nameof(SemAcquisitionParameters.VsAcquisitionParameters) + "." + nameof(SemAcquisitionParameters.VsAcquisitionParameters.Quads):
                    UpdateTimeNeeded();
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes the handlers added in the constructor, guarding the two services that may
        /// be null, before the base disposes.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                if (semMicroscopeManager != null)
                {
                    semMicroscopeManager.AvailableAxesChanged -= SemMicroscopeManager_AvailableAxesChanged;
                    semMicroscopeManager.IsConnectedChanged -= SemMicroscopeManager_IsConnectedChanged;
                }
                if (jobDirector != null)
                {
                    jobDirector.CurrentJobChanged -= JobDirector_CurrentJobChanged;
                    jobDirector.StateChanged -= JobDirector_StateChanged;
                }
                projectHelper.SemProjectSettingsChanged -= ProjectHelper_SemProjectSettingsChanged;

                SemApi.Current.ExternalTileSetValidationService.ValidationRequested -= ExternalTileSetValidationService_ValidationRequested;
                SemApi.Current.ExternalTimeEstimationService.TimeEstimationChanged -= ExternalTimeEstimationService_TimeEstimationChanged;
            }
            base.OnDispose(disposing);
        }

        private void JobDirector_StateChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void JobDirector_CurrentJobChanged(object sender, CurrentJobChangedEventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// UpdateTimeNeeded runs first so TotalTimeNeeded and TotalTimeIsTooLong are current before
        /// their notifications. The frame and time notifications are skipped when there are no
        /// acquisition parameters. Command re-evaluation is queued with BeginInvoke, so it runs on
        /// the dispatcher after this method returns.
        /// </summary>
        protected override void UpdateState()
        {
            base.UpdateState();
            UpdateTimeNeeded();
            OnPropertyChanged(nameof(CanEditNumberOfFrames));
            OnPropertyChanged(nameof(CanEditTextBoxNumberOfFrames));
            if (SemAcquisitionParameters != null)
            {
                OnPropertyChanged(nameof(NumberOfFrames));
                OnPropertyChanged(nameof(TotalTimeNeeded));
                OnPropertyChanged(nameof(TotalTimeIsTooLong));
                OnPropertyChanged(nameof(NumberOfFramesChecked));
            }

            OnPropertyChanged(nameof(FromSemToSemVisible));
            OnPropertyChanged(nameof(FromSemToSemEnabled));
            dispatcherService.BeginInvoke(() =>
            {
                ToMicroscopeCommand.RaiseCanExecuteChanged();
                FromMicroscopeCommand.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// The count is editable only when a tile layer exists, the microscope is connected, the
        /// layer has write permission and its lock entry is not locked. The layer must also have no
        /// acquired tiles or a current job type of Acquire, and only then does the FastScan license
        /// decide.
        /// </summary>
        private bool GetCanEditNumberOfFrames()
        {
            if (TileLayer != null && MicroscopeIsConnected && TileLayer.Permissions.HasFlag(LayerPermission.Write) && !layerLockService[TileLayer.Guid].IsLocked)
            {
                if (!TileLayer.HasAcquiredTiles || SemAcquisitionParameters.CurrentJobType == JobType.Acquire)
                    return LicenseService.GetLicense(Maps.Licensing.Interfaces.LicenseOptionName.FastScan).IsActivated;
            }
            return false;
        }

        /// <summary>
        /// Both tile pixel dimensions must be at most 16000. For example, 16000 by 8000 allows
        /// integration, while 16001 by 100 does not; with no tile layer it is false.
        /// </summary>
        public bool FrameIntegrationAvailable
        {
            get
            {
                return TileLayer != null && TileLayer.TilePixelHeight <= 16000 && TileLayer.TilePixelWidth <= 16000;
            }
        }

        /// <summary>
        /// Governs the checkbox; the text box additionally needs the box ticked, as
        /// CanEditTextBoxNumberOfFrames shows.
        /// </summary>
        public bool CanEditNumberOfFrames
        {
            get
            {
                return FrameIntegrationAvailable && GetCanEditNumberOfFrames();
            }
        }

        public bool CanEditTextBoxNumberOfFrames
        {
            get
            {
                return CanEditNumberOfFrames && NumberOfFramesChecked;
            }
        }

        /// <summary>
        /// Records whether the last frame count parsed within limits, held through the Get/Set
        /// store; a real change in value runs UpdateState.
        /// </summary>
        private bool NumberOfFramesViewOK
        {
            get
            {
                return Get(nameof(NumberOfFramesViewOK));
            }
            set
            {
                if (Set(value, nameof(NumberOfFramesViewOK)))
                {
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// The getter defaults to true when there are no parameters, but the setter requires
        /// SemAcquisitionParameters to be non-null. A change also re-announces the text-box
        /// enablement and the displayed text, because both depend on this flag.
        /// </summary>
        public bool NumberOfFramesChecked
        {
            get
            {
                return SemAcquisitionParameters?.MeaSettings.UseNumberOfFrames ?? true;
            }
            set
            {
                if (value != SemAcquisitionParameters.MeaSettings.UseNumberOfFrames)
                {
                    SemAcquisitionParameters.MeaSettings.UseNumberOfFrames = value;

                    OnPropertyChanged(nameof(NumberOfFramesChecked));
                    OnPropertyChanged(nameof(CanEditTextBoxNumberOfFrames));
                    OnPropertyChanged(nameof(NumberOfFrames));
                }
            }
        }

        /// <summary>
        /// An unticked box shows an empty string. With parameters present, the shown value depends
        /// on energy levels: when NumberOfUsedEnergyLevels is greater than zero it is
        /// NumberOfFramesString, otherwise ReferenceNumberOfFrames; with no parameters it is "1".
        /// </summary>
        public string NumberOfFrames
        {
            get
            {
                if (!NumberOfFramesChecked)
                    return string.Empty;
                if (SemAcquisitionParameters != null)
                {
                    // Reading a value marks the view valid again. If it was false, this runs
                    // UpdateState from inside the getter.
                    NumberOfFramesViewOK = true;
                    return SemAcquisitionParameters.MeaSettings.NumberOfUsedEnergyLevels > 0 ?
                       SemAcquisitionParameters.MeaSettings.NumberOfFramesString :
                       SemAcquisitionParameters.MeaSettings.ReferenceNumberOfFrames.ToString();
                }
                return (1).ToString();
            }
            set
            {
                // A null value or missing parameters skips parsing, but the change notification
                // below is still raised.
                if (SemAcquisitionParameters != null && value != null)
                {
                    CheckTileLayerLimitsExistence();
                    // TilesetHelpers parses the text into MeaSettings and reports success within
                    // the limits. For example, with limits 1 to 64, the input "100" fails and
                    // leads to the message "Must be between 1 and 64".
                    NumberOfFramesViewOK = TilesetHelpers.UpdateNumberOfFramesFromString(value, SemAcquisitionParameters.MeaSettings, SemTileLayerLimits.NumberOfFramesMin, SemTileLayerLimits.NumberOfFramesMax);
                    // The exception is thrown only while the box is ticked; an invalid value with
                    // the box unticked just leaves NumberOfFramesViewOK false.
                    if (!NumberOfFramesViewOK && NumberOfFramesChecked)
                    {
                        throw new ValidationException($"Must be between {SemTileLayerLimits.NumberOfFramesMin} and {SemTileLayerLimits.NumberOfFramesMax}");
                    }
                }
                OnPropertyChanged(nameof(NumberOfFrames));
            }
        }
        /// <summary>
        /// Resolved through MapsServices on each access rather than cached.
        /// </summary>
        protected IDialogFactoryService DialogFactoryService => MapsServices.GetService<IDialogFactoryService>();

        protected IDialogService dialogService { get { return MapsServices.GetService<IDialogService>(); } }

        /// <summary>
        /// Because Set returns true only on a change, the warning can appear only when the value
        /// turns true. It appears only while the manager's DisplayCriticalAcquisitionTimeWarning
        /// flag is on. Ticking "not again" clears that flag on the manager, so later transitions
        /// stay silent.
        /// </summary>
        public bool TotalTimeIsTooLong
        {
            get
            {
                return Get(nameof(TotalTimeIsTooLong));
            }
            set
            {
                if (Set(value, nameof(TotalTimeIsTooLong)))
                {
                    var manager = tileLayerManager as SemTileLayerManager;
                    if (value && manager != null && manager.DisplayCriticalAcquisitionTimeWarning)
                    {
                        var dialog = DialogFactoryService.CreateSimpleMessageBoxDialog(
                            "Warning",
                            "The selected acquisition parameters will result in an unusually long acquisition time. Please verify the settings.",
                            ButtonPreset.OK,
                            DialogIcon.Warning);
                        dialog.IsNotAgainVisible = true;
                        dialog.ShowDialog();
                        if (dialog.IsNotAgainChecked)
                        {
                            manager.DisplayCriticalAcquisitionTimeWarning = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stored in the property store; UpdateTimeNeeded is what writes it.
        /// </summary>
        public TimeSpan TotalTimeNeeded
        {
            get
            {
                return Get(nameof(TotalTimeNeeded));
            }
            set
            {
                Set(value, nameof(TotalTimeNeeded));
            }
        }

        /// <summary>
        /// The estimate comes from SemTileLayerManager.EstimateSingleTileAcquisitionTime. With no
        /// tile layer, or a manager of another type, the time is zero and the too-long flag is
        /// false. Assigning TotalTimeIsTooLong can open the modal warning, so this may block inside
        /// UpdateState.
        /// </summary>
        private void UpdateTimeNeeded()
        {
            
            if (TileLayer != null)
            {
                var manager = tileLayerManager as SemTileLayerManager;
                if (manager != null)
                {
                    TotalTimeNeeded = manager.EstimateSingleTileAcquisitionTime(TileLayer);
                    // The comparison is strict, so an estimate exactly equal to
                    // CriticalTileAcquisitionTime is not treated as too long.
                    TotalTimeIsTooLong = TotalTimeNeeded > manager.CriticalTileAcquisitionTime;
                    return;
                }
            }
            TotalTimeNeeded = TimeSpan.Zero;
            TotalTimeIsTooLong = false;
        }

        /// <summary>
        /// Shown only for parameters flagged IsMapsTileset; with no parameters it is hidden.
        /// </summary>
        public bool FromSemToSemVisible => SemAcquisitionParameters?.IsMapsTileset ?? false;

        /// <summary>
        /// Enabled only while the microscope is connected and a tile layer is set.
        /// </summary>
        public bool FromSemToSemEnabled => MicroscopeConnected && TileLayer != null;
        public IMapsAsyncCommand FromMicroscopeCommand { get; }
        public IMapsAsyncCommand ToMicroscopeCommand { get; }
        /// <summary>
        /// Needs a connected microscope, no system lock, an idle job director, a tile layer with
        /// write permission and parameters. Unlike the to-microscope command, it also requires that
        /// the layer has no acquired tiles, so settings are never pulled into a layer that already
        /// holds tiles.
        /// </summary>
        public bool IsFromMicroscopeCommandEnabled
        {
            get
            {
                var isLicenseOK = MicroscopeConnected &&
                    !systemLockService.IsLocked && jobDirector.State == JobState.Idle;
                var tileLayerPermissions = TileLayer != null && TileLayer.Permissions.HasFlag(LayerPermission.Write);

                return isLicenseOK &&
                    TileLayer != null &&
                    SemAcquisitionParameters != null &&
                    !TileLayer.HasAcquiredTiles &&
                    tileLayerPermissions;
            }
        }

        /// <summary>
        /// Same checks as IsFromMicroscopeCommandEnabled, except that a layer with acquired tiles
        /// may still push its settings to the microscope.
        /// </summary>
        public bool IsToMicroscopeCommandEnabled
        {
            get
            {
                var isLicenseOK = MicroscopeConnected &&
                    !systemLockService.IsLocked && jobDirector.State == JobState.Idle;
                var tileLayerPermissions = TileLayer != null && TileLayer.Permissions.HasFlag(LayerPermission.Write);

                return isLicenseOK &&
                    TileLayer != null &&
                    SemAcquisitionParameters != null &&
                    tileLayerPermissions;
            }
        }

        protected IDialogService DialogService => MapsServices.GetService<IDialogService>();

        /// <summary>
        /// The waiting dialog is disposed by the using block even when the apply call throws. An
        /// ArgumentOutOfRangeException shows its message to the user, while any other exception
        /// shows a generic error; both are logged, and the specific catch must precede the general
        /// one.
        /// </summary>
        private void ApplyGridSettingsToMicroscope()
        {
            try
            {
                if (TileLayer != null)
                {
                    using (var dialog = dialogService.ShowWaitingDialog(
                        "Applying tile set settings to microscope. Please wait...",
                        "Applying Tile Set Settings"))
                    {
                        dialog.IsCancelVisible = false;
                        microscopeManager.ApplyTileSetDefinition(this, TileLayer);
                    }
                }
            }
            catch (ArgumentOutOfRangeException e)
            {
                Maps.LoggingService.Log.Error(this, "ArgumentOutOfRangeException caught in ApplyGridSettingsToMicroscope.", e, "ApplyGridSettingsToMicroscope");
                DialogService.ShowMessage("Error",
                  "Unable to apply grid settings to microscope.\n" + e.Message,
                  ButtonPreset.OK,
                  DialogIcon.Error);
            }
            catch (Exception ex)
            {
                Maps.LoggingService.Log.Error(this, "Exception caught in ApplyGridSettingsToMicroscope.", ex, "ApplyGridSettingsToMicroscope");
                DialogService.ShowMessage("Error",
                  "Unable to apply grid settings to microscope.",
                  ButtonPreset.OK,
                  DialogIcon.Error);
            }
        }

        /// <summary>
        /// Copies the microscope's current settings into the tile layer behind a non-cancelable
        /// waiting dialog. Any exception is logged and reported with a generic message, and no
        /// layer means nothing happens.
        /// </summary>
        private void ApplyMicroscopeSettingsToGrid()
        {
            try
            {
                if (TileLayer != null)
                {
                    using (var dialog = dialogService.ShowWaitingDialog(
                        "Applying microscope settings to " + TileLayer.DisplayName + ". Please wait...",
                        "Applying Microscope Settings"))
                    {
                        dialog.IsCancelVisible = false;
                        microscopeManager.ApplyMicroscopeSettings(TileLayer);
                    }
                }
            }
            catch (Exception e)
            {
                Maps.LoggingService.Log.Error(this, "Exception caught in ApplyMicroscopeSettingsToGrid.", e, "ApplyMicroscopeSettingsToGrid");
                DialogService.ShowMessage("Error",
                  "Unable to apply microscope settings",
                  ButtonPreset.OK,
                  DialogIcon.Error);
            }
        }
        #endregion Private Methods
    }
}
