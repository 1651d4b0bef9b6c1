/*
 * Exercises the plug-in's tile-set edit page and its sub-view-models against an in-memory host.
 * Each test adds tile layers that carry plug-in acquisition parameters and selects them. It then
 * checks that page properties, commands, dialogs and the layer's data stay in step. A change made
 * on either side, through a view-model setter or directly on the layer or its parameters, is
 * expected to show on the other. Dialog answers are queued on the host before a command runs, and
 * asynchronous effects are polled with Started.WaitFor.
 */
using System;
using System.Linq;
using Maps.Host;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSet;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;
using Xunit;
using BaseLength = Rendario.Applications.Perseus.Base.Types.Length;
using Position = Rendario.Applications.Perseus.Base.Types.Position;

namespace Tests
{
    public class TileSetTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own host and
        /// plug-in.
        /// </summary>
        private readonly Started started = new Started();

        private TileSetEditViewModel Page => started.Plugin.TileSetEdit;

        /// <summary>
        /// Creates a layer tagged with the plug-in's GUID and sizes it to columns by rows. It
        /// stores parameters for the given beam in the host's layer data under the layer's GUID,
        /// then adds and selects the layer; the page follows the selection.
        /// </summary>
        private TileLayer SelectTileSet(uint columns = 1, uint rows = 1, BeamType beamType = BeamType.Electron)
        {
            var layer = new TileLayer { PluginGuid = PluginGuidHolder.Guid };
            layer.ResizeWithMask(columns, rows);
            started.Host.LayerData[layer.Guid] = new SemAcquisitionParameters(beamType);
            started.Host.Layers.Add(layer);
            started.Host.Selection.SelectLayer(layer);
            return layer;
        }

        /// <summary>
        /// Reads back the parameters that SelectTileSet stored; the cast fails for layer data of
        /// any other type.
        /// </summary>
        private SemAcquisitionParameters Parameters(TileLayer layer) => (SemAcquisitionParameters)started.Host.LayerData[layer.Guid];

        private static Length Micrometers(double value) => new Length(value, LinearUnit.Micrometers);

        [Fact]
        public void OnlyTileLayersWithThePluginsParametersAreEdited()
        {
            var layer = SelectTileSet();
            Assert.Same(layer, Page.TileLayer);
            Assert.True(Page.IsEditable);

            // A plain TileLayer has neither the plug-in GUID nor parameters, so selecting it
            // clears the page and its dimensions sub-view-model.
            started.Host.Selection.SelectLayer(new TileLayer());
            Assert.Null(Page.TileLayer);
            Assert.False(Page.IsEditable);
            Assert.Null(Page.TileSetDimensionsViewModel.TileLayer);

            // After Dispose, settings changes and grid-detection events for the old layer must
            // raise no PropertyChanged, which the counter checks.
            Page.Dispose();
            var changes = 0;
            Page.PropertyChanged += (sender, e) => changes++;
            started.Plugin.ProjectHelper.SemProjectSettings.VsJobSettings.NumberOfSlicesToPerform = 5;
            started.Host.GridDetection.Found(layer);
            Assert.Equal(0, changes);
        }

        [Fact]
        public void TheAcquisitionTypeListOffersEachBeamAndWarnsOfOneTheMicroscopeLacks()
        {
            started.Microscope.IsConnected = true;
            var layer = SelectTileSet();
            var beam = Page.TileSetBeamTypeViewModel;
            // A connected microscope offers both beams in this order, so index 1 below picks the
            // ion beam.
            Assert.Equal(new[] { "Enum_BeamType_Electron", "Enum_BeamType_Ion" }, beam.AvailableAcquisitionTypes.Select(t => t.DisplayUid));
            Assert.True(beam.BeamTypeOk);

            beam.SelectedAcquisitionType = beam.AvailableAcquisitionTypes[1];
            Assert.Equal(BeamType.Ion, Parameters(layer).BeamType);

            // A MultiBeam set, which the list does not offer, turns on the warning, the read-only
            // beam display and the validation message.
            var foreign = SelectTileSet(beamType: BeamType.MultiBeam);
            Assert.False(beam.BeamTypeOk);
            Assert.True(beam.BeamTypeWarningVisible);
            Assert.True(beam.ReadOnlyBeamTypeIsVisible);
            Assert.False(beam.AllParamsOk(out var problem));
            Assert.Equal("Beam type is not valid", problem);
            // The first run, with no answer queued, leaves the beam as it is. Queuing Yes makes
            // the next run replace it with the microscope's current beam.
            beam.BeamTypeWarningCommand.Execute(null);
            Assert.Equal("Unsupported Acquisition Type", started.Host.Dialogs.Shown.Single().Title);
            Assert.False(beam.BeamTypeOk);
            started.Host.Dialogs.Answers.Enqueue(Result.Yes);
            beam.BeamTypeWarningCommand.Execute(null);
            Assert.Equal(started.Microscope.CurrentBeamType, Parameters(foreign).BeamType);
            Assert.True(beam.BeamTypeOk);
            Assert.False(beam.BeamTypeWarningVisible);
            // The bad beam is restored and a tile is marked acquired. An acquired set hides the
            // warning and disables its command even though its beam is invalid.
            Parameters(foreign).BeamType = BeamType.MultiBeam;

            foreign.Tiles[0].Acquired = true;
            started.Host.Selection.SelectLayer(foreign);
            Assert.False(beam.BeamTypeWarningVisible);
            Assert.False(beam.BeamTypeWarningCommand.CanExecute(null));
        }

        [Fact]
        public void GridDimensionsKeepTheLockedQuantity()
        {
            started.Microscope.IsConnected = true;
            var layer = SelectTileSet(2, 2);
            var dimensions = Page.TileSetDimensionsViewModel;
            // Tile counts are the locked quantity by default.
            Assert.True(dimensions.TilesXYLocked);
            Assert.True(dimensions.CanEditDimensions);

            // With counts locked, a new column count resizes the layer and the total HFW follows;
            // four columns are expected to give 370 µm.
            dimensions.Columns = 4;
            Assert.Equal(4u, layer.Columns);
            Assert.Equal(2u, layer.Rows);
            Assert.Equal(Micrometers(370).GetValue(LinearUnit.Meters), dimensions.TotalHfw.GetValue(LinearUnit.Meters), 12);

            // Locking the total releases the count lock. Going back to two columns then keeps 370
            // µm, with the tile HFW at 370e-6 / 1.9 and rows dropping from 2 to 1.
            dimensions.TotalHFWLocked = true;
            Assert.False(dimensions.TilesXYLocked);
            dimensions.Columns = 2;
            Assert.Equal(370e-6 / 1.9, layer.TileHfw.Meters, 12);
            Assert.Equal(2u, layer.Columns);
            Assert.Equal(1u, layer.Rows);
            Assert.Equal(370e-6, dimensions.TotalHfw.GetValue(LinearUnit.Meters), 12);

            // Locking tile HFW makes it read-only. A total of 1000 µm is then met with more tiles,
            // 6 columns by 3 rows, while the tile HFW is unchanged.
            dimensions.TileHFWLocked = true;
            Assert.False(dimensions.CanEditTileHFW);
            dimensions.TotalHfw = Micrometers(1000);
            Assert.Equal(370e-6 / 1.9, layer.TileHfw.Meters, 12);
            Assert.Equal(6u, layer.Columns);
            Assert.Equal(3u, layer.Rows);

            // With counts locked again, a 550 µm total is spread over the six columns as a 100 µm
            // tile HFW.
            dimensions.TilesXYLocked = true;
            dimensions.TotalHfw = Micrometers(550);
            Assert.Equal(6u, layer.Columns);
            Assert.Equal(100e-6, layer.TileHfw.Meters, 12);

            // An out-of-range tile HFW or row count throws ValidationException and leaves the
            // layer as it was, still with 3 rows.
            Assert.Throws<ValidationException>(() => dimensions.TileHfw = Micrometers(5000));
            Assert.Throws<ValidationException>(() => dimensions.Rows = 2000);
            Assert.Equal(3u, layer.Rows);

            // At 100 by 99 tiles with the total locked, adding a column is rejected and the grid
            // keeps its size.
            var large = SelectTileSet(100, 99);
            dimensions.TotalHFWLocked = true;
            Assert.Throws<ValidationException>(() => dimensions.Columns = 101);
            Assert.Equal((100u, 99u), (large.Columns, large.Rows));
        }

        [Fact]
        public void AResolutionIsChosenFromTheMicroscopesAndAnUnsupportedOneIsFixedToTheNearestWidth()
        {
            started.Microscope.IsConnected = true;
            var layer = SelectTileSet();
            var dimensions = Page.TileSetDimensionsViewModel;
            // The offered list is the microscope's list for the layer's electron beam.
            Assert.Equal(started.Microscope.GetAvailableResolutions(BeamType.Electron), dimensions.AvailableResolutions);

            // One setter writes both the layer's tile pixel width and the stored ScanResolution.
            dimensions.ScanResolution = new ScanResolution(3072, 2048);
            Assert.Equal(3072, layer.TilePixelWidth);
            Assert.Equal(new ScanResolution(3072, 2048), Parameters(layer).ScanResolution);
            Assert.True(dimensions.ResolutionOk);

            // While disconnected, a new set is given 1000 by 1000 directly on its parameters, and
            // the page flags it as invalid with the warning shown.
            started.Microscope.IsConnected = false;
            var unsupported = SelectTileSet();
            Parameters(unsupported).ScanResolution = new ScanResolution(1000, 1000);
            Assert.False(dimensions.ResolutionOk);
            Assert.True(dimensions.ScanResolutionWarningVisible);
            Assert.False(dimensions.AllParamsOk(out var problem));
            Assert.Equal("Resolution is not valid", problem);

            // With Yes queued, the warning command asks once and replaces 1000 by 1000 with 768 by
            // 512.
            started.Host.Dialogs.Answers.Enqueue(Result.Yes);
            dimensions.ScanResolutionWarningCommand.Execute(null);
            Assert.Equal("Unsupported Scan Resolution", started.Host.Dialogs.Shown.Single().Title);
            Assert.Equal(768, unsupported.TilePixelWidth);
            Assert.Equal(new ScanResolution(768, 512), Parameters(unsupported).ScanResolution);
            Assert.True(dimensions.ResolutionOk);
        }

        [Fact]
        public void DwellTimeStaysLockedWithoutTheAutomatedAcquisitionsLicence()
        {
            started.Microscope.IsConnected = true;
            var layer = SelectTileSet();
            var dwell = Page.TileSetDwellTimeViewModel;
            Assert.True(Page.CanEditAcquisitionParameters);
            // Acquisition parameters are editable as a whole, yet dwell time stays read-only and
            // its warning command is disabled.
            Assert.False(dwell.CanEditDwellTime);
            Assert.False(dwell.DwellTimeWarningCommand.CanExecute(null));
            Assert.Contains(new Dwell(1, TimeUnit.MicroSeconds), dwell.DwellTimeList);

            // A 5 ms dwell written directly to the parameters shows both the warning and the
            // read-only display.
            Parameters(layer).DwellTime = new Dwell(5, TimeUnit.MilliSeconds);
            Assert.True(dwell.DwellTimeWarningVisible);
            Assert.True(dwell.ReadOnlyDwellTimeIsVisible);
        }

        [Fact]
        public void AReducedAreaIsUsedOnlyOnASingleRowAndKeepsItsPlaceOnTheGrid()
        {
            started.Microscope.IsConnected = true;
            var layer = SelectTileSet(3, 1);
            // A single-row set already has a reduced-area annotation layer, found by the GUID in
            // its parameters. It starts hidden, 100 µm wide, with its height in the 512:768 ratio.
            var area = (AnnotationLayer)started.Host.Layers.GetLayer(Parameters(layer).ReducedAreaParameters.ReducedAreaGuid);
            Assert.False(area.Visible);
            Assert.Equal((100e-6, 100e-6 * 512 / 768), (area.Width, area.Height));
            var reducedArea = Page.TileSetReducedAreaViewModel;
            Assert.True(reducedArea.CanUseReducedArea);

            // Entering modification mode marks the area as used, shows it and selects the
            // annotation layer, while the page keeps editing the tile set.
            reducedArea.EnableReducedAreaModificationModeCommand.Execute(null);
            Assert.True(Parameters(layer).ReducedAreaParameters.IsUsed);
            Assert.True(area.Visible);
            Assert.Same(area, started.Host.Selection.CurrentLayer);
            Assert.Same(layer, Page.TileLayer);

            // The area is placed 0.03 mm right of the set's origin and the set is reselected. The
            // sleep gives pending updates time, so the check shows the area kept its place.
            layer.Origin = new Position(0.5e-3, 0);
            area.Origin = new Position(0.53e-3, 0);
            started.Host.Selection.SelectLayer(layer);
            System.Threading.Thread.Sleep(300);
            Assert.Equal(0.53e-3, area.Origin.X.Value.Meters, 12);
            // The area follows asynchronously: moving the set to (1.5 mm, 2 mm) keeps the 0.03 mm
            // X offset, giving 1.53 mm.
            layer.Origin = new Position(1.5e-3, 2e-3);
            Assert.True(Started.WaitFor(() => Math.Abs(area.Origin.X.Value.Meters - 1.53e-3) < 1e-12 && Math.Abs(area.Origin.Y.Value.Meters - 2e-3) < 1e-12));
            // A 90 degree scan rotation turns that offset from X onto Y, placing the area at (1.5
            // mm, 2.03 mm).
            layer.ScanRotation = new Rendario.Applications.Perseus.Base.Types.Angle(90);
            Assert.True(Started.WaitFor(() => Math.Abs(area.Origin.X.Value.Meters - 1.5e-3) < 1e-12 && Math.Abs(area.Origin.Y.Value.Meters - 2.03e-3) < 1e-12));

            // A second row ends reduced-area use: the area is cleared, hidden and no longer
            // offered.
            Page.TileSetDimensionsViewModel.Rows = 2;
            Assert.False(Parameters(layer).ReducedAreaParameters.IsUsed);
            Assert.False(area.Visible);
            Assert.False(reducedArea.CanUseReducedArea);
        }

        [Fact]
        public void RenamingStaysLockedWithoutTheTileGridManagementLicence()
        {
            SelectTileSet();
            Assert.True(Page.IsEditable);
            // The set can be edited, but its display name cannot.
            Assert.False(Page.CanEditDisplayName);
        }

        [Fact]
        public void TileCountsTimesAndSpaceFollowTheTileSet()
        {
            // Of four tiles, one is acquired and one queued, and parameters that affect space are
            // set before the set is selected.
            var layer = SelectTileSet(2, 2);
            layer.Tiles[0].Acquired = true;
            layer.Tiles[1].Queued = true;
            Parameters(layer).MeaSettings.NumberOfEnergyLevels = 2;
            Parameters(layer).ProcessingParameters.ProcessAfterAcquisition = true;
            started.Host.Selection.SelectLayer(layer);
            // Three tiles are left to acquire, so the queued tile still counts among them.
            Assert.Equal(1, Page.TilesAcquired);
            Assert.Equal(4, Page.TotalTiles);
            Assert.Equal(3, Page.TilesToAcquire);
            // Processing space is expected for all four tiles. Acquisition space is polled for the
            // three tiles left. The disk total adds a four-tile figure to the processing space.
            Assert.Equal(4L * 768 * 512 * 4 * 2, Page.ProcessingSpaceNeeded);
            Assert.True(Started.WaitFor(() => Page.AcquisitionSpaceNeeded == 3L * 768 * 512 * 2));
            Assert.Equal(4L * 768 * 512 * 2 + Page.ProcessingSpaceNeeded, Page.DiskSpaceNeeded.TotalSpace);

            // Under an interpolation job, with the set planned and a project open, queuing one
            // more tile makes the expected counts 3 acquired, 3 in total and 0 to acquire.
            Parameters(layer).CurrentJobType = global::Plugin.SEM.Interfaces.Enums.JobType.Interpolation;
            Parameters(layer).IsSelectedForAcquisition = true;
            started.OpenProject();
            layer.Tiles[2].Queued = true;
            started.Host.Selection.SelectLayer(layer);
            Assert.Equal(3, Page.TilesAcquired);
            Assert.Equal(3, Page.TotalTiles);
            Assert.Equal(0, Page.TilesToAcquire);

            // Once a job for this layer is preempted, the page shows the estimate reported for
            // that job's GUID and ignores an estimate for any other GUID.
            var job = new SemTilelayerAcquisitionJobParameters(layer.Guid, "Job");
            started.Host.JobDirector.PreemptJob(job);
            started.Host.JobTimeEstimation.Report(job.Guid, TimeSpan.FromMinutes(5));
            Assert.Equal(TimeSpan.FromMinutes(5), Page.EstimatedAcquisitionTime);
            started.Host.JobTimeEstimation.Report(Guid.NewGuid(), TimeSpan.FromMinutes(7));
            Assert.Equal(TimeSpan.FromMinutes(5), Page.EstimatedAcquisitionTime);
        }
    
        [Fact]
        public void FramesPerTileStayLockedWithoutTheFastScanLicence()
        {
            started.Microscope.IsConnected = true;
            var layer = SelectTileSet();
            // Three reference frames are set; integration is offered, but the count stays
            // read-only.
            Parameters(layer).MeaSettings.ReferenceNumberOfFrames = 3;
            Assert.True(Page.FrameIntegrationAvailable);
            Assert.False(Page.CanEditNumberOfFrames);

            // Disconnected and at 32768 by 32768, integration is no longer available, yet the
            // stored count still reads 3.
            started.Microscope.IsConnected = false;
            Page.TileSetDimensionsViewModel.ScanResolution = new ScanResolution(32768, 32768);
            Assert.False(Page.FrameIntegrationAvailable);
            Assert.Equal("3", Page.NumberOfFrames);
        }

        [Fact]
        public void ALongTileTimeWarnsOnceUntilTheUserSaysNotAgain()
        {
            // With a one-second limit, a 768 by 512 tile at 1 µs takes about 0.39 s, which is
            // under the limit. At 10 µs it takes about 3.9 s, which is over.
            started.Plugin.SettingsService.Settings.Acquisition.CriticalTileAcquisitionTime = TimeSpan.FromSeconds(1);
            started.Plugin.SettingsService.Settings.Acquisition.DisplayCriticalAcquisitionTimeWarning = true;
            var layer = SelectTileSet();
            Assert.Equal(768 * 512 * 1e-6, Page.TotalTimeNeeded.TotalSeconds, 9);
            Assert.False(Page.TotalTimeIsTooLong);

            // Ticking "not again" in the warning dialog turns the warning setting off.
            started.Host.Dialogs.TickNotAgain = true;
            Parameters(layer).DwellTime = new Dwell(10, TimeUnit.MicroSeconds);
            Assert.True(Page.TotalTimeIsTooLong);
            Assert.Equal("Warning", started.Host.Dialogs.Shown.Single().Title);
            Assert.False(started.Plugin.SettingsService.Settings.Acquisition.DisplayCriticalAcquisitionTimeWarning);

            // Dropping below the limit and crossing it again still flags the time, but adds no
            // second dialog.
            Parameters(layer).DwellTime = new Dwell(1, TimeUnit.MicroSeconds);
            Parameters(layer).DwellTime = new Dwell(10, TimeUnit.MicroSeconds);
            Assert.True(Page.TotalTimeIsTooLong);
            Assert.Single(started.Host.Dialogs.Shown);
        }

        [Fact]
        public void TheTileSetGoesToTheMicroscopeAndComesBackFromIt()
        {
            var layer = SelectTileSet(beamType: BeamType.Ion);
            // Sending is possible only once the microscope is connected.
            Assert.False(Page.ToMicroscopeCommand.CanExecute(null));
            started.Microscope.IsConnected = true;
            Assert.True(Page.ToMicroscopeCommand.CanExecute(null));

            layer.TileHfw = new BaseLength(50e-6);
            // The command runs in the background, and CanExecute turning true again marks its end;
            // the beam and HFW are then on the microscope.
            Page.ToMicroscopeCommand.Execute(null);
            Assert.True(Started.WaitFor(() => Page.ToMicroscopeCommand.CanExecute(null)));
            Assert.Equal(BeamType.Ion, started.Microscope.CurrentBeamType);
            Assert.Equal(50e-6, started.Microscope.GetHfw(BeamType.Ion).Meters, 12);
            // The only dialog so far is a waiting dialog, shown without a cancel button and closed
            // once the work ended.
            var waiting = (WaitingDialog)started.Host.Dialogs.Shown.Single().Content;
            Assert.False(waiting.IsCancelVisible);
            Assert.False(waiting.IsOpen);

            // Reading back copies the microscope's 80 µm ion HFW into the layer.
            started.Microscope.SetHfw(BeamType.Ion, 80e-6);
            Page.FromMicroscopeCommand.Execute(null);
            Assert.True(Started.WaitFor(() => Page.FromMicroscopeCommand.CanExecute(null)));
            Assert.Equal(80e-6, layer.TileHfw.Meters, 12);

            // With an unsupported beam, sending fails; the fourth dialog of the test carries the
            // error text.
            Parameters(layer).BeamType = BeamType.MultiBeam;
            Page.ToMicroscopeCommand.Execute(null);
            Assert.True(Started.WaitFor(() => started.Host.Dialogs.Shown.Count == 4));
            Assert.Equal("Unable to apply grid settings to microscope.", started.Host.Dialogs.Shown[3].Text);

            // With a tile acquired, reading back is blocked but sending stays allowed. While the
            // layer's exclusive lock is held and a job is preempted, sending is blocked too.
            layer.Tiles[0].Acquired = true;
            started.Host.Selection.SelectLayer(layer);
            Assert.False(Page.FromMicroscopeCommand.CanExecute(null));
            Assert.True(Page.ToMicroscopeCommand.CanExecute(null));
            using (started.Host.LayerLocks[layer.Guid].WaitForExclusiveLock(TimeSpan.Zero))
            {
                started.Host.JobDirector.PreemptJob(new object());
                Assert.False(Page.ToMicroscopeCommand.CanExecute(null));
            }
        }

        [Fact]
        public void TheTemplateEditorWritesItsTemplateWithinTheMicroscopesLimits()
        {
            var layer = new TileLayer();
            var parameters = new SemAcquisitionParameters(BeamType.Electron);
            // A local fixture with two templates shadows the class field: one template carries
            // plug-in parameters, the other a plain object.
            var started = new Started(new TileSetTemplate(layer, parameters), new TileSetTemplate(new TileLayer(), new object()));
            var template = started.Plugin.TileSetTemplates[0];
            var foreign = started.Plugin.TileSetTemplates[1];
            // The template without plug-in parameters refuses to uncheck its frame count.
            foreign.NumberOfFramesChecked = false;
            Assert.True(foreign.NumberOfFramesChecked);
            var changes = new System.Collections.Generic.List<string>();
            template.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            // Connecting raises PropertyChanged for TileHfwMax, which then reads 2 mm for the
            // electron beam.
            started.Microscope.IsConnected = true;
            Assert.Equal(2e-3, template.TileHfwMax.GetValue(LinearUnit.Meters), 12);
            Assert.Contains(nameof(template.TileHfwMax), changes);

            // Each setter writes through to the shared layer or parameters: 4 by 3 gives 12 tiles,
            // and 15 % overlap is stored as 0.15.
            template.Rows = 3;
            template.Columns = 4;
            template.OverlapHorizontal = new Percentage(15);
            template.BeamType = BeamType.Ion;
            template.DwellTime = new Dwell(3, TimeUnit.MicroSeconds);
            template.NumberOfFrames = "4";
            Assert.Equal(12, layer.Tiles.Count);
            Assert.Equal(0.15, layer.HorizontalOverlap, 12);
            Assert.Equal(BeamType.Ion, parameters.BeamType);
            Assert.Equal(new Dwell(3, TimeUnit.MicroSeconds), parameters.DwellTime);
            Assert.Equal(4, parameters.MeaSettings.ReferenceNumberOfFrames);

            // Each value beyond the limits throws ValidationException.
            Assert.Throws<ValidationException>(() => template.TileHfw = Micrometers(5000));
            Assert.Throws<ValidationException>(() => template.Columns = 4000);
            Assert.Throws<ValidationException>(() => template.OverlapVertical = new Percentage(90));
            Assert.Throws<ValidationException>(() => template.DwellTime = new Dwell(2, TimeUnit.MilliSeconds));
            Assert.Throws<ValidationException>(() => template.NumberOfFrames = "300");

            // Unchecking tile HFW sets the layer's value to BaseLength.Empty.
            template.TileHfwChecked = false;
            Assert.Equal(BaseLength.Empty, layer.TileHfw);

            // TileHfwMax follows the template's beam, now ion: lowering the electron limits leaves
            // it at 2 mm, and lowering the ion limits gives 1 mm.
            started.Microscope.SetHfwLimits(BeamType.Electron, 1e-6, 1e-3);
            Assert.Equal(2e-3, template.TileHfwMax.GetValue(LinearUnit.Meters), 12);
            started.Microscope.SetHfwLimits(BeamType.Ion, 1e-6, 1e-3);
            Assert.Equal(1e-3, template.TileHfwMax.GetValue(LinearUnit.Meters), 12);
        }

        [Fact]
        public void TheSlicingJobListsTheCheckedTileSetsInTheUsersOrder()
        {
            var list = started.Plugin.TileLayerList;
            var changes = 0;
            list.ListOfTilelayersChanged += (sender, e) => changes++;
            // Four sets are named A to D, and the first three are checked for acquisition, giving
            // the list in that order.
            var layers = "ABCD".Select(name => SelectTileSet()).ToList();
            layers.ForEach(layer => layer.DisplayName = "ABCD"[layers.IndexOf(layer)].ToString());
            string Order() => string.Concat(list.SbfiModeTilesetsParameters.Select(p => p.DisplayName));
            layers.Take(3).ToList().ForEach(layer => Parameters(layer).IsSelectedForAcquisition = true);
            Assert.Equal("ABC", Order());

            // Moving the third entry up one gives ACB. Moving the first entry to index 5, past the
            // end, puts it last and gives CBA.
            list.MoveTilelayerJobInList(list.SbfiModeTilesetsParameters[2], -1);
            Assert.Equal("ACB", Order());
            list.MoveTilelayerJobToIndex(list.SbfiModeTilesetsParameters[0], 5);
            Assert.Equal("CBA", Order());
            // Clearing B's planned flag removes it, checking D appends it, and deleting C's layer
            // drops it; eight change events are expected in all.
            started.Plugin.ProjectHelper.JobAcquisitionSelectionService.SetFlag_IsPlannedForAcquisition(layers[1].Guid, false);
            Parameters(layers[3]).IsSelectedForAcquisition = true;
            Assert.Equal("CAD", Order());
            started.Host.Layers.DeleteLayer(layers[2]);
            Assert.Equal("AD", Order());
            Assert.Equal(8, changes);
        }
    }
}
