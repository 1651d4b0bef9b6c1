/*
 * Base for panels that edit the selected tile set. It builds the tile layer limits for the
 * selected beam from the connected microscope and decides whether the layer and its acquisition
 * parameters may be edited. Limits are recomputed on a selection change, on a beam-type change in
 * the model, on a connection change, and on HFW or dwell-time limit changes for the same beam. The
 * microscope events are queued on the dispatcher, and the constructor's microscope subscriptions
 * are undone in OnDispose.
 */
using System;
using System.Linq;
using Maps.Common.Extensions;
using Maps.Licensing.Interfaces;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Base of the pages that edit the selected tile set. It works out the layer's limits for its beam from the
    /// microscope (none while the microscope is offline or lacks the beam; a change reaches OnModelChanged as
    /// "TileLayerLimits") and whether the tile set's acquisition parameters may be edited.
    /// </summary>
    public abstract class TilesetBase : SelectionBase
    {
        /// <summary>The most tiles a tile set may have.</summary>
        public const uint TilesMax = 10000;

        protected readonly ILayerLockService layerLockService;
        protected readonly ITileLayerManager tileLayerManager;

        protected TilesetBase(ISelectionService selectionService, ILayersManagerService layersManagerService,
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, ILayerLockService layerLockService,
            IServiceLocator serviceFactory, ITileLayerManager tileLayerManager, ISemMicroscopeManager microscopeManager,
            IDispatcherService dispatcherService)
            : base(selectionService, layersManagerService, tileLayerDataCache, microscopeManager, dispatcherService)
        {
            this.layerLockService = layerLockService;
            this.tileLayerManager = tileLayerManager;
            LicenseService = serviceFactory.GetService<ILicenseService>();
            // microscopeManager may be null; then nothing is subscribed and Limits always returns
            // null.
            if (microscopeManager != null)
            {
                microscopeManager.IsConnectedChanged += MicroscopeManager_IsConnectedChanged;
                microscopeManager.HfwLimitsChanged += MicroscopeManager_LimitsChanged;
                microscopeManager.DwellTimeLimitsChanged += MicroscopeManager_LimitsChanged;
            }
            // Computed once here for whatever selection exists now; null when no SEM parameters
            // with a beam type are available.
            TileLayerLimits = Limits();
        }

        protected ILicenseService LicenseService { get; }

        public TileLayerLimits TileLayerLimits { get; private set; }

        /// <summary>
        /// With no layer this is None, so the PermissionToEdit check below fails.
        /// </summary>
        public LayerPermission Permissions => TileLayer?.Permissions ?? LayerPermission.None;

        /// <summary>Whether a tile set is selected and unlocked.</summary>
        public bool EditingAvailable
        {
            get => Get<bool>();
            private set => Set(value);
        }

        public bool CanEditAcquisitionParameters
        {
            get => Get<bool>();
            private set => Set(value);
        }

        /// <summary>
        /// Validators call this before reading limits, so missing limits become a validation error
        /// instead of a null dereference.
        /// </summary>
        protected void CheckTileLayerLimitsExistence()
        {
            if (TileLayerLimits == null)
            {
                throw new ValidationException("This value cannot be validated while the microscope is not connected.");
            }
        }

        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);
            // Another beam has other HFW, dwell and voltage limits, so they are rebuilt and
            // announced.
            if (propertyName == nameof(SemAcquisitionParameters.BeamType))
            {
                UpdateLimits();
            }
        }

        /// <summary>
        /// A tile set's parameters may be edited while it is writable, unlocked and has no acquired tile.
        /// </summary>
        protected override void UpdateState()
        {
            base.UpdateState();
            EditingAvailable = TileLayer != null && !layerLockService[TileLayer.Guid].IsLocked;
            // Short-circuiting keeps TileLayer non-null here. For example, an unlocked, editable
            // layer with one acquired tile gives EditingAvailable true but
            // CanEditAcquisitionParameters false.
            CanEditAcquisitionParameters = EditingAvailable && Permissions.HasFlag(LayerPermission.PermissionToEdit) && !TileLayer.HasAcquiredTiles;
        }

        private protected override void OnSelectionChanged()
        {
            // Assigns the new limits without raising property or model notifications, unlike
            // UpdateLimits.
            TileLayerLimits = Limits();
        }

        private void MicroscopeManager_IsConnectedChanged(object sender, EventArgs e)
        {
            // BeginInvoke queues the update on the dispatcher instead of running it on the event's
            // thread.
            dispatcherService.BeginInvoke(UpdateLimits);
        }

        private void MicroscopeManager_LimitsChanged<T>(object sender, global::Plugin.SEM.Interfaces.EventArgs.LimitsChangeEventArgs<T> e)
        {
            // Limit changes for another beam are ignored; with no parameters the left side is null
            // and never equals the beam type.
            if (SemAcquisitionParameters?.BeamType == e.BeamType)
            {
                dispatcherService.BeginInvoke(UpdateLimits);
            }
        }

        private void UpdateLimits()
        {
            // The limits are replaced first, so the bindings notified next and the model handlers
            // called last both read the new value.
            TileLayerLimits = Limits();
            OnPropertyChanged(nameof(TileLayerLimits));
            OnModelChanged(nameof(TileLayerLimits));
        }

        private TileLayerLimits Limits()
        {
            var beamType = SemAcquisitionParameters?.BeamType;
            // No beam type, no microscope, no connection, or a beam the microscope lacks: any one
            // of these gives null.
            if (beamType == null || microscopeManager == null || !microscopeManager.IsConnected || !microscopeManager.AvailableBeams.Contains(beamType.Value))
            {
                return null;
            }
            var hfw = microscopeManager.GetHfwLimits(beamType.Value);
            var dwell = microscopeManager.Acquisition.GetDwellTimeLimits(beamType.Value);
            var acquisition = microscopeManager.Acquisition;
            var lineIntegration = acquisition.IsLineIntegrationSupported(beamType.Value) ? acquisition.GetLineIntegrationLimits(beamType.Value) : null;
            var scanInterlacing = acquisition.IsScanInterlacingSupported(beamType.Value) ? acquisition.GetScanInterlacingLimits(beamType.Value) : null;
            var travel = microscopeManager.Stage.TravelLimits;
            var voltages = microscopeManager.GetCurrentlyAvailableVoltages(beamType.Value);
            // Fixed ranges are 1 to 10000 for rows, columns and tiles, 1 to 256 for frames, and 0
            // to 0.8 for overlap. An unsupported line integration or scan interlacing gives the
            // range 1 to 1. OriginMin and OriginMax come from the stage's X travel, and the
            // voltage range runs from the lowest to the highest available voltage.
            return new SemTileLayerLimits
            {
                RowsMin = 1,
                RowsMax = TilesMax,
                ColumnsMin = 1,
                ColumnsMax = TilesMax,
                TilesMax = TilesMax,
                TileHfwMin = hfw.Min.ToRendarioType().ToBaseType(),
                TileHfwMax = hfw.Max.ToRendarioType().ToBaseType(),
                DwellTimeMinSeconds = dwell.Min.Seconds,
                DwellTimeMaxSeconds = dwell.Max.Seconds,
                NumberOfFramesMin = 1,
                NumberOfFramesMax = 256,
                LineIntegrationSupported = lineIntegration != null,
                LineIntegrationMin = (uint)(lineIntegration?.Min ?? 1),
                LineIntegrationMax = (uint)(lineIntegration?.Max ?? 1),
                ScanInterlacingSupported = scanInterlacing != null,
                ScanInterlacingMin = (uint)(scanInterlacing?.Min ?? 1),
                ScanInterlacingMax = (uint)(scanInterlacing?.Max ?? 1),
                OriginMin = travel.Min.X.Value,
                OriginMax = travel.Max.X.Value,
                OriginZMin = travel.Min.Z.Value,
                OriginZMax = travel.Max.Z.Value,
                OriginRMin = travel.Min.R.Value,
                OriginRMax = travel.Max.R.Value,
                OriginTiltMin = travel.Min.AT.Value,
                OriginTiltMax = travel.Max.AT.Value,
                OverlapMin = 0,
                OverlapMax = 0.8,
                HighVoltageMin = voltages.Min(),
                HighVoltageMax = voltages.Max(),
            };
        }

        protected override void OnDispose(bool disposing)
        {
            // Handlers are removed only on an explicit dispose; they match the subscriptions made
            // in the constructor.
            if (disposing && microscopeManager != null)
            {
                microscopeManager.IsConnectedChanged -= MicroscopeManager_IsConnectedChanged;
                microscopeManager.HfwLimitsChanged -= MicroscopeManager_LimitsChanged;
                microscopeManager.DwellTimeLimitsChanged -= MicroscopeManager_LimitsChanged;
            }
            base.OnDispose(disposing);
        }
    }
}
