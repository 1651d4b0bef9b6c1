/*
 * Edits the dimensions of a tile grid: columns, rows, tile HFW, total HFW, pixel size and scan
 * resolution. Setters check the new value against TileLayerLimits, throw ValidationException when
 * it is out of range, and otherwise resize TileLayer, bracketing ResizeWithMask with
 * SuspendTileUpdates. Three mutually exclusive lock flags, stored in the layout service, decide
 * which quantity is held fixed while another is edited. OnModelChanged routes model property names
 * to refreshes of the resolution list and to change notifications. The resolution list comes from
 * the connected microscope, or from a fixed default list when no beam is available, and is
 * narrowed by every external tile-set validation. EvaluateResolution then drives the warning and
 * visibility flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using AutoFunctionLibrarySem;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Helpers;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;
using Maps.Common.Extensions;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Maps.Plugins.ViewModels;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Licensing.Interfaces;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Common.TilingMath;
using Maps.Plugin.SEM.API;
using Maps.Plugin.SEM.API.Injectables;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSet
{
    public class TileSetDimensionsViewModel : Rendario.Applications.Perseus.Plugin.SEM.Manager.TilesetBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// Holds the three lock flags; the lock properties read and write it directly, so the lock
        /// state lives in the service and not in this view model.
        /// </summary>
        readonly ILayoutService layoutService;
        readonly IServiceLocator serviceFactory;
        readonly IDialogService dialogService;
        readonly ISemMicroscopeManager semMicroscopeManager;
        readonly ILicenseService licenseService;
        private readonly IApplicationService applicationService;

        /// <summary>
        /// Written only by EvaluateResolution; it picks the warning dialog text, the candidate
        /// filter in ScanResolutionWarningClicked and the message returned by AllParamsOk.
        /// </summary>
        ResolutionProblem resolutionProblem;
        /// <summary>
        /// Backing field for ScanResolution. OnCurrentLayerSet assigns it directly, so reloading
        /// from the acquisition parameters does not push the value back into TileLayer.
        /// </summary>
        ScanResolution scanResolution;

        #region Constructor

        //constructor
        public TileSetDimensionsViewModel(ISelectionService selectionService, ILayersManagerService layersManagerService, ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, ILayerLockService layerLockService, IServiceLocator serviceFactory, ITileLayerManager tileLayerManager, ISemMicroscopeManager semMicroscopeManager, IDispatcherService dispatcherService)
            : base(selectionService, layersManagerService, tileLayerDataCache, layerLockService, serviceFactory, tileLayerManager, semMicroscopeManager, dispatcherService)
        {
            this.serviceFactory = serviceFactory;
            this.semMicroscopeManager = semMicroscopeManager;
            // The warning command is enabled only while CanEditAcquisitionParameters is true;
            // UpdateState raises RaiseCanExecuteChanged so the binding picks up changes.
            ScanResolutionWarningCommand = new MapsCommand(_ =>
            {
                ScanResolutionWarningClicked();
            }, _ => CanEditAcquisitionParameters, nameof(ScanResolutionWarningCommand), false);

            this.dialogService = serviceFactory.GetService<IDialogService>();
            layoutService = serviceFactory.GetService<ILayoutService>();
            licenseService = serviceFactory.GetService<ILicenseService>();
            applicationService = serviceFactory.GetService<IApplicationService>();

            RegisterForEventsFrom<IReducedAreaParameters>("ReducedAreaParameters");

            RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");
            // The view model listens to its own PropertyChanged so that a change of
            // CanEditAcquisitionParameters re-runs resolution filtering.
            PropertyChanged += TilesetBase_PropertyChanged;
            // Starts with an empty collection, so AvailableResolutions can wrap it before the
            // first UpdateAvailableResolutions.
            Resolutions = new System.Collections.ObjectModel.Collection<ScanResolution>();

            // The external validation service is shared through SemApi.Current, so requests for
            // every layer arrive here; the handler filters them by guid.
            SemApi.Current.ExternalTileSetValidationService.ValidationRequested += ExternalTileSetValidationService_ValidationRequested;
        }

        private void ExternalTileSetValidationService_ValidationRequested(object sender, Guid e)
        {
            // Requests carry a layer guid. Only a request for the current layer re-runs filtering,
            // since the validations filter resolutions per layer guid.
            if (TileLayer is null || e != TileLayer.Guid)
            {
                return;
            }

            UpdateScanResolution();
        }

        private void TilesetBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(CanEditAcquisitionParameters))
            {
                UpdateScanResolution();
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Routes model property names to refresh work. Pixel-size changes re-check the current
        /// resolution; limit and energy-level changes rebuild the list and re-evaluate it; scan
        /// resolution, tile HFW, acquisition type and parameter changes reload the whole editor
        /// through OnCurrentLayerSet.
        /// </summary>
        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);

            if (propertyName == "TilePixelHeight")
            {
                UpdateScanResolution();
            }
            else if (propertyName == "ScanResolution" || propertyName == "TileHfw")
            {
                OnCurrentLayerSet();
            }
            else if(propertyName == "TilePixelWidth")
            {
                UpdateScanResolution();
            }
            else if (propertyName == "TileLayerLimits" || propertyName == "NumberOfEnergyLevels" || propertyName == "NumberOfUsedEnergyLevels")
            {
                UpdateAvailableResolutions();
                EvaluateResolution();
            }
            else if (propertyName == "Permissions")
            {
                UpdateState();
            }
            else if (propertyName == "AcquisitionType" || propertyName == "SemAcquisitionParameters")
            {
                OnCurrentLayerSet();
                UpdateState();
                OnPropertyChanged(nameof(ReducedAreaVisible));
            }
            else if(propertyName == "TileLayer")
            {
                // A new tile layer changes what ScanResolutionFromUser is judged against, so bound
                // controls are told to query errors again.
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(ScanResolutionFromUser)));
            }
            else if (propertyName == "Columns" || propertyName == "IsUsed" || propertyName == "Rows")
            {
                // Reduced area is switched off only when rows and columns are both above 1; a
                // single row or single column keeps it as it is.
                if(TileLayer is not null && TileLayer.Rows > 1 && TileLayer.Columns > 1) // Disables Reduced Area acquisition when the tileset is > 1
                {
                    SemAcquisitionParameters.ReducedAreaParameters.IsUsed = false;
                }
                OnPropertyChanged(nameof(ReducedAreaVisible));
                OnPropertyChanged(nameof(CanEditTilesCount));
                OnPropertyChanged(nameof(Rows));
                OnPropertyChanged(nameof(Columns));
            }
            else if(propertyName == "TotalHfw")
            {
                OnPropertyChanged(nameof(TotalHfw));
            }
        }

        /// <summary>
        /// Rebuilds the list, then keeps the current resolution when it is missing. With acquired
        /// tiles it is added back into Resolutions so it stays selectable; otherwise the first
        /// entry is chosen. FirstOrDefault on an empty list yields the type's default. The
        /// ScanResolution setter changes nothing when TileLayer is null or the size is the same.
        /// </summary>
        void UpdateScanResolution()
        {
            UpdateAvailableResolutions();

            if (!AvailableResolutions.Contains(ScanResolution))
            {
                // Reads TileLayer without a null check, so this path needs a current layer.
                if (TileLayer.HasAcquiredTiles)
                {
                    Resolutions.Add(ScanResolution);
                }
                else
                {
                    ScanResolution = AvailableResolutions.FirstOrDefault();
                }  
            }
        }

        /// <summary>
        /// Re-raises the edit-permission flags after the base refresh; the HFW flags are only
        /// raised when acquisition parameters exist.
        /// </summary>
        protected override void UpdateState()
        {
            base.UpdateState();

            if (SemAcquisitionParameters != null)
            {
                OnPropertyChanged(nameof(CanEditTileHFW));
                OnPropertyChanged(nameof(CanEditTotalHFW));
            }
            OnPropertyChanged(nameof(CanEditDimensions));
            OnPropertyChanged(nameof(CanEditTilesCount));
            ScanResolutionWarningCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reloads every bound dimension from the current layer. IsEditable is raised first so the
        /// view can hide the editor when TileLayer is null; without a layer nothing else is
        /// touched.
        /// </summary>
        protected void OnCurrentLayerSet()
        {
            UpdateAvailableResolutions();

            OnPropertyChanged(nameof(IsEditable));

            if (IsEditable)
            {
                // Assigns the field rather than the property: the setter would call
                // TileLayer.SetScanResolution and write the same value back into the layer.
                scanResolution = SemAcquisitionParameters.ScanResolution;
                EvaluateResolution();
                OnPropertyChanged(nameof(TileHfw));
                OnPropertyChanged(nameof(TotalHfw));
                OnPropertyChanged(nameof(Columns));
                OnPropertyChanged(nameof(Rows));
                OnPropertyChanged(nameof(PixelSize));
                OnPropertyChanged(nameof(ScanResolution));
                OnPropertyChanged(nameof(ScanResolutionFromUser));
                OnPropertyChanged(nameof(CanEditDimensions));
                OnPropertyChanged(nameof(CanEditTilesCount));
            }
        }
        #endregion

        #region Reduced Area
        /// <summary>
        /// Visible exactly when reduced area is in use; false when no acquisition parameters are
        /// loaded.
        /// </summary>
        public bool ReducedAreaVisible
        {
            get
            {
                if(SemAcquisitionParameters != null)
                {
                    return SemAcquisitionParameters.ReducedAreaParameters.IsUsed;
                }

                return false;
            }
        }
        #endregion
        #region Editor Properties

        public bool IsEditable => TileLayer != null;

        /// <summary>
        /// Without a layer it reports 1, a neutral count for callers that multiply or divide by it.
        /// </summary>
        public uint Columns
        {
            get
            {
                if (TileLayer != null)
                {
                    return TileLayer.Columns;
                }
                return 1;
            }
            set
            {
                if (TileLayer != null)
                {
                    // Runs before TileLayerLimits is read. The per-axis range is checked here, and
                    // the total tile count inside SetColumns.
                    CheckTileLayerLimitsExistence();
                    if (value > TileLayerLimits.ColumnsMax || value < TileLayerLimits.ColumnsMin)
                    {
                        throw new ValidationException(
                            $"Must be between {TileLayerLimits.ColumnsMin} and {TileLayerLimits.ColumnsMax}.{Environment.NewLine}Maximum tile count is {TileLayerLimits.TilesMax:n0}.");
                    }
                    SetColumns(value, TotalHFWLocked);
                    // Columns can change the total width in both branches, so TotalHfw is
                    // re-announced.
                    OnPropertyChanged("TotalHfw");
                }
            }
        }

        /// <summary>
        /// When total HFW is locked, keeps the total width and height of the grid and derives a new
        /// tile size and row count from the new column count. Otherwise only the column count
        /// changes and the tile size stays, so the total width changes.
        /// </summary>
        private void SetColumns(uint newColumns, bool totalHfwLocked)
        {
            if (newColumns == TileLayer.Columns)
            {
                return;
            }

            CheckTileLayerLimitsExistence();
            // The product check uses Rows, which is the current row count. In the locked branch,
            // rows are recomputed afterwards, and the final tile count is checked again.
            if (newColumns == 0 || newColumns * Rows > TileLayerLimits.TilesMax)
            {
                throw new ValidationException(
                    $"This value would result in too many tiles. The limit is {TileLayerLimits.TilesMax:n0}");
            }

            if (totalHfwLocked)
            {
                // Current total width from the old column count; it is the quantity held fixed.
                Length totalHfw = StagePositioning.GetTotalSize(TileLayer.Columns,
                    TileLayer.TileHfw.ToRendarioType(),
                    new Percentage(TileLayer.HorizontalOverlap * 100));
                Length tileHfw = StagePositioning.GetTileSize(newColumns, totalHfw,
                    new Percentage(TileLayer.HorizontalOverlap * 100));
                TestTileHfw(tileHfw, true);

                // Tile vertical field width follows the pixel aspect: with a 100 µm tile HFW and
                // 1024×768 pixels, VFW is 100 × 768 / 1024 = 75 µm. The current VFW gives the
                // total height to keep; the new VFW gives the rows needed to cover it.
                Length currentTileVfw = TileLayer.TileHfw.ToRendarioType() * TileLayer.TilePixelHeight / TileLayer.TilePixelWidth;
                Length tileVfw = tileHfw * TileLayer.TilePixelHeight / TileLayer.TilePixelWidth;
                Length totalHeight = StagePositioning.GetTotalSize(TileLayer.Rows,
                    currentTileVfw,
                    new Percentage(TileLayer.VerticalOverlap * 100));

                uint rows = StagePositioning.GetTileCount(tileVfw, totalHeight,
                    new Percentage(TileLayer.VerticalOverlap * 100));
                if (newColumns * rows > TileLayerLimits.TilesMax)
                {
                    throw new ValidationException(
                        $"This value would result in too many tiles. The limit is {TileLayerLimits.TilesMax:n0}");
                }

                // The flag is cleared in finally, so it does not stay set when ResizeWithMask or
                // the HFW assignment throws.
                try
                {
                    TileLayer.SuspendTileUpdates = true;
                    TileLayer.ResizeWithMask(newColumns, rows);

                    TileLayer.TileHfw = tileHfw.ToBaseType().ToPluginType();
                }
                finally
                {
                    TileLayer.SuspendTileUpdates = false;
                }
            }
            else
            {
                TileLayer.Columns = newColumns;//resize triggers mask update and resize.
            }
            TileLayer.TryRefreshGridMask();
            // The locked branch can change the row count, so Rows is re-announced.
            OnPropertyChanged("Rows");
        }

        public uint Rows
        {
            get
            {
                if (TileLayer != null)
                {
                    return TileLayer.Rows;
                }
                return 1;
            }
            set
            {
                if (TileLayer != null)
                {
                    CheckTileLayerLimitsExistence();
                    if (value > TileLayerLimits.RowsMax || value < TileLayerLimits.RowsMin)
                    {
                        throw new ValidationException(
                            $"Must be between {TileLayerLimits.RowsMin} and {TileLayerLimits.RowsMax}.{Environment.NewLine}Maximum tile count is {TileLayerLimits.TilesMax:n0}.");
                    }
                    SetRows(value, TotalHFWLocked);
                    OnPropertyChanged("TotalHfw");
                }
            }
        }

        /// <summary>
        /// Resizes to the current column count by the new row count; the tile HFW is not changed,
        /// so the total height follows the row count.
        /// </summary>
        public void SetRows(uint newRows, bool totalHfwLocked)
        {
            if (newRows == TileLayer.Rows)
            {
                return;
            }

            CheckTileLayerLimitsExistence();
            // Zero rows is rejected here as well as through RowsMin, and the product with the
            // current Columns must stay within TilesMax.
            if (newRows == 0 || newRows * Columns > TileLayerLimits.TilesMax)
            {
                throw new ValidationException(
                    $"This value would result in too many tiles.  The limit is {TileLayerLimits.TilesMax:n0}");
            }

            try
            {
                TileLayer.SuspendTileUpdates = true;
                TileLayer.ResizeWithMask(Columns, newRows);
            }
            finally
            {
                TileLayer.SuspendTileUpdates = false;
            }
            TileLayer.TryRefreshGridMask();
            OnPropertyChanged("Columns");
        }

        /// <summary>
        /// Set to true as a side effect each time TileHfw is read with a layer present.
        /// </summary>
        public bool TileHfwViewOK
        {
            get { return Get(); }
            set { Set(value); }
        }

        /// <summary>
        /// Returns null without a layer. The setter ignores null and does nothing without a layer,
        /// so such writes are silently dropped.
        /// </summary>
        public Length TileHfw
        {
            get
            {
                if (TileLayer != null)
                {
                    TileHfwViewOK = true;
                    return TileLayer.TileHfw.ToRendarioType();
                }
                return null;
            }
            set
            {
                if (TileLayer != null && value != null)
                {
                    SetTileHfw(value, TotalHFWLocked);
                    OnPropertyChanged("TotalHfw");
                }
            }
        }

        /// <summary>
        /// The equality test comes first, so re-setting the current value skips validation. With
        /// total HFW locked, the grid is resized so the total width and height stay; otherwise only
        /// the tile size changes and the total grows or shrinks with it.
        /// </summary>
        public void SetTileHfw(Length newTileHfw, bool totalHfwLocked)
        {
            if (TileLayer.TileHfw.ToRendarioType() == newTileHfw)
            {
                return;
            }

            if (newTileHfw == null || newTileHfw.Equals(Length.Zero))
            {
                throw new ValidationException("Tile HFW must be greater than zero.");
            }

            TestTileHfw(newTileHfw, true);

            // Halving the tile HFW here roughly doubles the column count needed to span the same
            // width, and the row count too, since VFW scales with HFW.
            if (totalHfwLocked)
            {
                Length currentTileVfw = TileLayer.TileHfw.ToRendarioType() * TileLayer.TilePixelHeight / TileLayer.TilePixelWidth;
                Length totalHeight = StagePositioning.GetTotalSize(TileLayer.Rows,
                    currentTileVfw,
                    new Percentage(TileLayer.VerticalOverlap * 100));

                Length totalWidth = StagePositioning.GetTotalSize(TileLayer.Columns,
                    TileLayer.TileHfw.ToRendarioType(),
                    new Percentage(TileLayer.HorizontalOverlap * 100));

                // Horizontal overlap is converted here with ToRendarioType, while every other call
                // site builds a Percentage from overlap times 100.
                uint columns = StagePositioning.GetTileCount(newTileHfw, totalWidth,
                    TileLayer.HorizontalOverlap.ToRendarioType());

                uint rows = StagePositioning.GetTileCount(
                    newTileHfw * TileLayer.TilePixelHeight / TileLayer.TilePixelWidth, totalHeight,
                    new Percentage(TileLayer.VerticalOverlap * 100));

                CheckTileLayerLimitsExistence();
                // Checks the combined count only; the per-axis ColumnsMax and RowsMax limits are
                // not tested on this path.
                if (rows * columns > TileLayerLimits.TilesMax)
                {
                    throw new ValidationException(
                        $"This value would result in too many tiles. The limit is {TileLayerLimits.TilesMax:n0}");
                }

                try
                {
                    TileLayer.SuspendTileUpdates = true;
                    TileLayer.ResizeWithMask(columns, rows);

                    TileLayer.TileHfw = newTileHfw.ToBaseType().ToPluginType();
                }
                finally
                {
                    TileLayer.SuspendTileUpdates = false;
                }
            }
            else
            {
                TileLayer.TileHfw = newTileHfw.ToBaseType().ToPluginType();
            }
            TileLayer.TryRefreshGridMask();
        }

        /// <summary>
        /// Derived, not stored: columns, tile HFW and horizontal overlap. The overlap is multiplied
        /// by 100 before being wrapped as a Percentage, so 0.1 becomes 10.
        /// </summary>
        public Length TotalHfw
        {
            get
            {
                if (TileLayer != null)
                {
                    return StagePositioning.GetTotalSize(TileLayer.Columns,
                        TileLayer.TileHfw.ToRendarioType(),
                        new Percentage(TileLayer.HorizontalOverlap * 100));
                }
                return null;
            }
            set
            {
                if (TileLayer != null && value != null)
                {
                    SetTotalHfw(value);
                    OnPropertyChanged("TileHfw");
                }
            }
        }

        /// <summary>
        /// Compares against the computed TotalHfw. With tile HFW locked the tile size stays and the
        /// grid count changes; in any other lock state, including TilesXYLocked or no lock, the
        /// column count stays and the tile size is recomputed.
        /// </summary>
        private void SetTotalHfw(Length newTotalHfw)
        {
            if (newTotalHfw == TotalHfw)
            {
                return;
            }

            if (newTotalHfw == null || newTotalHfw.Equals(Length.Zero))
            {
                throw new ValidationException("Total HFW must be greater than zero.");
            }

            if (TileHFWLocked)
            {
                TestTotalHfw(newTotalHfw, true);

                uint columns = StagePositioning.GetTileCount(TileLayer.TileHfw.ToRendarioType(), newTotalHfw,
                    new Percentage(TileLayer.HorizontalOverlap * 100));

                // Rows scale in proportion to columns and are rounded up: a 4×3 grid going to 6
                // columns gives 6 / 4 × 3 = 4.5, so 5 rows.
                uint rows = (uint)Math.Ceiling((double)columns / TileLayer.Columns * TileLayer.Rows);

                CheckTileLayerLimitsExistence();
                if (columns * rows > TileLayerLimits.TilesMax)
                {
                    throw new ValidationException(string.Format(
                        $"This value would result in too many tiles. The limit is {TileLayerLimits.TilesMax:n0}"));
                }

                try
                {
                    TileLayer.SuspendTileUpdates = true;
                    TileLayer.ResizeWithMask(columns, rows);
                }
                finally
                {
                    TileLayer.SuspendTileUpdates = false;
                }
            }
            else
            {
                // Guards the division inside GetTileSize, which spreads the new total width over
                // the existing columns.
                if (TileLayer.Columns == 0)
                {
                    throw new ValidationException("Columns must be greater than zero.");
                }
                Length tileHfw = StagePositioning.GetTileSize(TileLayer.Columns, newTotalHfw,
                    new Percentage(TileLayer.HorizontalOverlap * 100));
                TestTileHfw(tileHfw, true);
                TileLayer.TileHfw = tileHfw.ToBaseType().ToPluginType(); //FOV may have changed

            }
            TileLayer.TryRefreshGridMask();
        }

        /// <summary>
        /// The range is inclusive at both ends. Without limits the value counts as invalid: false
        /// is returned, or an exception is thrown when asked for.
        /// </summary>
        bool TestTileHfw(Length value, bool throwException = false)
        {
            if (TileLayerLimits == null)
            {
                if (throwException)
                {
                    throw new ValidationException("This value cannot be validated.");
                }
                return false;
            }

            bool valid = value <= TileLayerLimits.TileHfwMax.ToRendarioType() &&
                         value >= TileLayerLimits.TileHfwMin.ToRendarioType();

            if (!valid && throwException)
            {
                throw new ValidationException(
                    $"This value would result in unsupported Tile HFW, which must be between {TileLayerLimits.TileHfwMin.ToRendarioType().ToString("0.####")} and {TileLayerLimits.TileHfwMax.ToRendarioType().ToString("0.####")}");
            }
            return valid;
        }

        /// <summary>
        /// Unlike the Test methods this always throws on failure and otherwise returns true. The
        /// allowed range is the tile HFW range divided by the pixel width: 1 µm to 1000 µm with
        /// 1000 pixels gives 1 nm to 1 µm.
        /// </summary>
        bool ValidatePixelSize(Length value)
        {
            if (TileLayerLimits == null)
            {
                throw new ValidationException("This value cannot be validated.");
            }

            if (!(value <= TileLayerLimits.TileHfwMax.ToRendarioType()/TileLayer.TilePixelWidth &&
                  value >= TileLayerLimits.TileHfwMin.ToRendarioType() / TileLayer.TilePixelWidth))
            {
                throw new ValidationException(
                    $"This value would result in unsupported pixel size, which must be between {(TileLayerLimits.TileHfwMin / TileLayer.TilePixelWidth).ToRendarioType().ToString("0.####")} and {(TileLayerLimits.TileHfwMax / TileLayer.TilePixelWidth).ToRendarioType().ToString("0.####")}");
            }

            return true;
        }

        /// <summary>
        /// Uses the computed TotalHfwMin and TotalHfwMax, so the range depends on the current grid
        /// shape and tile HFW.
        /// </summary>
        bool TestTotalHfw(Length value, bool throwException = false)
        {
            if (TotalHfwMax == null || TotalHfwMin == null)
            {
                if (throwException)
                {
                    throw new ValidationException("This value cannot be validated.");
                }
                return false;
            }

            bool valid = value <= TotalHfwMax && value >= TotalHfwMin;

            if (!valid && throwException)
            {
                throw new ValidationException(
                    $"This value would result in invalid Total HFW, which must be between {TotalHfwMin.ToString("0.####")} and {TotalHfwMax.ToString("0.####")}.{Environment.NewLine}Maximum tile count is {TileLayerLimits.TilesMax:n0}.");
            }
            return valid;
        }
        #endregion

        #region Layout

        /// <summary>
        /// The three locks exclude each other: setting one to true clears the other two. Clearing
        /// one never cascades, which is also why the nested setter calls end after one level.
        /// </summary>
        public bool TilesXYLocked
        {
            get { return layoutService.TilesXYLocked; }
            set
            {
                layoutService.TilesXYLocked = value;
                OnPropertyChanged("TilesXYLocked");

                //uncheck other locks
                if (value)
                {
                    TileHFWLocked = false;
                    TotalHFWLocked = false;
                }
            }
        }

        public bool TileHFWLocked
        {
            get { return layoutService.TileHFWLocked; }
            set
            {
                layoutService.TileHFWLocked = value;
                OnPropertyChanged("TileHFWLocked");
                OnPropertyChanged("CanEditTileHFW");

                //uncheck other locks
                if (value)
                {
                    TilesXYLocked = false;
                    TotalHFWLocked = false;
                }
            }
        }

        /// <summary>
        /// A locked tile HFW is read-only in the editor, and any HFW edit also needs
        /// CanEditDimensions.
        /// </summary>
        public bool CanEditTileHFW
        {
            get { return !TileHFWLocked && CanEditDimensions; }
        }

        public bool TotalHFWLocked
        {
            get { return layoutService.TotalHFWLocked; }
            set
            {
                layoutService.TotalHFWLocked = value;
                OnPropertyChanged("TotalHFWLocked");
                OnPropertyChanged("CanEditTotalHFW");

                //uncheck other locks
                if (value)
                {
                    TilesXYLocked = false;
                    TileHFWLocked = false;
                }
            }
        }

        public bool CanEditTotalHFW
        {
            get { return !TotalHFWLocked && CanEditDimensions; }
        }

        #endregion

        #region Computed properties

        /// <summary>
        /// Minimum tile HFW times the minimum column count; overlap is not subtracted.
        /// </summary>
        public Length TotalHfwMin
        {
            get
            {
                if (TileLayerLimits == null)
                {
                    return null;
                }
                return TileLayerLimits.TileHfwMin.ToRendarioType() * TileLayerLimits.ColumnsMin;

            }
        }

        /// <summary>
        /// The column count is the largest that fits TilesMax while keeping the current
        /// rows-to-columns ratio: TilesMax 100 with a 1×4 grid gives floor(sqrt(100 / 0.25)) = 20
        /// columns, with 5 rows implied. Uses the current tile HFW and reads TileLayer without a
        /// null check.
        /// </summary>
        public Length TotalHfwMax
        {
            get
            {
                if (TileLayerLimits == null)
                {
                    return null;
                }

                return StagePositioning.GetTotalSize(
                    (uint)Math.Floor(Math.Sqrt(TileLayerLimits.TilesMax / ((double)Rows / Columns))),
                    TileLayer.TileHfw.ToRendarioType(),
                    new Percentage(TileLayer.HorizontalOverlap * 100.0));
            }
        }

        /// <summary>
        /// Tile HFW over pixel width: 100 µm over 1000 pixels is 0.1 µm. The setter validates, then
        /// goes through TileHfw, so the active lock decides how the grid adapts.
        /// </summary>
        public Length PixelSize
        {
            get
            {
                if (TileLayer != null)
                {
                    return TileLayer.TileHfw.ToRendarioType() / TileLayer.TilePixelWidth;
                }
                return null;
            }
            set
            {
                if (ValidatePixelSize(value))
                {
                    TileHfw = value * TileLayer.TilePixelWidth;
                }
            }
        }

        /// <summary>
        /// Needs acquisition editing rights and the Dimension permission flag on the layer.
        /// TileLayer is dereferenced, so this needs a current layer.
        /// </summary>
        public bool CanEditDimensions
        {
            get
            {
                return CanEditAcquisitionParameters && TileLayer.Permissions.HasFlag(LayerPermission.Dimension);
            }
        }

        public bool CanEditTilesCount
        {
            get
            {
                return CanEditDimensions;
            }
        }

        /// <summary>
        /// Kept in step with scanResolution by EvaluateResolution. Exactly one of the read-only and
        /// editable presentations is visible at a time, chosen by ResolutionOk.
        /// </summary>
        public ScanResolution ReadOnlyScanResolution
        {
            get { return Get(); }
            set { Set(value); }
        }

        public bool ReadOnlyScanResolutionIsVisible
        {
            get { return Get(); }
            set { Set(value); }
        }

        public bool ScanResolutionIsVisible
        {
            get { return Get(); }
            set { Set(value); }
        }

        public IMapsCommand ScanResolutionWarningCommand { get; }

        /// <summary>
        /// Asks before changing anything. On Yes it queries the microscope directly and picks the
        /// candidate whose width is closest to the layer's pixel width; height is ignored. Ties
        /// keep the earlier entry because the test is strict. For 3000 wide and candidates 2048 and
        /// 4096, the differences are 952 and 1096, so 2048 wins.
        /// </summary>
        void ScanResolutionWarningClicked()
        {
            string message;
            if (resolutionProblem == ResolutionProblem.NotSupportedByMicroscope)
            {
                message =
                    $"The current scan resolution, {TileLayer.TilePixelWidth}x{TileLayer.TilePixelHeight}, is not available on this microscope.  Would you like to resolve to the nearest resolution?";
            }
            else
            {
                message =
                    $"The current scan resolution, {TileLayer.TilePixelWidth}x{TileLayer.TilePixelHeight}, is not supported for multi-image acquisitions.  Would you like to resolve to the nearest resolution?";
            }

            if (dialogService.ShowMessage("Unsupported Scan Resolution", message, ButtonPreset.YesNo, DialogIcon.Warning) == Result.Yes)
            {
                ScanResolution scanResolution = new ScanResolution(TileLayer.TilePixelWidth, TileLayer.TilePixelHeight);
                // A 0×0 value marks that no candidate has been taken yet.
                ScanResolution closestFit = new ScanResolution(0, 0);
                BeamType beamType = SemAcquisitionParameters.BeamType;
                foreach (ScanResolution sr in semMicroscopeManager.Acquisition.GetAvailableResolutions(beamType, SemAcquisitionParameters.MeaSettings.NumberOfUsedEnergyLevels > 1))
                {
                    // For a microscope mismatch every candidate is allowed; for a multi-image
                    // mismatch only sizes that are not big snapshots are allowed.
                    if (resolutionProblem == ResolutionProblem.NotSupportedByMicroscope || (resolutionProblem == ResolutionProblem.NotSupportedByMultiImage && !sr.IsBigSnapshot()))
                    {
                        if (closestFit.Width != 0 && closestFit.Height != 0)
                        {
                            if (Math.Abs(closestFit.Width - scanResolution.Width) > Math.Abs(sr.Width - scanResolution.Width))
                            {
                                closestFit = sr;
                            }
                        }
                        else
                        {
                            closestFit = sr;
                        }
                    }
                }

                // If no candidate was accepted, the 0x0 placeholder is not applied.
                if (closestFit.Width != 0 && closestFit.Height != 0)
                {
                    SetScanResolution(closestFit);
                }
            }
        }

        public bool ScanResolutionWarningVisible
        {
            get
            {
                return Get();
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// The setter does nothing without a layer or when width and height already match, so
        /// re-selecting the same size causes no layer update.
        /// </summary>
        public ScanResolution ScanResolution
        {
            get
            {
                return scanResolution;
            }
            set
            {
                if (TileLayer != null)
                {
                    if (scanResolution.Width != value.Width || scanResolution.Height != value.Height)
                    {
                        SetScanResolution(value);
                        if (HasErrors)
                        {
                            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(ScanResolutionFromUser)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same value as ScanResolution under a separate name; error notifications are keyed on
        /// this name.
        /// </summary>
        public ScanResolution ScanResolutionFromUser
        {
            get
            {
                return ScanResolution;
            }
            set
            {
                ScanResolution = value;
            }
        }

        /// <summary>
        /// The field is set before EvaluateResolution, so the new size is the one checked, and it
        /// may be swapped for the matching list instance. The layer is updated afterwards, and
        /// PixelSize is re-announced because the pixel width may have changed.
        /// </summary>
        private void SetScanResolution(ScanResolution value)
        {
            scanResolution = value;
            EvaluateResolution();
            TileLayer.SetScanResolution(value.Width, value.Height);
            OnPropertyChanged("ScanResolution");
            OnPropertyChanged(nameof(ScanResolutionFromUser));
            OnPropertyChanged("PixelSize");
        }

        /// <summary>
        /// A new read-only wrapper on each read, over the live collection, so later in-place edits
        /// to Resolutions show through it.
        /// </summary>
        public ReadOnlyCollection<ScanResolution> AvailableResolutions
        {
            get
            {
                return new ReadOnlyCollection<ScanResolution>(Resolutions);
            }
        }

        Collection<ScanResolution> Resolutions
        {
            get { return Get(); }
            set { Set(value); }
        }

        public bool ResolutionOk
        {
            get { return Get(); }
            set { Set(value); }
        }

        /// <summary>
        /// Does nothing without acquisition parameters. When the microscope is connected and offers
        /// the beam, the list is fetched, narrowed and synced in place; otherwise it is replaced by
        /// a fixed default list and the change is always announced.
        /// </summary>
        private void UpdateAvailableResolutions()
        {
            if (SemAcquisitionParameters != null)
            {
                BeamType beamType = SemAcquisitionParameters.BeamType;
                if (semMicroscopeManager != null && semMicroscopeManager.IsConnected && semMicroscopeManager.AvailableBeams.Contains(beamType))
                {
                    var newAvailableResolutionList = semMicroscopeManager.Acquisition.GetAvailableResolutions(beamType, SemAcquisitionParameters.MeaSettings.NumberOfUsedEnergyLevels > 1).ToList();
                    // Multi-tile grids drop resolutions wider than 16384 unless the lower-cased
                    // model name contains one of three listed substrings; single tiles keep the
                    // full list.
                    if (TileLayer.Rows > 1 || TileLayer.Columns > 1)
                    {
                        if (!semMicroscopeManager.MicroscopeModel.ToLower().Contains("teneo") &&
                            !microscopeManager.MicroscopeModel.ToLower().Contains("volumescope") &&
                            !semMicroscopeManager.MicroscopeModel.ToLower().Contains("apreo"))
                        {
                            newAvailableResolutionList.RemoveAll((s) => s.Width > 16384);
                        }
                    }

                    // Validations run one after another, each receiving the previous result, with
                    // sizes converted to System.Drawing.Size and back.
                    foreach (var validation in SemApi.Current.ExternalTileSetValidationService.Validations)
                    {
                        newAvailableResolutionList = 
                            validation.FilterScanResolutionsIfNeeded(
                                TileLayer.Guid, newAvailableResolutionList.Select(scanResolution => new System.Drawing.Size(scanResolution.Width, scanResolution.Height)).ToList()).Select(size => new ScanResolution(size.Width, size.Height)).ToList();
                    }

                    // Syncing in place keeps the order and instances of surviving entries. Only a
                    // real difference raises AvailableResolutions. Except also drops duplicates.
                    var resolutionsRemoved = Resolutions.Except(newAvailableResolutionList).ToList();

                    foreach (var removedResolution in resolutionsRemoved)
                    {
                        Resolutions.Remove(removedResolution);
                    }

                    var newResolutions = newAvailableResolutionList.Except(Resolutions).ToList();
                    foreach (var newResolution in newResolutions)
                    {
                        Resolutions.Add(newResolution);
                    }

                    if (newResolutions.Any() || resolutionsRemoved.Any())
                    {
                        OnPropertyChanged("AvailableResolutions");
                    }
                }
                else
                {
                    // Currently BeamType is not available in microscope manager.  That happens
                    // when microscope is disconnected.  Use a default resolution list while
                    // still allowing user to choose other resolutions.
                    Resolutions = new System.Collections.ObjectModel.Collection<ScanResolution>
                    {
                        new ScanResolution(512, 442),
                        new ScanResolution(768, 512),
                        new ScanResolution(1024, 884),
                        new ScanResolution(1536, 1024),
                        new ScanResolution(2048, 1768),
                        new ScanResolution(3072, 2048),
                        new ScanResolution(4096, 3536),
                        new ScanResolution(6144, 4096),
                        new ScanResolution(1024, 1024),
                        new ScanResolution(2048, 2048),
                        new ScanResolution(3072, 3072),
                        new ScanResolution(4096, 4096),
                        new ScanResolution(6144, 6144),
                        new ScanResolution(8192, 8192),
                        new ScanResolution(10240, 10240),
                        new ScanResolution(12288, 12288),
                        new ScanResolution(16384, 16384),
                        new ScanResolution(24576, 24576),
                        new ScanResolution(32768, 32768),
                        new ScanResolution(40960, 40960),
                        new ScanResolution(65536, 65536)
                    };
                    OnPropertyChanged("AvailableResolutions");
                }
            }
        }


        /// <summary>
        /// Checks the scan resolution set in the TileLayer against the available microscope resolutions.
        /// 
        /// If it matches one of the available resolutions, that matching resolution is assigned
        /// back to the ScanResolution and stored in the acquisition parameters.
        /// 
        /// Else the resolution is marked as not supported and the warning is shown.
        /// </summary>
        public void EvaluateResolution()
        {
            // Matches on width and height, then takes the list's own instance. Only a supported
            // value is written back to the acquisition parameters; an unsupported one leaves them
            // unchanged. The warning stays hidden once the layer has acquired tiles.
            if (TileLayer != null)
            {                
                bool resolutionOk = true;
                bool isResolutionSupported = false;

                if (AvailableResolutions is not null)
                {
                    foreach (ScanResolution res in AvailableResolutions)
                    {
                        if (res.Width == scanResolution.Width && res.Height == scanResolution.Height)
                        {
                            scanResolution = res;
                            isResolutionSupported = true;
                            break;
                        }
                    }
                }

                ResolutionOk = isResolutionSupported && resolutionOk;

                if (!isResolutionSupported)
                {
                    resolutionProblem = ResolutionProblem.NotSupportedByMicroscope;
                }
                else if (!resolutionOk)
                {
                    resolutionProblem = ResolutionProblem.NotSupportedByMultiImage;
                }
                else
                {
                    resolutionProblem = ResolutionProblem.None;

                    SemAcquisitionParameters.ScanResolution = scanResolution;
                }

                // Show/hide the warning icon next to the Resolution dropdown
                ScanResolutionWarningVisible = !ResolutionOk && !TileLayer.HasAcquiredTiles;
                ReadOnlyScanResolution = scanResolution;
                ScanResolutionIsVisible = ResolutionOk;
                ReadOnlyScanResolutionIsVisible = !ResolutionOk;
            }
        }

        /// <summary>
        /// None means the size is usable. The other two values choose between the microscope and
        /// multi-image wording in the dialog and in AllParamsOk.
        /// </summary>
        enum ResolutionProblem
        {
            None,
            NotSupportedByMicroscope,
            NotSupportedByMultiImage
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Returns ResolutionOk and puts a message in the out parameter only when it is false;
        /// otherwise the parameter is an empty string.
        /// </summary>
        public bool AllParamsOk(out string platformVmParamsInErr)
        {
            platformVmParamsInErr = string.Empty;
            if (!ResolutionOk)
            {
                if (resolutionProblem == ResolutionProblem.NotSupportedByMicroscope)
                {
                    platformVmParamsInErr = "Resolution is not valid";
                }
                else
                {
                    platformVmParamsInErr = "Resolution is not supported for multi-image acquisitions.";
                }
            }
            return ResolutionOk;
        }

        #endregion

        #region INotifyDataErrorInfo

        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            // It is assumed here that validation error does not cause ScanResolutionFromUser
            // property change. Otherwise GetErrors will be called in a loop infinitely as other
            // method HasErrors has subscribed to ErrorsChanged event too.
            return new List<string>();
        }

        /// <summary>
        /// Asks only about ScanResolutionFromUser, the one property this view model reports errors
        /// for.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return GetErrors(nameof(ScanResolutionFromUser)).OfType<string>().Any();
            }
        }

        /// <summary>
        /// Raised for ScanResolutionFromUser when the tile layer changes, and after a scan
        /// resolution change while HasErrors is true.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion
    }
}
