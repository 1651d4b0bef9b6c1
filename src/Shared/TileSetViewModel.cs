/*
 * Presents one SEM tile layer to the view: its editable name, tile counts, elapsed and remaining
 * acquisition time, and the disk space needed for acquisition and processing. The base class
 * supplies the current TileLayer and acquisition parameters and reports changes through
 * OnModelChanged and UpdateState, which fan out to the update methods here. Disk estimates pass
 * through a 500 ms one-shot timer, then the dispatcher, then a cancellable background task, so a
 * burst of changes yields one estimate. Events from the job time estimator, grid detection and the
 * external SEM API services feed the same updates and are unsubscribed in OnDispose.
 */
using Rendario.Applications.Perseus.Base;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.Interfaces.Extensions;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Rendario.Applications.Perseus.Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.Processing.Extensions;
using Maps.Common;
using Maps.Common.Extensions;
using Maps.Common.PerseusBase;
using Maps.Common.Services;
using Maps.Licensing.Interfaces;
using Maps.LoggingService;
using Maps.Plugin.SEM.API;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.JobControl;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Timer = System.Timers.Timer;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared
{
    public class TileSetViewModel : TilesetBase
    {
        private readonly ILayoutService layoutService;
        private readonly IServiceLocator serviceFactory;
        private readonly ILayersManagerService layersManager;
        private readonly IAcquisitionJobDirector jobDirector;
        private readonly ISemProjectHelper projectHelper;
        private readonly ISemTileLayerManager semTileLayerManager;
        private readonly Timer updateDiskSpaceDebounceTimer;

        private readonly IJobControlTimeEstimationContainerService jobEstimationService;
        /// <summary>
        /// Token source for the disk estimate now running; it is replaced under cancelLock on every
        /// new estimate, and it is disposed and set to null on dispose.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private object cancelLock = new object();

        public TileSetViewModel(ISelectionService selectionService,
                                ILayersManagerService layersManagerService,
                                ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
                                ILayerLockService layerLockService,
                                IServiceLocator serviceFactory,
                                ISemTileLayerManager tileLayerManager,
                                ISemProjectHelper projectHelper,
                                ISemMicroscopeManager microscopeManager,
                                IDispatcherService dispatcherService)
            : base(selectionService,
                   layersManagerService,
                   tileLayerDataCache,
                   layerLockService,
                   serviceFactory,
                   tileLayerManager,
                   microscopeManager,
                   dispatcherService)
        {
            // The job director and time estimator come from the global MapsServices locator, not
            // from the injected serviceFactory.
            jobDirector = MapsServices.GetService<IAcquisitionJobDirector>();
            jobEstimationService = MapsServices.GetService<IJobControlTimeEstimationContainerService>();
            jobEstimationService.JobTimeRemainingChanged += JobEstimationService_JobTimeRemainingChanged;

            this.serviceFactory = serviceFactory;

            layersManager = layersManagerService;

            this.projectHelper = projectHelper;

            semTileLayerManager = tileLayerManager;

            // Starts from an all-zero estimate, so AcquisitionSpaceNeeded can be read before the
            // first estimate completes.
            DiskSpaceNeeded = new DiskSpaceInfo(0, 0, 0);

            layoutService = serviceFactory.GetService<ILayoutService>();

            // If none of the three layout quantities is locked, the tile counts in X and Y are
            // locked; any lock that is already set is left alone.
            if (!layoutService.TileHFWLocked && !layoutService.TilesXYLocked && !layoutService.TotalHFWLocked)
            {
                layoutService.TilesXYLocked = true;
            }

            var gridSelector = serviceFactory.GetService<IGridDetectionService>();
            gridSelector.GridTileLayersChanged += GridSelector_GridTileLayersChanged;
            // The grid mask view model gets the same grid detection service whose change event
            // triggers UpdateState.
            GridMaskSelectionVm = new GridMaskViewModel(gridSelector, layersManagerService);

            // AutoReset false makes the timer fire once per Start; UpdateDiskSpaceDebounced stops
            // and restarts it, so the estimate runs 500 ms after the last change in a burst.
            this.updateDiskSpaceDebounceTimer = new Timer
            {
                Interval = 500,
                AutoReset = false
            };
            this.updateDiskSpaceDebounceTimer.Elapsed += updateDiskSpaceDebounceTimer_Elapsed;

            // These handlers are removed in OnDispose, as are the job estimation and grid
            // detection subscriptions above.
            SemApi.Current.ExternalDiskSpaceEstimationService.DiskSpaceEstimationChanged += ExternalDiskSpaceEstimationService_DiskSpaceEstimationChanged;
            SemApi.Current.ExternalAcquisitionInfoService.ExternalAcquisitionInfoChanged += ExternalAcquisitionInfoService_ExternalAcquisitionInfoChanged;
        }

        private void GridSelector_GridTileLayersChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void ExternalAcquisitionInfoService_ExternalAcquisitionInfoChanged(object sender, EventArgs e)
        {
            // External acquisitions add images to TotalTiles, so a change there recounts the
            // tiles.
            UpdateTileCount();
        }

        private void ExternalDiskSpaceEstimationService_DiskSpaceEstimationChanged(object sender, EventArgs e)
        {
            UpdateDiskSpaceNeeded();
        }

        private void JobEstimationService_JobTimeRemainingChanged(object sender, JobTimeRemainingEventArgs e)
        {
            // The event carries a job Guid; the estimate is taken only when that Guid belongs to a
            // tile layer acquisition job that includes this TileLayer.
            if (TileLayer != null &&
                jobDirector.IsLayerInJob<SemTilelayerAcquisitionJobParameters>(TileLayer.Guid, true, true, job => job.Guid == e.JobGuid))
            {
                EstimatedAcquisitionTime = e.RemainingTime;
            }
        }

        /// <summary>
        /// Uses the remaining time of the layer's acquisition job if there is one. Otherwise it
        /// uses zero when every tile is already acquired, and null for no estimate; a null
        /// TileLayer also gives null.
        /// </summary>
        private void InitializeAcquisitionRemainingTime()
        {
            if (TileLayer is not null)
            {
                var job = jobDirector.GetJobFromLayer<SemTilelayerAcquisitionJobParameters>(TileLayer.Guid, true, true, null);

                if (job is not null)
                {
                    EstimatedAcquisitionTime = jobEstimationService.GetJobRemainingTime(job.Guid);
                    return;
                }

                if (TileLayer.AllTilesAreAcquired)
                {
                    EstimatedAcquisitionTime = TimeSpan.Zero;
                    return;
                }
            }

            EstimatedAcquisitionTime = null;
        }

        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);

            // A new TileLayer refreshes elapsed time, remaining time and disk space. Data size,
            // energy level and reduced area changes only re-estimate disk space, and a plane count
            // change reruns UpdateState.
            switch (propertyName)
            {
                case nameof(TileLayer):
                    OnPropertyChanged(nameof(ElapsedAcquisitionTime));
                    InitializeAcquisitionRemainingTime();
                    UpdateDiskSpaceDebounced();
                    break;

                case "DataSizeParameterChanged":
                case "NumberOfEnergyLevels":
                case "ReducedAreaParameters":
                    UpdateDiskSpaceDebounced();
                    break;

                case "NumberOfPlanes":
                    UpdateState();
                    break;

                case nameof(ElapsedAcquisitionTime):
                    // ElapsedAcquisitionTime is computed from TileLayer, so a model change of that
                    // name only needs to be passed on to the view.
                    OnPropertyChanged(nameof(ElapsedAcquisitionTime));
                    break;
            }
        }

        protected override void UpdateState()
        {
            base.UpdateState();

            // IsEditable is just whether a TileLayer is present; without one nothing below runs,
            // and the previous counts and space values stay as they were.
            IsEditable = TileLayer != null;

            if (IsEditable)
            {
                // The grid mask list is rebuilt later on the dispatcher; the lambda reads
                // TileLayer and the parameters when it runs, not at this point.
                dispatcherService.BeginInvoke(() => GridMaskSelectionVm.UpdateGridMaskList(TileLayer, SemAcquisitionParameters, CanEditAcquisitionParameters));
                UpdateCanEditDisplayName();
                UpdateTileCount();
                OnPropertyChanged(nameof(DisplayName));
                UpdateDiskSpaceDebounced();
                UpdateProcessingSpaceNeeded();
            }
        }

        private void UpdateCanEditDisplayName()
        {
            CanEditDisplayName = CanRenameTileLayer();
        }

        /// <summary>
        /// The license check comes first: without the tile grid management option nothing can be
        /// renamed. A user tileset may be renamed while it has no acquired tiles, and a Maps
        /// tileset only when its permissions include both CanRename and Visible. A locked layer is
        /// refused in either case; for example, a Maps tileset with CanRename but not Visible gives
        /// false.
        /// </summary>
        protected virtual bool CanRenameTileLayer()
        {
            var license = LicenseService.GetLicense(Maps.Licensing.Interfaces.LicenseOptionName.TileGridManagement);

            if (!license.IsActivated)
            {
                return false;
            }

            var hasRenamePermission = TileLayer.Permissions.HasFlag(LayerPermission.CanRename) && TileLayer.Permissions.HasFlag(LayerPermission.Visible);
            var canEditUserTilesets = !SemAcquisitionParameters.IsMapsTileset && !TileLayer.HasAcquiredTiles;

            var isTileLayerLocked = layerLockService[TileLayer.Guid].IsLocked;
            return (canEditUserTilesets || (SemAcquisitionParameters.IsMapsTileset && hasRenamePermission)) && !isTileLayerLocked;
        }

        public bool IsEditable
        {
            get { return Get(); }
            set { Set(value); }
        }

        public string DisplayName
        {
            get { return TileLayer?.DisplayName; }
            set
            {
                // Null or unchanged names are ignored. Otherwise the rename waits up to 0.5 s for
                // an exclusive layer lock, which is released when the using block ends.
                if (TileLayer != null && value != null && !value.Equals(DisplayName))
                {
                    using (layerLockService[TileLayer.Guid].WaitForExclusiveLock(TimeSpan.FromSeconds(0.5)))
                    {
                        TileLayer.DisplayName = value;
                        OnPropertyChanged(nameof(DisplayName));
                    }
                }
            }
        }

        public bool CanEditDisplayName
        {
            get { return Get(); }
            set { Set(value); }
        }

        public int TilesToAcquire
        {
            get { return Get(); }
            set { Set(value); }
        }

        public int TilesAcquired
        {
            get { return Get(); }
            set { Set(value); }
        }

        public int TotalTiles
        {
            get { return Get(); }
            set { Set(value); }
        }

        /// <summary>
        /// Read straight from the layer, so the view sees a new value only when OnModelChanged
        /// raises a TileLayer or ElapsedAcquisitionTime notification.
        /// </summary>
        public TimeSpan? ElapsedAcquisitionTime => TileLayer?.ElapsedAcquisitionTime;

        public TimeSpan? EstimatedAcquisitionTime
        {
            get { return Get(); }
            set { Set(value); }
        }

        private void UpdateTileCount()
        {
            if (TileLayer != null && SemAcquisitionParameters != null)
            {
                // A tile counts as valid if it is acquired, in progress or queued.
                var validTiles = 0;
                foreach (var tile in TileLayer.Tiles)
                {
                    if (tile.Acquired || tile.InProgress || tile.Queued)
                    {
                        validTiles++;
                    }
                }

                // In normal acquisition each valid tile is multiplied by the focus planes when
                // focus stacking is on, else by the used energy levels, with 0 treated as 1.
                // Example: 10 valid tiles, 3 energy levels and 12 acquired give TotalTiles 30 and
                // TilesToAcquire 18.
                if (SemAcquisitionParameters.CurrentJobType != JobType.Interpolation)
                {
                    TilesAcquired = TileLayer.CountAcquiredTiles();

                    if (SemAcquisitionParameters.IsFocusStackEnabled)
                    {
                        TotalTiles = validTiles * SemAcquisitionParameters.FocusSettings.FocusStackingData.NumberOfPlanes;
                    }
                    else
                    {
                        var numberOfEnergyLevels = SemAcquisitionParameters.MeaSettings.NumberOfUsedEnergyLevels;
                        TotalTiles = validTiles * (numberOfEnergyLevels == 0 ? 1 : numberOfEnergyLevels);
                    }
                    TilesToAcquire = TotalTiles - TilesAcquired;
                }
                else if (projectHelper.SemProjectSettings != null && SemAcquisitionParameters.IsSelectedForAcquisition)
                {
                    // In interpolation, the planes already present count as acquired, and each
                    // remaining slice adds one image per valid tile and energy level (at least 1);
                    // a null slice count adds nothing. Example: 4 valid tiles, 2 planes, 0 energy
                    // levels and 5 slices give 8 acquired, 28 total and 20 to acquire.
                    TilesAcquired = validTiles * TileLayer.PlaneInfos.Count;
                    TotalTiles = TilesAcquired + validTiles * Math.Max(1, SemAcquisitionParameters.MeaSettings.NumberOfUsedEnergyLevels) * projectHelper.SemProjectSettings.VsJobSettings.NumberOfSlicesToPerform.GetValueOrDefault();
                    TilesToAcquire = TotalTiles - TilesAcquired;
                }
                else
                {
                    TotalTiles = 0;
                    TilesAcquired = 0;
                    TilesToAcquire = 0;
                }

                // External images are added to TotalTiles only after TilesToAcquire is computed,
                // so they change neither TilesToAcquire nor TilesAcquired.
                TotalTiles += GetExternalImagesCount();
            }
            else
            {
                TotalTiles = 0;
                TilesAcquired = 0;
                TilesToAcquire = 0;
            }
        }

        public DiskSpaceInfo DiskSpaceNeeded
        {
            get { return Get(); }
            set
            {
                // The derived AcquisitionSpaceNeeded is announced only when Set returns true.
                if (Set(value))
                {
                    OnPropertyChanged(nameof(AcquisitionSpaceNeeded));
                }
            }
        }

        /// <summary>
        /// Space for acquisition alone is the estimate's SpaceNeeded less the processing share.
        /// Example: 900 needed with 200 for processing gives 700.
        /// </summary>
        public long AcquisitionSpaceNeeded => DiskSpaceNeeded.SpaceNeeded - ProcessingSpaceNeeded;


        public long ProcessingSpaceNeeded
        {
            get { return Get(); }
            set
            {
                if (Set(value))
                {
                    OnPropertyChanged(nameof(AcquisitionSpaceNeeded));
                }
            }
        }

        /// <summary>
        /// This is async void, so no exception can reach the caller and errors are caught inside.
        /// It runs from the debounce timer through the dispatcher and from the external estimation
        /// event.
        /// </summary>
        private async void UpdateDiskSpaceNeeded()
        {
            // TileLayer is copied to a local so the estimate keeps working on the same layer if
            // the property changes during the await.
            var tileLayer = TileLayer;
            if (tileLayer != null)
            {
                var applicationService = serviceFactory.GetService<IApplicationService>();
                var availableSpace = applicationService.GetAvailableDiskSpace();
                try
                {
                    // Cancels any estimate still running from an earlier call before taking a
                    // token from the fresh source, so a superseded run can end with
                    // OperationCanceledException, which is swallowed below.
                    CancelDiskEstimation();
                    var token = cancellationTokenSource.Token;

                    var dataSize = await Task.Run(() => tileLayerManager.EstimateDataSizeAsync(tileLayer, token));
                    // Needed space is the total estimate less what is already acquired; for
                    // example, a total of 100 with 30 acquired gives 70. The available space read
                    // before the estimate is stored alongside it.
                    DiskSpaceNeeded = new DiskSpaceInfo(dataSize.Total - dataSize.Acquired, availableSpace, dataSize.Total);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    // Other failures are logged and DiskSpaceNeeded keeps its previous value.
                    Log.Error(this, "Error occured during tile set space estimation.", e);
                }
            }
            else
            {
                DiskSpaceNeeded = new DiskSpaceInfo(0, 0, 0);
            }
        }

        private void updateDiskSpaceDebounceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // With no SynchronizingObject set, Elapsed is raised on a thread pool thread, so the
            // update is moved to the dispatcher before it touches bound properties.
            dispatcherService.BeginInvoke(UpdateDiskSpaceNeeded);
        }

        private void UpdateDiskSpaceDebounced()
        {
            // Stop then Start restarts the 500 ms wait, so only the last call in a burst leads to
            // an estimate.
            this.updateDiskSpaceDebounceTimer?.Stop();
            this.updateDiskSpaceDebounceTimer?.Start();
        }

        private void CancelDiskEstimation()
        {
            // Cancel, dispose and replace run together under cancelLock, so concurrent calls swap
            // in their new sources one at a time.
            lock (cancelLock)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                cancellationTokenSource = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Sums the images each external acquisition info from the SEM API will acquire for this
        /// TileLayer; the sum is 0 when there are none.
        /// </summary>
        private int GetExternalImagesCount()
        {
            int count = 0;
            foreach (var externalInfo in SemApi.Current.ExternalAcquisitionInfoService.GetExternalAcqusitionInfos())
            {
                count += externalInfo.NumberOfImagesToAcquire(TileLayer);
            }

            return count;
        }

        private void UpdateProcessingSpaceNeeded()
        {
            // Without a TileLayer the previous processing value is kept.
            if (TileLayer != null)
            {
                ProcessingSpaceNeeded = semTileLayerManager.ComputeSpaceNeededForProcessingService(TileLayer);
            }
        }

        /// <summary>
        /// Tests whether a tile, shrunk by half the overlap on each side, has any corner within
        /// radius of the layer origin. Distances are taken in millimeters, so radius must be in
        /// millimeters too. Only corners are tested, so a tile whose edge crosses the circle but
        /// whose corners all lie outside gives false.
        /// </summary>
        private static bool IsTileInsideCircle(ITile tile, ITileLayer TileLayer, double radius, Rendario.Types.RectangleLength rectTile)
        {
            Rendario.Types.PointLength center = TileLayer.Origin.ToBaseType().ToPointLength();

            // Overlap is a fraction of the tile size: with a width of 2 mm and HorizontalOverlap
            // 0.2, the inset is 0.2 mm on each side.
            Rendario.Types.Length horizontalOverlap = TileLayer.HorizontalOverlap / 2 * rectTile.Width;
            Rendario.Types.Length verticalOverlap = TileLayer.VerticalOverlap / 2 * rectTile.Height;

            // Y decreases from Top, so the corners run top-left, top-right, bottom-right,
            // bottom-left.
            Rendario.Types.PointLength[] tileVertices = new Rendario.Types.PointLength[]
            {
                new Rendario.Types.PointLength(rectTile.Left + horizontalOverlap, rectTile.Top - verticalOverlap),
                new Rendario.Types.PointLength(rectTile.Right - horizontalOverlap, rectTile.Top - verticalOverlap),
                new Rendario.Types.PointLength(rectTile.Right - horizontalOverlap, rectTile.Top - rectTile.Height + verticalOverlap),
                new Rendario.Types.PointLength(rectTile.Left + horizontalOverlap, rectTile.Top - rectTile.Height + verticalOverlap),
            };

            foreach (var tileVertex in tileVertices)
            {
                double dx = Math.Pow((center.X - tileVertex.X).GetValue(Rendario.Types.LinearUnit.Millimeters), 2);
                double dy = Math.Pow((center.Y - tileVertex.Y).GetValue(Rendario.Types.LinearUnit.Millimeters), 2);
                // Squared distances are compared, so no square root is needed; the first corner
                // inside returns true.
                if (dx + dy <= radius * radius)
                {
                    return true;
                }
            }

            return false;
        }

        public GridMaskViewModel GridMaskSelectionVm { get; private set; }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            if (disposing)
            {
                SemApi.Current.ExternalDiskSpaceEstimationService.DiskSpaceEstimationChanged -= ExternalDiskSpaceEstimationService_DiskSpaceEstimationChanged;
                SemApi.Current.ExternalAcquisitionInfoService.ExternalAcquisitionInfoChanged -= ExternalAcquisitionInfoService_ExternalAcquisitionInfoChanged;
                jobEstimationService.JobTimeRemainingChanged -= JobEstimationService_JobTimeRemainingChanged;
                serviceFactory.GetService<IGridDetectionService>().GridTileLayersChanged -= GridSelector_GridTileLayersChanged;
                // The token source is disposed and set to null; CancelDiskEstimation dereferences
                // it, so no estimate may start after disposal.
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }
        }
    }
}
