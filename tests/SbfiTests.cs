/*
 * Tests the SBFI parts of the SEM plugin against the Started fixture: the right panel's read-only
 * state, running, stopping and aborting the slicing job, the microtome status, the slicing plan,
 * the time estimate, the surface analysis area and the report preview. ReadyForSbfi brings the
 * fixture to a state where a job can start. AddSbfiTileSet adds a tile set with two energy levels,
 * whose depths feed the slicing plan. Job progress is read from the project's VsJobSettings, and
 * the asynchronous job is awaited by polling with Started.WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using Maps.Host;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Infrastructure.PublicStates;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels;
using Rendario.Applications.SAL.OptionalDevices;
using Rendario.Common.Metadata;
using Rendario.Types;
using Xunit;

namespace Tests
{
    public class SbfiTests
    {
        private readonly Started started = new Started();

        /// <summary>
        /// Read through the plugin on each access, so it reflects whatever project the test has
        /// opened.
        /// </summary>
        private VsJobSettings JobSettings => started.Plugin.ProjectHelper.SemProjectSettings.VsJobSettings;

        /// <summary>
        /// The host's dispatcher, passed to the view models that the tests build themselves.
        /// </summary>
        private IDispatcherService Dispatcher => started.Host.GetService<IDispatcherService>();

        /// <summary>A VolumeScope with its microtome ready and an SBFI project open.</summary>
        private void ReadyForSbfi(int slices)
        {
            started.Microscope.IsVolumeScope = true;
            started.Microscope.IsConnected = true;
            started.Microscope.Slicer.Ready = true;
            started.OpenProject();
            // Sets how many slices the job cuts before it ends.
            JobSettings.NumberOfSlicesToPerform = slices;
            started.Plugin.ProjectHelper.JobTypeService.JobType = JobType.SBFI;
        }

        /// <summary>
        /// Adds a tile set marked for acquisition, without selecting it. It has two energy levels
        /// at the given depths in nanometres, and its parameters are stored under the layer's Guid
        /// before the layer is added.
        /// </summary>
        private TileLayer AddSbfiTileSet(double depth1, double depth2)
        {
            var layer = new TileLayer { PluginGuid = PluginGuidHolder.Guid, DisplayName = "Stack" };
            var parameters = new SemAcquisitionParameters(BeamType.Electron) { IsSelectedForAcquisition = true };
            parameters.MeaSettings.NumberOfEnergyLevels = 2;
            parameters.MeaSettings.EnergyLevels[0].Depth = new Length(depth1, LinearUnit.Nanometers);
            parameters.MeaSettings.EnergyLevels[1].Depth = new Length(depth2, LinearUnit.Nanometers);
            started.Host.LayerData[layer.Guid] = parameters;
            started.Host.Layers.Add(layer);
            return layer;
        }

        [Fact]
        public void TheRightPanelIsReadOnlyWithoutAConnectedMicrotome()
        {
            var panel = started.Plugin.RightPanel;
            // The panel stays read-only until IsVolumeScope and IsConnected are both set.
            // Connecting alone is not enough.
            Assert.True(panel.IsReadonly);
            started.Microscope.IsConnected = true;
            Assert.True(panel.IsReadonly);
            started.Microscope.IsVolumeScope = true;
            // The connection is set again after the scope type changes.
            started.Microscope.IsConnected = true;
            Assert.False(panel.IsReadonly);
        }

        [Fact]
        public void TheSbfiJobCutsTheSlicesAndShowsItsProgress()
        {
            var progress = started.Plugin.RightPanel.SBFIProgressViewModel;
            var changes = new System.Collections.Generic.List<string>();
            // Subscribed before ReadyForSbfi, so that the availability change it causes is
            // recorded.
            progress.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            ReadyForSbfi(3);
            Assert.Contains(nameof(progress.IsAvailable), changes);
            // Built after setup. After the run it reports the same slice count as the panel's own
            // instance.
            var late = new SbfiProgressViewModel(started.Plugin.ProjectHelper, started.Plugin.JobEngine, started.Plugin.Xtui, started.Microscope, Dispatcher);
            var runStop = new StartStopSbfiJobViewModel(Dispatcher, started.Plugin.ProjectHelper, started.Plugin.JobEngine);
            Assert.True(S.SBFIJob_CanStart.V);
            // A disconnected microscope blocks the start, and reconnecting restores it.
            started.Microscope.IsConnected = false;
            Assert.False(S.SBFIJob_CanStart.V);
            started.Microscope.IsConnected = true;
            Assert.Equal("Run SBFI Job", runStop.StartStopJobTitle);

            runStop.StartStopJobCommand.Execute(null);
            // Waiting for slice 3 with the job no longer running means the job finished on its
            // own.
            Assert.True(Started.WaitFor(() => JobSettings.CurrentSliceInSBFIJob == 3 && !S.SBFIJob_IsRunning.V));
            Assert.Equal("3 / 3", progress.SlicingProgress_ValueStr);
            Assert.Equal(3, progress.UserNumberOfSlicesPerformed);
            Assert.Equal(3, late.UserNumberOfSlicesPerformed);
            // Three cuts total 150e-9 m, so each cut was 50e-9. The same depth shows as 0.150 μm,
            // and the last feed shows as 0.000 150 mm.
            Assert.Equal("0.150 μm", progress.UserDepthOfCuts_ValueStr);
            Assert.Equal("0.000 150 mm", progress.LastSlicedFeed_ValueStr);
            // The depth is rounded to 15 decimals to drop floating-point error before the
            // comparison.
            Assert.Equal((3, 150e-9), (started.Plugin.Xtui.SampleSlicingStatus.Slices, Math.Round(started.Plugin.Xtui.SampleSlicingStatus.Depth, 15)));
            Assert.Equal(JobState.Idle, started.Host.JobDirector.State);
            // With all three slices done, the job can't start again until more slices are asked
            // for.
            Assert.False(S.SBFIJob_CanStart.V);

            JobSettings.NumberOfSlicesToPerform = 5;
            Assert.True(S.SBFIJob_CanStart.V);
            // The reset commands zero both the panel's count and the slicing status read back from
            // Xtui.
            progress.ResetUserNumberOfSlicesPerformedCommand.Execute(null);
            progress.ResetUserDepthOfCutsCommand.Execute(null);
            Assert.Equal(0, progress.UserNumberOfSlicesPerformed);
            Assert.Equal((0, 0.0), started.Plugin.Xtui.SampleSlicingStatus);
        }

        [Fact]
        public void StoppingTheJobEndsItBeforeItsNextCut()
        {
            // No run will reach this slice count, so only the stop and abort commands end the job.
            ReadyForSbfi(1000000);
            var progress = started.Plugin.RightPanel.SBFIProgressViewModel;
            // Started through the host's job director rather than through the panel command.
            started.Host.JobDirector.Start();
            Assert.True(Started.WaitFor(() => JobSettings.CurrentSliceInSBFIJob > 0));
            Assert.True(started.Plugin.ProcessingSetup.IsSbfiJobRunning);
            Assert.False(started.Plugin.ProcessingSetup.CanChangeParameters);
            Assert.True(progress.AbortJobCommand.CanExecute(null));
            Assert.True(progress.StopBeforeCutCommand.CanExecute(null));

            // After the stop, the job director has no current job and a new start is allowed.
            progress.StopBeforeCutCommand.Execute(null);
            Assert.True(Started.WaitFor(() => !S.SBFIJob_IsRunning.V));
            var cut = JobSettings.CurrentSliceInSBFIJob;
            // At least one cut happened, and the job stopped well short of its target.
            Assert.InRange(cut, 1, 999999);
            Assert.Null(started.Host.JobDirector.CurrentJob);
            Assert.True(S.SBFIJob_CanStart.V);

            started.Host.JobDirector.Start();
            // The restarted job counts on past the slice it stopped at.
            Assert.True(Started.WaitFor(() => JobSettings.CurrentSliceInSBFIJob > cut));
            progress.AbortJobCommand.Execute(null);
            Assert.True(Started.WaitFor(() => !S.SBFIJob_IsRunning.V));
            Assert.False(progress.AbortJobCommand.CanExecute(null));
        }

        [Fact]
        public void TheMicrotomeStatusFollowsTheAxesAndTheEncoders()
        {
            started.Microscope.IsVolumeScope = true;
            // A volume scope that isn't connected reports Not Available.
            Assert.Equal("Not Available", started.Plugin.RightPanel.MicrotomeStatusViewModel.Status_str);
            started.Microscope.IsConnected = true;
            var status = started.Plugin.RightPanel.MicrotomeStatusViewModel;
            Assert.Equal("Ready", status.Status_str);
            Assert.False(status.IsInTrouble);

            // A feed of 100e-9 shows on the feed axis as 0.000 100 mm.
            started.Microscope.Slicer.Cut(100e-9, 1e-3);
            Assert.Equal("0.000 100 mm", status.FeedAxis_str);
            // Knife motion replaces Ready in the status. Disabled encoders replace motion in the
            // status and raise the trouble flag.
            started.Microscope.OptionalDevices.Slicer.Knife.SetState(SlicerAxisState.Moving);
            Assert.Equal("Moving", status.Status_str);
            started.Microscope.OptionalDevices.Slicer.IsEnabled.Set(false);
            Assert.Equal("Encoders Disabled", status.Status_str);
            Assert.True(status.IsInTrouble);
        }

        [Fact]
        public void TheSlicingPlanDrawsTheCutsDownToTheDeepestOpticalSliceAndWarnsWhenIrregular()
        {
            started.OpenProject();
            // The 60e-9 slice thickness is drawn as the single primary slice below.
            JobSettings.SliceThickness = 60e-9;
            var plan = started.Plugin.RightPanel.SlicingPlanViewModel;
            var layer = AddSbfiTileSet(10, 40);
            started.Host.Selection.SelectLayer(layer);
            Assert.Equal("Stack", plan.CurrentTilesetName);
            // Depths are compared rounded to six decimals. The secondary slices are the two
            // energy-level depths, 10 and 40, and one primary slice of 60 reaches below the deeper
            // one.
            Assert.Equal(new double[] { 10, 40 }, plan.SliceGraphicsViewModel.SecondarySlicesList.Select(d => Math.Round(d, 6)));
            Assert.Equal(new double[] { 60 }, plan.SliceGraphicsViewModel.PrimarySlicesList.Select(d => Math.Round(d, 6)));
            Assert.False(plan.IrregularSlicesWarningViewModel.IsIrregular);

            // Depths of 10 and 30 against the same 60 thickness are flagged as irregular.
            var irregular = AddSbfiTileSet(10, 30);
            started.Host.Selection.SelectLayer(irregular);
            Assert.True(plan.IrregularSlicesWarningViewModel.IsIrregular);
        }

        [Fact]
        public void TheSbfiTimeCountsTheSlicesLeftOfEachTileSetInTheJob()
        {
            started.OpenProject();
            var layer = AddSbfiTileSet(10, 40);
            // Two columns give two tiles.
            layer.ResizeWithMask(2, 1);
            JobSettings.NumberOfSlicesToPerform = 10;
            // Four of ten slices done leaves six. The expected total is 6 × 2 × 2 × 393216 pixels
            // × 1e-6 s = 9.437184 s, checked to six decimals.
            JobSettings.CurrentSliceInSBFIJob = 4;
            // 768 x 512 pixels at 1 µs, two tiles of two energy levels, six slices left.
            Assert.Equal(6 * 2 * 2 * 768 * 512 * 1e-6, started.Plugin.TileLayerManager.EstimateSBFITotalAcquisitionTime().TotalSeconds, 6);
        }

        [Fact]
        public void TheSurfaceAnalysisAreaEnclosesTheSbfiTileSetsAndIsReplacedOnlyAfterAsking()
        {
            started.OpenProject();
            var first = AddSbfiTileSet(10, 40);
            var parameters = (SemAcquisitionParameters)started.Host.LayerData[first.Guid];
            // Energy level 0 is the reference, at 2000 V, which the area later reports as 2.000
            // keV.
            parameters.MeaSettings.ReferenceEnergyIndex = 0;
            parameters.MeaSettings.EnergyLevels[0].BeamHighVoltage = new Volt(2000, VoltUnit.Volts);
            parameters.VsAcquisitionParameters.UseCustomBeamCurrent = true;
            // The tile set sits at x = 1e-3, which is where the area's origin is expected.
            first.Origin = new Rendario.Applications.Perseus.Base.Types.Position(new Rendario.Applications.Perseus.Base.Types.Length(1e-3),
                new Rendario.Applications.Perseus.Base.Types.Length(0), null, null, null, null);
            started.Plugin.SettingsService.Settings.DebrisAnalysis.CreateDebrisAreaOnCurrentScanrotation = true;
            var debris = new DebrisSettingsDetailsViewModel(started.Microscope, started.Plugin.ProjectHelper, Dispatcher, started.Host.Layers, new Editable());
            // This dwell is replaced during construction by the stored debris analysis values of
            // 2e-6 and four frames.
            debris.DwellTime = new Dwell(5, TimeUnit.MicroSeconds);
            (started.Plugin.SettingsService.Settings.DebrisAnalysis.DwellTime, started.Plugin.SettingsService.Settings.DebrisAnalysis.FrameCount) = (2e-6, 4);

            // Constructing the area loads the stored dwell and frame count into the view model,
            // overriding the 5 µs set above.
            debris.ConstructDebrisTilesetCommand.Execute(null);
            Assert.Equal((2e-6, 4), (debris.DwellTime.RawValue, debris.Frames));
            // A dwell set after construction goes into the job's surface analysis area parameters.
            debris.DwellTime = new Dwell(5, TimeUnit.MicroSeconds);
            Assert.Equal(5e-6, JobSettings.SurfaceAnalysisAreaParameters.DwellTime, 12);
            var area = started.Host.Layers.Layers.OfType<AnnotationLayer>().Single(layer => layer.Group.Name == "Surface Analysis");
            Assert.Equal("Surface Analysis", area.Group.Name);
            Assert.Equal(1e-3, area.Origin.X.Value.Meters, 9);
            // The area encloses the tile set's full width and height, each plus 1e-5.
            Assert.Equal(first.TotalHfw.Meters + 1e-5, area.Width, 9);
            Assert.Equal(first.TotalVfw.Meters + 1e-5, area.Height, 9);
            Assert.Equal("2.000 keV", debris.Energy_str);
            // The area's beam current is copied from energy level 0.
            Assert.Equal(parameters.MeaSettings.EnergyLevels[0].BeamCurrent.RawValue, ((SurfaceAnalysisAreaParameters)JobSettings.SurfaceAnalysisAreaParameters).BeamCurrent);
            Assert.True(started.Plugin.ProjectHelper.IsSurfaceAnalysisAreaDefined());

            // An area already exists and no answer is queued, so a Warning dialog is shown and the
            // same area instance stays.
            debris.ConstructDebrisTilesetCommand.Execute(null);
            Assert.Equal("Warning", started.Host.Dialogs.Shown.Single().Title);
            Assert.Same(area, started.Host.Layers.Layers.OfType<AnnotationLayer>().Single(layer => layer.Group.Name == "Surface Analysis"));

            // After the tile field is narrowed and Yes is answered, the area is rebuilt at 81e-6
            // by 54e-6.
            first.TileHfw = new Rendario.Applications.Perseus.Base.Types.Length(30e-6);
            started.Host.Dialogs.Answers.Enqueue(Result.Yes);
            debris.ConstructDebrisTilesetCommand.Execute(null);
            area = started.Host.Layers.Layers.OfType<AnnotationLayer>().Single(layer => layer.Group.Name == "Surface Analysis");
            Assert.Equal(81e-6, area.Width, 9);
            Assert.Equal(54e-6, area.Height, 9);

            debris.Frames = 4;
            Assert.Equal(4, JobSettings.SurfaceAnalysisAreaParameters.FrameCount);
            // A 10 µs dwell is rejected, while 5 µs was accepted.
            Assert.Throws<ValidationException>(() => debris.DwellTime = new Dwell(10, TimeUnit.MicroSeconds));
        }

        [Fact]
        public void TheProjectMenuPreviewsTheReportOnlyWhenItExists()
        {
            var project = started.OpenProject();
            started.Host.Projects.SelectedProjects.Add(project);
            // No report exists yet in the project folder, so preview is disabled.
            Assert.False(started.Plugin.CreateProjectMenu(Guid.Empty).ShowHtmlPreviewCommand.CanExecute(null));
            // Creating Report/index.html under the project folder enables preview. A new menu is
            // created so that the state is read again.
            Directory.CreateDirectory(Path.Combine(project.FolderPath, "Report"));
            File.WriteAllText(Path.Combine(project.FolderPath, "Report", "index.html"), "<html/>");
            Assert.True(started.Plugin.CreateProjectMenu(Guid.Empty).ShowHtmlPreviewCommand.CanExecute(null));
        }

        /// <summary>
        /// Reports the job parameters as always editable to DebrisSettingsDetailsViewModel.
        /// </summary>
        private class Editable : IVolumeScopeJobParametersEditable
        {
            public bool VolumeScopeJobParametersEditable => true;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        }
    }
}
