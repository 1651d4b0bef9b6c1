/*
 * Builds the right-click menu state and actions for the SEM viewer: one-off snapshots at a clicked
 * position, preview grabs of a tile layer's corners, edges, selected tiles or reduced area, and
 * splitting one tile into a sub-tile layer. The constructor subscribes to selection, lock,
 * microscope, job-director and layer events, and each event queues UpdateState on the dispatcher.
 * UpdateState recomputes the visibility and enabled flags, refreshes command CanExecute and
 * rebuilds the list of preset HFWs the microscope accepts. Each action builds acquisition
 * parameters from the preview settings and the layer's cached parameters, turns them into job
 * parameters and preempts the job director. Failures are logged and shown in an error dialog.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    using Rendario.Applications.Perseus.Base.Types;
    using Rendario.Applications.Perseus.Plugin.SEM.MEA;
    using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;
    using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs.JobsParameters;
    using Rendario.Applications.Perseus.Plugin.SEM.Manager;
    using Maps.Common.Extensions;
    using Maps.Common.PerseusBase;
    using Maps.LoggingService;
    using Maps.Plugin.SEM.API;
    using Maps.Plugins.Interfaces;
    using Maps.Plugins.Interfaces.Services;
    using Maps.Plugins.Interfaces.Services.DialogService;
    using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
    using Maps.Plugins.Services.Layers.DataCache;
    using Maps.Plugins.ViewModels;
    using global::Plugin.SEM.Interfaces;
    using global::Plugin.SEM.Interfaces.DataStructures;
    using global::Plugin.SEM.Interfaces.Enums;
    using global::Plugin.SEM.Model.Project;
    using Popups;
    using System;
    using System.Linq;

    public class ViewerContextMenuViewModel : ViewModelBase
    {
        /// <summary>
        /// Carries the viewer position of a mouse click as a "X;Y" string command parameter.
        /// ToString writes that form and Parse reads it back.
        /// </summary>
        public class SnapshotCommandParameters
        {
            public Position MouseClickLocation { get; set; }

            public string ToString()
            {
                return String.Format("{0};{1}", this.MouseClickLocation.X, this.MouseClickLocation.Y);
            }

            /// <summary>
            /// Returns null for a null string or when either coordinate is not a valid number,
            /// because the FormatException is caught and dropped. If the string has fewer than two
            /// parts, or an empty part, it still returns an instance but leaves MouseClickLocation
            /// unset. For example "12.5;-3" gives the position (12.5, -3). Extra parts after the
            /// second are ignored. Both ToString and double.Parse use the current culture.
            /// </summary>
            public static SnapshotCommandParameters Parse(string value)
            {
                SnapshotCommandParameters result;
                if (value == null)
                {
                    result = null;
                }
                else
                {
                    try
                    {
                        var parsed = new SnapshotCommandParameters();
                        var parameters = value.Split(';');
                        if (parameters.Length >= 2 && !string.IsNullOrEmpty(parameters[0]) && !string.IsNullOrEmpty(parameters[1]))
                        {
                            parsed.MouseClickLocation = 
                                new Position(double.Parse(parameters[0]), double.Parse(parameters[1]));
                        }

                        return parsed;
                    }
                    catch (FormatException)
                    {
                    }
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Kept so that SubTile and the error handlers can resolve services on demand, in addition
        /// to the services resolved once in the constructor.
        /// </summary>
        private readonly IServiceLocator serviceFactory;

        private readonly ISemMicroscopeManager microscopeManager;

        private readonly ISelectionService selectionService;

        private readonly IDispatcherService dispatcherService;

        private readonly ISystemLockService systemLockService;

        private readonly IAcquisitionJobDirector jobDirector;

        /// <summary>
        /// Decides through CanServe whether a tile layer is a SEM layer. That check gates the
        /// preview menu items and SubTile, and the same manager is passed on when sub-tiles are
        /// created.
        /// </summary>
        private readonly ITileLayerManager semTileLayerManager;

        /// <summary>
        /// Holds the acquisition parameters per tile layer. Previews read a layer's HFW, tile-00
        /// centre, MEA settings and job type from here, and SubTile copies these parameters to the
        /// new layer.
        /// </summary>
        private readonly ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache;

        private readonly IApplicationService applicationService;

        private readonly ISemSettingsService settingsService;

        /// <summary>
        /// Fixed list of snapshot field widths offered in the menu, from 2 to 1000 micrometres.
        /// UpdateAvailableHfws filters it against the microscope's limits.
        /// </summary>
        private SnapshotHereOptionViewModel[] presetHfws;
        
        /// <summary>
        /// The presets that fit the current HFW limits. UpdateAvailableHfws replaces it with a new
        /// list instead of changing it in place.
        /// </summary>
        private System.Collections.Generic.List<SnapshotHereOptionViewModel> snapshotAvailableHfws = new System.Collections.Generic.List<SnapshotHereOptionViewModel>();

        private bool snapshotHereWithHfwEnabled;

        private bool snapshotHereSingleItemEnabled;

        private bool previewTilesVisible;

        private bool previewEdgesVisible;

        private bool previewCornersVisible;

        private bool snapshotHereVisible;

        private bool subTileEnabled;

        private bool snapshotWithHFWEnabled;

        private bool previewRAVisible;

        /// <summary>
        /// Resolves the shared services, then wires every state-changing event to
        /// EventHandlerUpdateState so that the menu follows the connection, lock, job, selection
        /// and layer state. SnapshotWithHFWEnabled starts equal to SnapshotHereWithHfwEnabled, but
        /// the UpdateState call at the end overwrites it with the system-ready state. That final
        /// call also sets the initial visibility flags and command states.
        /// </summary>
        public ViewerContextMenuViewModel(IServiceLocator serviceFactory, ISemMicroscopeManager microscopeManager, IPluginDescriptor pluginDescriptor, ITileLayerManager semTileLayerManager, ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, JobFactory jobsFactory, ISemSettingsService settingsService)
        {
            this.settingsService = settingsService;
            this.serviceFactory = serviceFactory;
            this.microscopeManager = microscopeManager;
            this.semTileLayerManager = semTileLayerManager;
            this.tileLayerDataCache = tileLayerDataCache;
            this.selectionService = serviceFactory.GetService<ISelectionService>();
            this.dispatcherService = serviceFactory.GetService<IDispatcherService>();
            this.systemLockService = serviceFactory.GetService<ISystemLockService>();
            this.jobDirector = serviceFactory.GetService<IAcquisitionJobDirector>();
            ILayersManagerService layersService = serviceFactory.GetService<ILayersManagerService>();
            this.applicationService = serviceFactory.GetService<IApplicationService>();

            this.selectionService.CurrentLayerChanged += this.EventHandlerUpdateState;
            this.selectionService.SelectedTilesChanged += this.EventHandlerUpdateState;
            this.systemLockService.IsLockedChanged += this.EventHandlerUpdateState;
            this.microscopeManager.IsConnectedChanged += this.EventHandlerUpdateState;
            this.microscopeManager.HfwLimitsChanged += this.EventHandlerUpdateState;
            this.microscopeManager.CurrentBeamTypeChanged += this.EventHandlerUpdateState;
            this.jobDirector.StateChanged += this.EventHandlerUpdateState;
            layersService.TileLayerReset += this.EventHandlerUpdateState;
            layersService.TileLayerPlaneReset += this.EventHandlerUpdateState;

            // Each option receives this view model, so a chosen width can be routed back to the
            // snapshot logic.
            presetHfws = new[]
            {
                new SnapshotHereOptionViewModel(Length.FromMicrometers(2), this),
                new SnapshotHereOptionViewModel(Length.FromMicrometers(10), this),
                new SnapshotHereOptionViewModel(Length.FromMicrometers(50), this),
                new SnapshotHereOptionViewModel(Length.FromMicrometers(100), this),
                new SnapshotHereOptionViewModel(Length.FromMicrometers(200), this),
                new SnapshotHereOptionViewModel(Length.FromMicrometers(500), this),
                new SnapshotHereOptionViewModel(Length.FromMicrometers(1000), this),
            };
            
            SnapshotHereWithHfwEnabled = microscopeManager.SnapshotHereWithHfwSupported;

            SnapshotWithHFWEnabled = SnapshotHereWithHfwEnabled;

            SnapshotHereSingleItemEnabled = true;

            this.PreviewEdgesCommand = new MapsCommand((_) => this.PreviewEdges(), this.CanPreview, "PreviewEdgesCommand",false);
            this.PreviewCornersCommand = new MapsCommand((_) => this.PreviewCorners(), this.CanPreview, "PreviewCornersCommand", false);

   
            // The command parameter is the "X;Y" string that SnapshotCommandParameters.Parse
            // expects.
            this.SnapshotHereCommand = new MapsCommand((param) => this.SnapshotHere((string)param), this.IsSystemReady, "SnapshotHereCommand", false);


            // The command parameter is a string holding the subdivision count. UInt32.Parse throws
            // when it is not a non-negative integer.
            this.SubTileCommand = new MapsCommand((param) => this.SubTile(UInt32.Parse((string)param)), () => this.SubTileEnabled, "SubTileCommand", false);

            this.PreviewRACommand = new MapsCommand((_) => this.PreviewTile(), "PreviewRACommand", false);

            // Besides the usual preview conditions, this command needs at least one selected tile,
            // because CreatePreviewTileJob builds its tile list from the selection.
            this.PreviewTilesCommand = new MapsCommand(_ => this.PreviewTile(),
                () => CanPreview() && selectionService.SelectedTiles.Count >= 1, "PreviewTilesCommand", false);
            this.UpdateState();
        }


        /// <summary>
        /// Hands the recomputation to the dispatcher, so the property and command updates run there
        /// and not on the thread that raised the event.
        /// </summary>
        private void EventHandlerUpdateState(object sender, EventArgs e)
        {
            this.dispatcherService.BeginInvoke(this.UpdateState);
        }

        /// <summary>
        /// Recomputes all menu flags from the current service state, then raises CanExecuteChanged
        /// so that bound controls query the commands again. The preview visibility flags are only
        /// updated while a tile layer is current, so with any other layer they keep their last
        /// values. SnapshotHereVisible is always true.
        /// </summary>
        private void UpdateState()
        {
            bool systemReady = microscopeManager.IsConnected
                               && !systemLockService.IsLocked
                               && jobDirector.State == JobState.Idle
                               && this.applicationService.CurrentProject != null;
            bool isTileLayer = this.selectionService.CurrentLayer is ITileLayer;
            bool tileSelected = this.selectionService.SelectedTiles.Count == 1;

            ITileLayer tileLayer = this.selectionService.CurrentLayer as ITileLayer;

            this.SnapshotWithHFWEnabled = systemReady;


            this.SnapshotHereCommand.RaiseCanExecuteChanged();
            this.PreviewCornersCommand.RaiseCanExecuteChanged();
            this.PreviewEdgesCommand.RaiseCanExecuteChanged();
            this.PreviewTilesCommand.RaiseCanExecuteChanged();

            this.SnapshotHereVisible = true;

            // Corners and edges need more than one queued tile; a plain tile preview needs at
            // least one. Reduced-area layers show only the reduced-area preview, and the other
            // previews are hidden for them. Every preview flag also requires that the job director
            // would accept a PreviewTilesJobParameters job for this layer and that the layer is a
            // SEM layer.
            if (tileLayer != null)
            {
                int numOfTiles = tileLayer.Tiles.Count(x => x.Queued);
                SemAcquisitionParameters tilesetParameters =  this.tileLayerDataCache.GetParameters(tileLayer);

                bool isReducedAreaTileLayer = this.semTileLayerManager.CanServe(tileLayer) && tilesetParameters != null && tilesetParameters.ReducedAreaParameters.IsUsed;

                var tileJobParameters = new PreviewTilesJobParameters(tileLayer.Guid);
                this.PreviewCornersVisible = !isReducedAreaTileLayer && this.jobDirector.CanQueueJob(tileJobParameters) && numOfTiles > 1 && this.IsSemLayer;
                this.PreviewEdgesVisible = !isReducedAreaTileLayer && this.jobDirector.CanQueueJob(tileJobParameters) && numOfTiles > 1 && this.IsSemLayer;
                this.PreviewTilesVisible = !isReducedAreaTileLayer && this.jobDirector.CanQueueJob(tileJobParameters) && numOfTiles > 0 && this.IsSemLayer;
                this.PreviewRAVisible = isReducedAreaTileLayer && this.jobDirector.CanQueueJob(tileJobParameters) && this.IsSemLayer;
            }


            // Sub-tiling needs exactly one selected tile on a tile layer that the SEM tile manager
            // serves. The same single-tile rule is checked again inside SubTile.
            this.SubTileEnabled = isTileLayer && tileSelected && this.semTileLayerManager != null && this.semTileLayerManager.CanServe(tileLayer);
            this.SubTileCommand.RaiseCanExecuteChanged();
            this.UpdateAvailableHfws();
        }

        private bool IsSemLayer => this.semTileLayerManager.CanServe(this.selectionService.CurrentLayer as ITileLayer);

        /// <summary>
        /// True only while the microscope is connected, the system is not locked, no job is running
        /// and a project is open. UpdateState computes the same four conditions inline.
        /// </summary>
        private bool IsSystemReady() => this.microscopeManager.IsConnected
                      && !systemLockService.IsLocked
                      && jobDirector.State == JobState.Idle
                      && this.applicationService.CurrentProject != null;

        private bool CanPreview()
        {
            bool isTileLayer = this.selectionService.CurrentLayer is ITileLayer;

            return IsSystemReady() && isTileLayer;
        }

        /// <summary>
        /// Keeps only the presets whose width lies within the HFW limits for the current beam type,
        /// bounds included. For example, with limits of 5 to 600 µm the list becomes 10, 50, 100,
        /// 200 and 500 µm. While the microscope is disconnected the previous list is kept, and no
        /// change notification is raised.
        /// </summary>
        private void UpdateAvailableHfws()
        {
            if (microscopeManager.IsConnected)
            {
                Limits<Length> limits = this.microscopeManager
                    .GetHfwLimits(this.microscopeManager.CurrentBeamType).ToBaseType();

                this.snapshotAvailableHfws = new System.Collections.Generic.List<SnapshotHereOptionViewModel>();

                foreach (var presetHfw in this.presetHfws)
                {
                    if (presetHfw.Length <= limits.Max.ToRendarioType()
                        && presetHfw.Length >= limits.Min.ToRendarioType())
                    {
                        this.snapshotAvailableHfws.Add(presetHfw);
                    }
                }

                this.OnPropertyChanged(nameof(SnapshotAvailableHfws));
            }
        }

        /// <summary>
        /// Splits the single selected tile of the current layer into a new tile layer under the
        /// same parent group. It does nothing when there is no tile layer or no parent group, and
        /// it logs a warning instead of acting when the selection does not hold exactly one tile.
        /// The new layer gets a copy of the source layer's acquisition parameters, every tile is
        /// queued for acquisition, and the new layer becomes the current selection, which in turn
        /// triggers UpdateState through CurrentLayerChanged.
        /// </summary>
        public void SubTile(uint count)
        {
            ITileLayer tileLayer = this.selectionService.CurrentLayer as ITileLayer;

            if (tileLayer != null)
            {
                ILayersManagerService layersService = this.serviceFactory.GetService<ILayersManagerService>();

                ILayerGroup parent = layersService.FindParent(tileLayer.Guid);

                if (parent != null)
                {
                    var selectedTiles = this.selectionService.SelectedTiles;
                    if (selectedTiles.Count == 1)
                    {
                        ITileLayer newTileLayer = layersService.CreateSubTiles(tileLayer, selectedTiles.First(), count, parent, this.semTileLayerManager);

                        // Populate new layer with parameters for the first layers.
                        ISemAcquisitionParameters originalTileLayerParameters = this.tileLayerDataCache.GetOrCreateParameters(tileLayer);
                        IAcquisitionParameters subTileParameters = this.tileLayerDataCache.GetOrCreateParameters(newTileLayer);
                        subTileParameters.CopyFrom(originalTileLayerParameters);

                        // Enable acquisition of all tiles 
                        for (int row = 0; row < newTileLayer.Rows; row++)
                        {
                            for (int col = 0; col < newTileLayer.Columns; col++)
                            {
                                // Tiles are indexed as [column, row], so the outer loop walks rows
                                // and the inner loop walks columns.
                                newTileLayer.Tiles[col, row].Queued = true;
                            }
                        }

                        this.selectionService.SelectLayer(newTileLayer);
                    }
                    else
                    {
                        Log.Warning(this, "Call to ViewerContextMenuViewModel.SubTile was discarded: the number of tiles selected was > 1");
                    }
                }
            }
        }

        /// <summary>
        /// Preempts any running work with a preview of the selected tiles. Any exception, including
        /// one thrown while building the job, is logged and reported in an error dialog.
        /// </summary>
        public void PreviewTile()
        {
            try
            {
                this.jobDirector.PreemptJob(this.CreatePreviewTileJob());
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error Grabbing Preview image", ex);
                this.serviceFactory.GetService<IDialogService>().ShowMessage("Error grabbing", "Cannot grab preview image", ButtonPreset.Ok, DialogIcon.Error);
            }
        }

        /// <summary>
        /// Returns null when there is no current tile layer or when none of the selected tiles
        /// belongs to it.
        /// </summary>
        private IJob CreatePreviewTileJob()
        {
            ITileLayer tileLayer = this.selectionService.CurrentLayer as ITileLayer;
            if (tileLayer == null)
            {
                return null;
            }

            SemAcquisitionParameters resultingParameters = this.CreatePreviewParameters(tileLayer);
            var selectedTiles = this.GetSelectedTiles(tileLayer, resultingParameters, this.selectionService.SelectedTiles);

            if (selectedTiles.Count == 0)
            {
                return null;
            }

            double scanRotation = tileLayer.ScanRotation.ToBaseType().Degrees;
            return CreatePreviewJob(resultingParameters, selectedTiles, scanRotation, tileLayer.Guid);
        }

        /// <summary>
        /// Grabs one snapshot with the preview settings of the current beam type. When a click
        /// position is parsed, the HFW is the one passed in, or else the microscope's current HFW
        /// for that beam type, and the snapshot is taken at the click. Without a parsed position,
        /// the preview settings' own HFW is kept and no location is passed on. If no preview
        /// setting matches the beam type, First throws, and the general catch logs the error and
        /// shows a dialog.
        /// </summary>
        public void SnapshotHere(string param, Length? hfw = null)
        {
            try
            {
                SnapshotCommandParameters parameters = SnapshotCommandParameters.Parse(param);

                ISemAcquisitionParameters currentPreviewSettings = settingsService.Settings.PreviewSettings.First(x => x.BeamType == microscopeManager.CurrentBeamType);
                SemAcquisitionParameters resultingParameters = new SemAcquisitionParameters();
                resultingParameters.CopyFrom(currentPreviewSettings);

                Position? mouseLocation = null;
                if (parameters != null)
                {
                    if (hfw != null)
                    {
                        resultingParameters.Hfw = hfw.Value.ToRendarioType();
                    }
                    else
                    {
                        resultingParameters.Hfw = microscopeManager.GetHfw(resultingParameters.BeamType).ToRendarioType();
                    }

                    mouseLocation = parameters.MouseClickLocation;
                }
                SAL.ScanResolution resolution = currentPreviewSettings.ScanResolution;
                // The image height follows the aspect ratio of the scan resolution. For example, a
                // 100 µm HFW at 1536x1024 gives about 66.7 µm. The 1.0 factor makes the division
                // floating point; integer division would give 0 for any landscape resolution.
                Rendario.Types.Length actualHeight = resultingParameters.Hfw * (resolution.Height * 1.0 / resolution.Width);

                SnapshotJobParameters snapshotJobParameters = Translator.CreateSnapshotJobParameters(resultingParameters, mouseLocation, actualHeight);
                this.jobDirector.PreemptJob(snapshotJobParameters);
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error Grabbing Snapshot", ex);
                this.serviceFactory.GetService<IDialogService>().ShowMessage("Error grabbing", "Cannot grab snapshot", ButtonPreset.Ok, DialogIcon.Error);
            }
        }

        /// <summary>
        /// Preempts the job director with a preview of the layer's four corner tiles. Errors are
        /// handled in the same way as in PreviewTile.
        /// </summary>
        private void PreviewCorners()
        {
            try
            {
                this.jobDirector.PreemptJob(this.CreatePreviewCornersJob());
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error Grabbing Preview image", ex);
                this.serviceFactory.GetService<IDialogService>().ShowMessage("Error grabbing", "Cannot grab preview image", ButtonPreset.Ok, DialogIcon.Error);
            }
        }

        private IJob CreatePreviewCornersJob()
        {
            ITileLayer tileLayer = this.selectionService.CurrentLayer as ITileLayer;
            if (tileLayer == null)
            {
                return null;
            }

            SemAcquisitionParameters resultingParameters = this.CreatePreviewParameters(tileLayer);
            var cornerTiles = this.GetCornerTiles(tileLayer, resultingParameters);

            double scanRotation = tileLayer.ScanRotation.ToBaseType().Degrees;
            return CreatePreviewJob(resultingParameters, cornerTiles, scanRotation, tileLayer.Guid);
        }

        /// <summary>
        /// Builds the full tileset with the preview parameters and picks the tiles at the four
        /// corner indices. Distinct removes repeats when the layer has a single row or column. For
        /// example, a 1x3 layer yields two tiles, and a 1x1 layer yields one.
        /// </summary>
        private System.Collections.Generic.List<Tile> GetCornerTiles(ITileLayer currentTileLayer, SemAcquisitionParameters resultingParameters)
        {
            Tileset tileset = new Tileset();
            tileset.FromTileLayer(currentTileLayer, resultingParameters, true);

            int lastCol = (int)currentTileLayer.Columns - 1;
            int lastRow = (int)currentTileLayer.Rows - 1;

            var cornerTiles = new System.Collections.Generic.List<Tile>();
            cornerTiles.AddRange(tileset.Tiles.Where(x => x.Index.X == 0 && x.Index.Y == 0));
            cornerTiles.AddRange(tileset.Tiles.Where(x => x.Index.X == lastCol && x.Index.Y == 0));
            cornerTiles.AddRange(tileset.Tiles.Where(x => x.Index.X == 0 && x.Index.Y == lastRow));
            cornerTiles.AddRange(tileset.Tiles.Where(x => x.Index.X == lastCol && x.Index.Y == lastRow));

            return cornerTiles.Distinct().ToList();
        }

        /// <summary>
        /// Maps each selected ITile to the tileset tile with the same column (Index.X) and row
        /// (Index.Y). Tiles from other layers are skipped, so the result can be empty.
        /// </summary>
        private System.Collections.Generic.List<Tile> GetSelectedTiles(ITileLayer currentTileLayer, SemAcquisitionParameters resultingParameters, System.Collections.Generic.IList<ITile> tiles)
        {
            Tileset tileset = new Tileset();
            tileset.FromTileLayer(currentTileLayer, resultingParameters, true);

            var selectedTiles = new System.Collections.Generic.List<Tile>();
            foreach (var tile in tiles)
            {
                if (tile.TileLayerGuid == currentTileLayer.Guid)
                {
                    // ReSharper disable once PossibleNullReferenceException - there must be CorrespondingTile
                    selectedTiles.Add(tileset.Tiles.First(x => x.Index.X == tile.Column && x.Index.Y == tile.Row));
                }
            }

            return selectedTiles;
        }

        /// <summary>
        /// Takes one tile from each of the four edges, at the middle position of that edge's tiles
        /// in tileset order. The first column and the last row use Count / 2, while the first row
        /// and the last column use (Count - 1) / 2. So for an edge of 4 tiles the first picks index
        /// 2 and the second picks index 1; for an edge of 5 tiles both pick index 2. Distinct drops
        /// repeats, for example when the first and last columns are the same column.
        /// </summary>
        private System.Collections.Generic.List<Tile> GetEdgeTiles(ITileLayer currentTileLayer, SemAcquisitionParameters resultingParameters)
        {
            Tileset tileset = new Tileset();
            tileset.FromTileLayer(currentTileLayer, resultingParameters, true);

            int lastCol = (int)currentTileLayer.Columns - 1;
            int lastRow = (int)currentTileLayer.Rows - 1;

            var edgeTiles = new System.Collections.Generic.List<Tile>(); 

            var firstColTiles = tileset.Tiles.Where(x => x.Index.X == 0).ToList();
            edgeTiles.AddRange(firstColTiles.Count > 0 ? new[] { firstColTiles[firstColTiles.Count / 2] } : Enumerable.Empty<Tile>());

            var firstRowTiles = tileset.Tiles.Where(x => x.Index.Y == 0).ToList();
            edgeTiles.AddRange(firstRowTiles.Count > 0 ? new[] { firstRowTiles[(firstRowTiles.Count - 1) / 2] } : Enumerable.Empty<Tile>());

            var lastColTiles = tileset.Tiles.Where(x => x.Index.X == lastCol).ToList();
            edgeTiles.AddRange(lastColTiles.Count > 0 ? new[] { lastColTiles[(lastColTiles.Count - 1) / 2] } : Enumerable.Empty<Tile>());

            var lastRowTiles = tileset.Tiles.Where(x => x.Index.Y == lastRow).ToList();
            edgeTiles.AddRange(lastRowTiles.Count > 0 ? new[] { lastRowTiles[lastRowTiles.Count / 2] } : Enumerable.Empty<Tile>());

            edgeTiles = edgeTiles.Distinct().ToList();

            return edgeTiles;
        }

        /// <summary>
        /// Starts from the preview settings for the layer's beam type, then takes the MEA settings,
        /// HFW, tile-00 centre and job type from the layer's cached parameters. This way the
        /// preview covers the same geometry as the layer. When the cached HFW is null, the layer's
        /// total HFW is used, converted through meters.
        /// </summary>
        private SemAcquisitionParameters CreatePreviewParameters(ITileLayer currentTileLayer)
        {
            SemAcquisitionParameters tilesetParameters = this.tileLayerDataCache.GetParameters(currentTileLayer);

            ISemAcquisitionParameters currentPreviewSettings = this.settingsService.Settings.PreviewSettings.First(x => x.BeamType == tilesetParameters.BeamType);

            var resultingParameters = new SemAcquisitionParameters();
            resultingParameters.CopyFrom(currentPreviewSettings);
            resultingParameters.MeaSettings.CopyFrom(tilesetParameters.MeaSettings);

            resultingParameters.Hfw = tilesetParameters.Hfw ?? new Rendario.Types.Length(currentTileLayer.TotalHfw.Meters);
            resultingParameters.Tile00Center = tilesetParameters.Tile00Center;

            resultingParameters.CurrentJobType = tilesetParameters.CurrentJobType;

            return resultingParameters;
        }

        /// <summary>
        /// Wraps the preview settings, reference quad, scan rotation and tile list into
        /// preview-tiles job parameters. Settings are restored afterwards for every job type except
        /// ReducedArea. An energy level and index are set only when the MEA energy settings contain
        /// at least one level, and then the reference level is used.
        /// </summary>
        private static IJob CreatePreviewJob(SemAcquisitionParameters resultingParameters, System.Collections.Generic.List<Tile> cornerTiles, double scanRotation, Guid tileLayerGuid)
        {
            EnergySettings energySettings = new EnergySettings();
            energySettings.FromMeaEnergyLevel(resultingParameters.MeaSettings, scanRotation, false);

            PreviewTilesJobParameters tilesJobParameters = new PreviewTilesJobParameters(tileLayerGuid)
            {
                PreviewSettings = resultingParameters.ToAQSettings(),
                Quad = resultingParameters.VsAcquisitionParameters.ReferenceQuad.ToQuad(),
                OpticalSettings = null,
                Tiles = new System.Collections.ObjectModel.ReadOnlyCollection<Tile>(cornerTiles),
                BeamType = resultingParameters.BeamType,
                CutIndex = 0,
                ScanRotation = scanRotation,
                OtherSettings = null,
                ReturnToOriginalSettings = resultingParameters.CurrentJobType != JobType.ReducedArea
            };

            if (energySettings.EnergyLevels.Any())
            {
                tilesJobParameters.EnergyLevel = energySettings.EnergyLevels[energySettings.ReferenceEnergyIndex];
                tilesJobParameters.EnergyIndex = energySettings.ReferenceEnergyIndex;
            }

            return tilesJobParameters;
        }

        /// <summary>
        /// Preempts the job director with a preview of one middle tile per layer edge. Errors are
        /// handled in the same way as in PreviewTile.
        /// </summary>
        private void PreviewEdges()
        {
            try
            {
                this.jobDirector.PreemptJob(this.CreatePreviewEdgesJob());
            }
            catch (Exception ex)
            {
                Log.Error(this, "Error Grabbing Preview image", ex);
                this.serviceFactory.GetService<IDialogService>().ShowMessage("Error grabbing", "Cannot grab preview image", ButtonPreset.Ok, DialogIcon.Error);
            }
        }

        private IJob CreatePreviewEdgesJob()
        {
            ITileLayer tileLayer = this.selectionService.CurrentLayer as ITileLayer;
            if (tileLayer == null)
            {
                return null;
            }

            SemAcquisitionParameters resultingParameters = this.CreatePreviewParameters(tileLayer);
            var edgeTiles = this.GetEdgeTiles(tileLayer, resultingParameters);

            double scanRotation = tileLayer.ScanRotation.ToBaseType().Degrees;
            return CreatePreviewJob(resultingParameters, edgeTiles, scanRotation, tileLayer.Guid);
        }

        /// <summary>
        /// Exposes the current filtered list. Binding targets are told about a replaced list
        /// through the PropertyChanged raised in UpdateAvailableHfws.
        /// </summary>
        public System.Collections.Generic.IList<SnapshotHereOptionViewModel> SnapshotAvailableHfws
        {
            get { return this.snapshotAvailableHfws; }
        }

        /// <summary>
        /// Set once in the constructor from the microscope's support flag. Like the other flag
        /// properties below, it raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool SnapshotHereWithHfwEnabled
        {
            get { return this.snapshotHereWithHfwEnabled; }

            set
            {
                if (this.snapshotHereWithHfwEnabled != value)
                {
                    this.snapshotHereWithHfwEnabled = value;
                    this.OnPropertyChanged(nameof(SnapshotHereWithHfwEnabled));
                }
            }
        }

        public bool SnapshotHereSingleItemEnabled
        {
            get { return this.snapshotHereSingleItemEnabled; }
            set
            {
                if (this.snapshotHereSingleItemEnabled != value)
                {
                    this.snapshotHereSingleItemEnabled = value;
                    this.OnPropertyChanged(nameof(SnapshotHereSingleItemEnabled));
                }
            }
        }

        /// <summary>
        /// Set in UpdateState while a tile layer is current: true when the layer is a SEM layer
        /// that is not reduced-area, has at least one queued tile and the job director accepts a
        /// preview job.
        /// </summary>
        public bool PreviewTilesVisible
        {
            get { return this.previewTilesVisible; }
            set
            {
                if (this.previewTilesVisible != value)
                {
                    this.previewTilesVisible = value;
                    this.OnPropertyChanged(nameof(PreviewTilesVisible));
                }
            }
        }

        public IMapsCommand PreviewTilesCommand { get; }

        /// <summary>
        /// Same conditions as PreviewTilesVisible, except that more than one tile must be queued.
        /// </summary>
        public bool PreviewEdgesVisible
        {
            get { return this.previewEdgesVisible; }
            set
            {
                if (this.previewEdgesVisible != value)
                {
                    this.previewEdgesVisible = value;
                    this.OnPropertyChanged(nameof(PreviewEdgesVisible));
                }
            }
        }

        public IMapsCommand PreviewEdgesCommand { get; }

        /// <summary>
        /// Same conditions as PreviewEdgesVisible.
        /// </summary>
        public bool PreviewCornersVisible
        {
            get { return this.previewCornersVisible; }
            set
            {
                if (this.previewCornersVisible != value)
                {
                    this.previewCornersVisible = value;
                    this.OnPropertyChanged(nameof(PreviewCornersVisible));
                }
            }
        }

        public IMapsCommand PreviewCornersCommand { get; }

        public bool SnapshotHereVisible
        {
            get { return this.snapshotHereVisible; }
            set
            {
                if (this.snapshotHereVisible != value)
                {
                    this.snapshotHereVisible = value;
                    this.OnPropertyChanged(nameof(SnapshotHereVisible));
                }
            }
        }

        public IMapsCommand SnapshotHereCommand { get; }

        /// <summary>
        /// Mirrors the SubTile preconditions and drives SubTileCommand's CanExecute, so UpdateState
        /// raises CanExecuteChanged right after setting it.
        /// </summary>
        public bool SubTileEnabled
        {
            get { return this.subTileEnabled; }
            set
            {
                if (this.subTileEnabled != value)
                {
                    this.subTileEnabled = value;
                    this.OnPropertyChanged(nameof(SubTileEnabled));
                }
            }
        }

        public IMapsCommand SubTileCommand { get; }

        /// <summary>
        /// Overwritten by every UpdateState call with the system-ready state.
        /// </summary>
        public bool SnapshotWithHFWEnabled
        {
            get { return this.snapshotWithHFWEnabled; }
            set
            {
                if (this.snapshotWithHFWEnabled != value)
                {
                    this.snapshotWithHFWEnabled = value;
                    this.OnPropertyChanged(nameof(SnapshotWithHFWEnabled));
                }
            }
        }

        /// <summary>
        /// True only for reduced-area SEM layers on which the job director accepts a preview job.
        /// It is never true together with the other preview flags.
        /// </summary>
        public bool PreviewRAVisible
        {
            get { return this.previewRAVisible; }
            set
            {
                if (this.previewRAVisible != value)
                {
                    this.previewRAVisible = value;
                    this.OnPropertyChanged(nameof(PreviewRAVisible));
                }
            }
        }

        public IMapsCommand PreviewRACommand { get; }
    }
}
