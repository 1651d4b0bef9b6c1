/*
 * Lets the user edit the line integration and scan interlacing settings in the selected tile
 * layer's SEM acquisition parameters. UpdateState does the central work. It decides whether
 * editing is allowed from the layer, microscope connection, permissions, lock, job type and
 * license. It asks UpdateBeamSpecificProperties which of the two features the microscope and layer
 * limits support. It then enables each feature, resets it to 1 when editing is allowed but the
 * feature is unavailable, and raises notifications through OnTileLayerSet. Connection changes and
 * the model properties listed in OnModelChanged re-run it, and both value setters check values
 * against the layer limits before writing through.
 */
using System;
using Maps.Licensing.Interfaces;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Maps.LoggingService;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Helpers;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Extensions;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties
{
    public class TileSetAdvancedCommonAcquisitionSettingsViewModel : SemTilesetBase
    {
        /// <summary>
        /// Read-only alias for the microscope manager held by the base class; used for beam
        /// availability and the imaging interlacing check.
        /// </summary>
        private ISemMicroscopeManager SemMicroscopeManager { get { return microscopeManager; } }


        public TileSetAdvancedCommonAcquisitionSettingsViewModel(
            ISelectionService selectionService,
            ILayersManagerService layersManagerService,
            ISemMicroscopeManager semMicroscopeManager,
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
            ISemTileLayerManager semTileLayerManager,
            IServiceLocator serviceFactory,
            ILayerLockService layerLockService,
            IDispatcherService dispatcherService)
            : base(
            selectionService,
            layersManagerService,
            tileLayerDataCache,
            layerLockService,
            serviceFactory,
            semTileLayerManager,
            semMicroscopeManager,
            dispatcherService)
        {
            // OnModelChanged re-runs UpdateState for IsUsed and Location, the reduced-area
            // properties registered here, because the reduced area changes the effective scan size
            // checked for interlacing.
            RegisterForEventsFrom<IReducedAreaParameters>("ReducedAreaParameters");
        }

        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);

            // Connection state feeds both the editing gate and the support checks, so all flags
            // are recomputed.
            UpdateState();
        }

        protected override void UpdateState()
        {
            base.UpdateState();

            // Both features need a properly calibrated acquisition type; with no acquisition
            // parameters this is false.
            bool calibrationProperly = SemAcquisitionParameters?.AcquisitionType == AcquisitionType.ProperlyCalibrated;

            // This is the editing gate. Once tiles have been acquired, changes are allowed only
            // while the current job is a refinement.
            bool enabled = TileLayer != null
                        && MicroscopeIsConnected
                        && TileLayer.Permissions.HasFlag(LayerPermission.Metadata)
                        && !layerLockService[TileLayer.Guid].IsLocked
                        && (!TileLayer.HasAcquiredTiles || SemAcquisitionParameters.CurrentJobType == JobType.Refinement)
                        && LicenseService.GetLicense(LicenseOptionName.ExtensibilityAccessLevel).IsActivated;

            // A big snapshot resolution rules out both features, whatever the hardware supports.
            bool bigSnapshot = SemAcquisitionParameters != null &&
                AcquisitionCommonHelper.IsBigSnapshotResolution(SemAcquisitionParameters.ScanResolution);

            // This must run before the enabled flags below, because they read the Supported flags
            // it sets.
            UpdateBeamSpecificProperties(SemAcquisitionParameters?.BeamType);

            ScanInterlacingEnabled = enabled && calibrationProperly && ScanInterlacingSupported && !bigSnapshot;
            // When editing is allowed but interlacing is unavailable, the value is forced to 1
            // through the validating setter, so an unusable setting is not left in the parameters.
            if (!ScanInterlacingEnabled && enabled)
            {
                ScanInterlacing = 1;
            }

            LineIntegrationEnabled = enabled && calibrationProperly && LineIntegrationSupported && !bigSnapshot;
            if (!LineIntegrationEnabled && enabled)
            {
                LineIntegration = 1;
            }

            // A tooltip is on when the user may edit parameters but the feature is still disabled,
            // that is, when the control is off for a reason other than editing rights.
            LineIntegrationToolTipEnabled = CanEditAcquisitionParameters && !LineIntegrationEnabled;
            ScanInterlacingToolTipEnabled = CanEditAcquisitionParameters && !ScanInterlacingEnabled;

            // Runs last, so bindings read the values just set above.
            OnTileLayerSet();
        }

        /// <summary>
        /// Sets both Supported flags. They become true only when the microscope is connected, the
        /// beam type is known and among the available beams, and layer limits exist and allow the
        /// feature. Any exception is logged, and both flags fall back to false.
        /// </summary>
        private void UpdateBeamSpecificProperties(Rendario.Common.Metadata.BeamType? beamType)
        {
            bool hasSemTileLayerLimits = SemTileLayerLimits != null;
            try
            {
                if (MicroscopeIsConnected &&
                    beamType.HasValue
                    && SemMicroscopeManager.AvailableBeams.Contains(beamType.Value))
                {
                    ScanInterlacingSupported = hasSemTileLayerLimits && SemTileLayerLimits.ScanInterlacingSupported && IsScanInterlacingPossible();
                    LineIntegrationSupported = hasSemTileLayerLimits && SemTileLayerLimits.LineIntegrationSupported;
                    return;
                }

            }
            catch (Exception ex)
            {
                Log.Error(this, "Exception thrown while trying to set beam specific properties.", ex);
            }

            ScanInterlacingSupported = false;
            LineIntegrationSupported = false;
        }
        private bool IsScanInterlacingPossible()
        {
            if (!MicroscopeIsConnected)
            {
                return false;
            }

            // The effective scan size is the full resolution, scaled by the reduced-area fractions
            // when that area is used. For example, 2048x1536 with a 0.5 by 0.25 area gives
            // 1024x384, and the int cast truncates any fraction.
            Pair<int> size = Pair.Create<int>(SemAcquisitionParameters.ScanResolution.Width, SemAcquisitionParameters.ScanResolution.Height);
            if (SemAcquisitionParameters.ReducedAreaParameters.IsUsed)
            {
                size.X = (int)(size.X * SemAcquisitionParameters.ReducedAreaParameters.Location.Width);
                size.Y = (int)(size.Y * SemAcquisitionParameters.ReducedAreaParameters.Location.Height);
            }

            try
            {
                // With no dwell time, 0.0003 is passed. An exception from the microscope is logged
                // and the method returns false.
                return SemMicroscopeManager.Imaging.CanApplyScanInterlacing(size, SemAcquisitionParameters.DwellTime?.RawValue ?? 0.0003);
            }
            catch (Exception ex)
            {
                Log.Error(this, "Exception thrown while trying to access microscope", ex);
            }
            return false;
        }

        /// <summary>
        /// Notifies every bound property. LineIntegration, ScanInterlacing and Visibility are read
        /// straight from the acquisition parameters, so nothing else would announce their change
        /// when the layer or parameters change.
        /// </summary>
        private void OnTileLayerSet()
        {
            OnPropertyChanged("LineIntegration");
            OnPropertyChanged("LineIntegrationEnabled");
            OnPropertyChanged("LineIntegrationToolTipEnabled");
            OnPropertyChanged("ScanInterlacingToolTipEnabled");
            OnPropertyChanged("ScanInterlacing");
            OnPropertyChanged("ScanInterlacingEnabled");
            OnPropertyChanged("ScanInterlacingSupported");
            OnPropertyChanged("CanEditAcquisitionParameters");
            OnPropertyChanged("Visibility");
        }

        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);

            // Every group of cases re-runs UpdateState; a job type change also changes the
            // enablement for refinement.
            switch (propertyName)
            {
                case "LineIntegration":
                case "ScanInterlacing":
                case "Permissions":
                    UpdateState(); break;
                case "CurrentJobType":
                    OnPropertyChanged("Visibility");
                    UpdateState();
                    break;
                case "TileLayerLimits":
                case "ScanResolution":
                case "ReducedAreaParameters":
                case "IsUsed":
                case "Location":
                case "DwellTime":
                    UpdateState(); break;
            }
        }

        /// <summary>
        /// Stored through the base Get/Set, and written only by UpdateState.
        /// </summary>
        public bool LineIntegrationEnabled
        {
            get { return Get("LineIntegrationEnabled"); }
            set { Set(value, "LineIntegrationEnabled"); }
        }
        public uint LineIntegration
        {
            // Reads 1 when there are no acquisition parameters; in that case the setter does
            // nothing.
            get { return SemAcquisitionParameters != null ? SemAcquisitionParameters.LineIntegration : 1; }
            set
            {
                if (SemAcquisitionParameters != null)
                {
                    if (SemTileLayerLimits != null)
                    {
                        // Inclusive range check against the layer limits, skipped when no limits
                        // exist. With limits 1 to 8, a value of 8 is stored, while 9 throws
                        // ValidationException and leaves the model unchanged.
                        if (value > SemTileLayerLimits.LineIntegrationMax || value < SemTileLayerLimits.LineIntegrationMin)
                        {
                            throw new ValidationException($"Must be between {SemTileLayerLimits.LineIntegrationMin} and {SemTileLayerLimits.LineIntegrationMax}");
                        }
                    }
                    SemAcquisitionParameters.LineIntegration = value;
                    OnPropertyChanged("LineIntegration");
                }
            }
        }
        public bool ScanInterlacingEnabled
        {
            get { return Get("ScanInterlacingEnabled"); }
            set { Set(value, "ScanInterlacingEnabled"); }
        }
        public uint ScanInterlacing
        {
            // Same fallback and validation pattern as LineIntegration, using the interlacing
            // limits.
            get { return SemAcquisitionParameters != null ? SemAcquisitionParameters.ScanInterlacing : 1; }
            set
            {
                if (SemAcquisitionParameters != null)
                {
                    if (SemTileLayerLimits != null)
                    {
                        if (value > SemTileLayerLimits.ScanInterlacingMax || value < SemTileLayerLimits.ScanInterlacingMin)
                        {
                            throw new ValidationException($"Must be between {SemTileLayerLimits.ScanInterlacingMin} and {SemTileLayerLimits.ScanInterlacingMax}");
                        }
                    }
                    SemAcquisitionParameters.ScanInterlacing = value;
                    OnPropertyChanged("ScanInterlacing");
                }
            }
        }
        /// <summary>
        /// Written by UpdateBeamSpecificProperties and combined in UpdateState with the editing
        /// gate, calibration and snapshot checks.
        /// </summary>
        public bool ScanInterlacingSupported
        {
            get { return Get("ScanInterlacingSupported"); }
            set { Set(value, "ScanInterlacingSupported"); }
        }
        public bool LineIntegrationSupported
        {
            get { return Get("LineIntegrationSupported"); }
            set { Set(value, "LineIntegrationSupported"); }
        }

        /// <summary>
        /// The panel is shown only while acquisition parameters exist. It is re-notified from
        /// OnTileLayerSet and on CurrentJobType changes.
        /// </summary>
        public bool Visibility
        {
            get { return SemAcquisitionParameters != null; }
        }

        public bool LineIntegrationToolTipEnabled
        {
            get { return Get("LineIntegrationToolTipEnabled"); }
            set { Set(value, "LineIntegrationToolTipEnabled"); }
        }

        /// <summary>
        /// Written by UpdateState after ScanInterlacingEnabled is decided, so it reflects the final
        /// enabled state.
        /// </summary>
        public bool ScanInterlacingToolTipEnabled
        {
            get { return Get("ScanInterlacingToolTipEnabled"); }
            set { Set(value, "ScanInterlacingToolTipEnabled"); }

        }
    }
}
