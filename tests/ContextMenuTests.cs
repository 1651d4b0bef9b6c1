/*
 * Exercises the viewer's right-click menu and the layer tree's tile-set menu against the test host
 * and simulated microscope held by Started. It then checks the image layers, dialogs, stage and
 * microscope settings the menus leave behind. Most tests build a tile set with SelectTileSet, so
 * the menus read their state from the current selection. Commands that start jobs are followed by
 * Started.WaitFor until the expected layers exist and the job director has no current job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Maps.Host;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels;
using Rendario.Common.Metadata;
using Xunit;
using Base = Rendario.Applications.Perseus.Base.Types;

namespace Tests
{
    /// <summary>
    /// The viewer's right-click menu and the layer tree's tile-set menu, as SemPlugin makes them.
    /// </summary>
    public class ContextMenuTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// Started host and microscope.
        /// </summary>
        private readonly Started started = new Started();

        /// <summary>
        /// Every test starts with an open project and a connected microscope; the enable checks
        /// below switch these off themselves.
        /// </summary>
        public ContextMenuTests()
        {
            started.OpenProject();
            started.Microscope.IsConnected = true;
        }

        private HostServices Host => started.Host;

        private ViewerContextMenuViewModel Viewer => started.Plugin.ViewerContextMenu;

        private LayerTreeTileLayerContextMenuViewModel LayerTree => started.Plugin.LayerTreeContextMenu;

        /// <summary>
        /// Builds a columns × rows grid with 100 µm tiles, all queued. It stores electron-beam
        /// parameters for the grid under its Guid in Host.LayerData, files it in the "Tile sets"
        /// group and the layer list, and selects it. Tests cast that LayerData entry back to
        /// SemAcquisitionParameters to change beam, dwell or reduced area.
        /// </summary>
        private TileLayer SelectTileSet(uint columns, uint rows)
        {
            var layer = new TileLayer { PluginGuid = PluginGuidHolder.Guid, DisplayName = "Block", TileHfw = new Base.Length(100e-6) };
            layer.ResizeWithMask(columns, rows);
            // All tiles queued is the state in which the corner preview is offered; the visibility
            // test unqueues one to hide it.
            layer.Tiles.ForEach(tile => tile.Queued = true);
            Host.LayerData[layer.Guid] = new SemAcquisitionParameters(BeamType.Electron);
            ((LayerGroup)Host.Layers.GetOrCreateLayerGroup("Tile sets")).Layers.Add(layer);
            Host.Layers.Add(layer);
            // Later tests select the layer again after editing its tiles or data, before reading
            // the menus' flags.
            Host.Selection.SelectLayer(layer);
            return layer;
        }

        /// <summary>
        /// Keeps the host's layer order, which the preview test uses to check the order previews
        /// were made in.
        /// </summary>
        private IEnumerable<string> ImageLayers() => Host.Layers.Layers.OfType<ImageLayer>().Select(layer => layer.Name);

        [Fact]
        public void ASnapshotIsTakenWhereTheUserClickedAtTheFieldWidthChosen()
        {
            // With limits of 10–500 µm, the offered field widths, rounded to whole micrometres,
            // are 10, 50, 100, 200 and 500.
            started.Microscope.SetHfwLimits(BeamType.Electron, 10e-6, 500e-6);
            Assert.Equal(new[] { 10.0, 50, 100, 200, 500 }, Viewer.SnapshotAvailableHfws.Select(option => Math.Round(option.Length.GetValue(Rendario.Types.LinearUnit.Micrometers))));
            Assert.True(Viewer.SnapshotHereCommand.CanExecute(null));

            // The argument holds two numbers separated by a semicolon; the stage assert shows they
            // become X = 1 mm and Y = 2 mm.
            Viewer.SnapshotHereCommand.Execute("0.001;0.002");
            Assert.True(Started.WaitFor(() => ImageLayers().Contains("Snapshot") && Host.JobDirector.CurrentJob == null));
            Assert.Equal((1e-3, 2e-3), (started.Microscope.Stage.CurrentMechanicalPosition.X.Value.Meters, started.Microscope.Stage.CurrentMechanicalPosition.Y.Value.Meters));

            // Each offered width has its own command; the first one leaves the electron HFW at 10
            // µm.
            Viewer.SnapshotAvailableHfws[0].SnapshotHereCommand.Execute("0;0");
            Assert.True(Started.WaitFor(() => ImageLayers().Count() == 2 && Host.JobDirector.CurrentJob == null));
            Assert.Equal(10e-6, started.Microscope.GetHfw(BeamType.Electron).Meters, 12);

            // Once the electron preview settings are removed, a single "Cannot grab snapshot"
            // dialog is shown in place of a snapshot.
            started.Plugin.SettingsService.Settings.PreviewSettings.RemoveAll(settings => settings.BeamType == BeamType.Electron);
            Viewer.SnapshotHereCommand.Execute("0;0");
            Assert.Equal("Cannot grab snapshot", Host.Dialogs.Shown.Single().Text);
        }

        [Fact]
        public void PreviewsAreTakenOfTheSelectedTilesTheCornersAndTheEdges()
        {
            // In a 3 × 3 grid, index 4 is the centre tile, which appears below as "Preview 1,1".
            var layer = SelectTileSet(3, 3);
            Host.Selection.SelectTiles(layer.Tiles[4]);
            Assert.True(Viewer.PreviewTilesCommand.CanExecute(null));

            Viewer.PreviewTilesCommand.Execute(null);
            Assert.True(Started.WaitFor(() => ImageLayers().Contains("Preview 1,1") && Host.JobDirector.CurrentJob == null));
            Viewer.PreviewCornersCommand.Execute(null);
            Assert.True(Started.WaitFor(() => ImageLayers().Count() == 5 && Host.JobDirector.CurrentJob == null));
            Viewer.PreviewEdgesCommand.Execute(null);
            Assert.True(Started.WaitFor(() => ImageLayers().Count() == 9 && Host.JobDirector.CurrentJob == null));
            // The centre comes first, then the four corners, then the four edges, giving 1, 5 and
            // 9 image layers in turn.
            Assert.Equal(new[] { "Preview 1,1", "Preview 0,0", "Preview 2,0", "Preview 0,2", "Preview 2,2", "Preview 0,1", "Preview 1,0", "Preview 2,1", "Preview 1,2" },
                ImageLayers());

            var centre = Host.Layers.Layers.OfType<ImageLayer>().First();
            var corner = Host.Layers.Layers.OfType<ImageLayer>().ElementAt(1);
            // The first image is the centre and the second is corner 0,0. Their X distance is one
            // tile step: 100 µm × (1 − horizontal overlap).
            Assert.Equal(100e-6 * (1 - layer.HorizontalOverlap), centre.Fov.CenterX - corner.Fov.CenterX, 9);
            // The Y step uses the field height, width × 512 / 768, the same ratio as the 60 × 40
            // µm snapshot in the main-menu tests. The negative sign means corner 0,0 has the
            // larger Y.
            Assert.Equal(-100e-6 * 512 / 768 * (1 - layer.VerticalOverlap), centre.Fov.CenterY - corner.Fov.CenterY, 9);

            ((SemAcquisitionParameters)Host.LayerData[layer.Guid]).BeamType = BeamType.Ion;
            // With the tile set switched to the ion beam and reselected, the tile preview still
            // adds exactly one image layer, making 10.
            Host.Selection.SelectLayer(layer);
            Viewer.PreviewTilesCommand.Execute(null);
            Assert.True(Started.WaitFor(() => ImageLayers().Count() == 10 && Host.JobDirector.CurrentJob == null));
        }

        [Fact]
        public void OneSelectedTileIsSubTiledIntoANewQueuedTileSet()
        {
            // The 2 × 2 grid is moved to (0.5 mm, −0.2 mm) with a 30° scan rotation and a 3 µs
            // dwell. The sub-tile set must therefore carry over a rotated tile position and the
            // dwell.
            var layer = SelectTileSet(2, 2);
            (layer.Origin, layer.ScanRotation) = (new Base.Position(0.5e-3, -0.2e-3), new Base.Angle(30));
            ((SemAcquisitionParameters)Host.LayerData[layer.Guid]).DwellTime = new Rendario.Types.Dwell(3, Rendario.Types.TimeUnit.MicroSeconds);
            // Sub-tiling is enabled only once a single tile is selected, not just the layer.
            Assert.False(Viewer.SubTileEnabled);
            Host.Selection.SelectTiles(layer.Tiles[3]);
            Assert.True(Viewer.SubTileEnabled);

            // The argument "3" splits the tile into 3 × 3, and the new set becomes the current
            // layer.
            Viewer.SubTileCommand.Execute("3");
            var subTiles = (TileLayer)Host.Selection.CurrentLayer;
            Assert.NotSame(layer, subTiles);
            Assert.Equal((3u, 3u), (subTiles.Columns, subTiles.Rows));
            Assert.All(subTiles.Tiles, tile => Assert.True(tile.Queued));
            // Each sub-tile is a third of 100 µm, about 33.3 µm, while the whole set spans the
            // parent tile's 100 µm.
            Assert.Equal(100e-6 / 3, subTiles.TileHfw.Meters, 12);
            Assert.Equal(100e-6, subTiles.TotalHfw.Meters, 12);
            // The expected origin is tile 3's centre as Translator computes it from the parent's
            // origin, rotation and parameters, so the new set lies over that tile.
            var tile = Rendario.Applications.Perseus.Plugin.SEM.Manager.Translator.PrepareInternalTilesetObjectForAligningEnergies(layer, (SemAcquisitionParameters)Host.LayerData[layer.Guid], false).Tiles[3];
            Assert.Equal((tile.CenterX, tile.CenterY), (subTiles.Origin.X.Value.Meters, subTiles.Origin.Y.Value.Meters));
            Assert.Equal(3e-6, ((SemAcquisitionParameters)Host.LayerData[subTiles.Guid]).DwellTime.RawValue, 12);
            Assert.Same(Host.Layers.FindParent(layer.Guid), Host.Layers.FindParent(subTiles.Guid));
        }

        [Fact]
        public void TheViewerMenuFollowsTheSelectionTheLockTheMicroscopeAndTheJobs()
        {
            var layer = SelectTileSet(1, 2);
            Assert.True(Viewer.PreviewCornersVisible);
            Assert.False(Viewer.PreviewRAVisible);
            // Once a tile is no longer queued, corners are hidden and the plain tile preview is
            // shown.
            layer.Tiles[1].Queued = false;
            Host.Selection.SelectLayer(layer);
            Assert.False(Viewer.PreviewCornersVisible);
            Assert.True(Viewer.PreviewTilesVisible);

            ((SemAcquisitionParameters)Host.LayerData[layer.Guid]).ReducedAreaParameters.IsUsed = true;
            // With reduced-area parameters in use, the reduced-area preview replaces the tile
            // preview.
            Host.Selection.SelectLayer(layer);
            Assert.True(Viewer.PreviewRAVisible);
            Assert.False(Viewer.PreviewTilesVisible);

            // A locked host, a running job or a disconnected microscope each disables the snapshot
            // on its own.
            Host.Lock.IsLocked = true;
            Assert.False(Viewer.SnapshotHereCommand.CanExecute(null));
            Assert.False(Viewer.SnapshotWithHFWEnabled);
            Host.Lock.IsLocked = false;
            Host.JobDirector.PreemptJob(new object());
            Assert.False(Viewer.SnapshotHereCommand.CanExecute(null));
            Host.JobDirector.FinishCurrentJob();
            started.Microscope.IsConnected = false;
            Assert.False(Viewer.SnapshotHereCommand.CanExecute(null));
            started.Microscope.IsConnected = true;
            Assert.True(Viewer.SnapshotHereCommand.CanExecute(null));
        }

        [Fact]
        public void TheGridAndTheMicroscopeTakeEachOthersSettings()
        {
            // The grid's 100 µm tile HFW and 3 µs dwell are what grid-to-microscope copies to the
            // electron beam.
            var layer = SelectTileSet(1, 1);
            var parameters = (SemAcquisitionParameters)Host.LayerData[layer.Guid];
            parameters.DwellTime = new Rendario.Types.Dwell(3, Rendario.Types.TimeUnit.MicroSeconds);
            Assert.True(LayerTree.CanApplyGridSettingsToMicroscope);

            LayerTree.ApplyGridSettingsToMicroscopeCommand.Execute(null);
            Assert.Equal(100e-6, started.Microscope.GetHfw(BeamType.Electron).Meters, 12);
            Assert.Equal(3e-6, started.Microscope.GetDwell(BeamType.Electron).RawValue, 12);

            // In the other direction, the microscope's 40 µm HFW becomes the grid's tile HFW.
            started.Microscope.SetHfw(BeamType.Electron, 40e-6);
            Assert.True(LayerTree.CanApplyMicroscopeSettingsToGrid);
            LayerTree.ApplyMicroscopeSettingsToGridCommand.Execute(null);
            Assert.Equal(40e-6, layer.TileHfw.Meters, 12);

            // An acquired tile blocks microscope-to-grid; a disconnected microscope blocks
            // grid-to-microscope, and executing it then only shows a dialog.
            layer.Tiles[0].Acquired = true;
            Host.Selection.SelectLayer(layer);
            Assert.False(LayerTree.CanApplyMicroscopeSettingsToGrid);
            started.Microscope.IsConnected = false;
            Assert.False(LayerTree.CanApplyGridSettingsToMicroscope);
            LayerTree.ApplyGridSettingsToMicroscopeCommand.Execute(null);
            Assert.Equal("Unable to apply grid settings to microscope", Host.Dialogs.Shown.Single().Text);
        }

        [Fact]
        public void StitchingAlignsTheMagnificationAndTheScanRotation()
        {
            var layer = SelectTileSet(2, 1);
            Assert.False(LayerTree.CanSetMagRotationAlignment);
            // The stitching result 1.02 and 0.5 becomes the HFW correction multiplier and a 0.5°
            // rotation offset; the message shows 1.02 as "2%".
            Host.Stitching.SetResult(layer, 1.02, 0.5);
            Host.Selection.SelectLayer(layer);
            Assert.True(LayerTree.CanSetMagRotationAlignment);

            LayerTree.SetMagAndRotationAlignmentCommand.Execute(null);
            Assert.Equal(1.02, started.Microscope.GetHfwCorrectionMultiplier(BeamType.Electron), 12);
            Assert.Equal(0.5, started.Microscope.GetScanRotationCalibrationOffset(BeamType.Electron).GetValue(Rendario.Types.AngleUnit.Degrees), 12);
            Assert.Equal("Tile set HFW is corrected by 2% and scan rotation corrected by 0.5° for future tile set acquisitions.", Host.Dialogs.Shown.Single().Text);

            // Without scan-rotation calibration, or with a result whose rotation is null, the
            // command shows a "Magnification Alignment" dialog.
            started.Microscope.ScanRotationCalibrationAvailable = false;
            LayerTree.SetMagAndRotationAlignmentCommand.Execute(null);
            Assert.Equal("Magnification Alignment", Host.Dialogs.Shown.Last().Title);

            started.Microscope.ScanRotationCalibrationAvailable = true;
            Host.Stitching.SetResult(layer, 1.01, null);
            LayerTree.SetMagAndRotationAlignmentCommand.Execute(null);
            Assert.Equal("Magnification Alignment", Host.Dialogs.Shown.Last().Title);
        }
    }
}
