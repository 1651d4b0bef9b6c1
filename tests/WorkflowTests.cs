/*
 * Xunit tests that build the plugin around a one-layer "Block face" template, open a project and
 * then work through the VolumeScope workflow's steps. The tests cover the overview, scan settings,
 * tile-set copying, the run-job settings, layer stepping and data visualisation. Tile layers made
 * through the helper go into the host's layer list, and their acquisition parameters are stored in
 * LayerData under the layer's Guid. The plugin's steps read those parameters back from there.
 * Steps that run asynchronously are polled with Started.WaitFor until their effect shows.
 */
using System;
using System.Linq;
using Maps.Host;
using Plugin.SEM.Infrastructure.PublicStates;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using Rendario.Common.Metadata;
using Rendario.Types;
using Xunit;
using Base = Rendario.Applications.Perseus.Base.Types;

namespace Tests
{
    /// <summary>
    /// The VolumeScope workflow's steps that load without WPF, as SemPlugin makes them.
    /// </summary>
    public class WorkflowTests
    {
        /// <summary>
        /// The template layer's display name "Block face" is the value the tests store as the
        /// high-vacuum default template. Its 2×2 grid, set in the constructor, reappears as the
        /// aligning tile set's size.
        /// </summary>
        private readonly TileLayer templateLayer = new TileLayer { PluginGuid = PluginGuidHolder.Guid, DisplayName = "Block face", TileHfw = new Base.Length(50e-6) };
        private readonly SemAcquisitionParameters templateParameters = new SemAcquisitionParameters(BeamType.Electron);
        private readonly Started started;

        public WorkflowTests()
        {
            templateLayer.ResizeWithMask(2, 2);
            templateParameters.MeaSettings.NumberOfEnergyLevels = 1;
            templateParameters.MeaSettings.ReferenceEnergyIndex = 0;
            // One energy level at 2000 V and 400 pA; the scan-settings test expects exactly these
            // values on the microscope afterwards.
            templateParameters.MeaSettings.EnergyLevels[0].BeamHighVoltage = new Volt(2000, VoltUnit.Volts);
            templateParameters.MeaSettings.EnergyLevels[0].BeamCurrent = new Ampere(400e-12, AmpereUnit.Ampere);
            templateParameters.DwellTime = new Dwell(3, TimeUnit.MicroSeconds);
            var template = new TileSetTemplate(templateLayer, templateParameters);
            // The template is passed to the fixture, made the active template and only then is the
            // project opened, so the project opens with the template already active.
            started = new Started(template);
            Host.Templates.ActivateTemplate = template;
            started.OpenProject();
        }

        private HostServices Host => started.Host;

        /// <summary>
        /// The parameters are stored under the layer's Guid before the layer is added, so they are
        /// already there when the layer is added. LineIntegration 2 and the 40 µm HFW are the
        /// values the run-job tests read back.
        /// </summary>
        private TileLayer TileSet(string name, bool checkedForAcquisition)
        {
            var layer = new TileLayer { PluginGuid = PluginGuidHolder.Guid, DisplayName = name, TileHfw = new Base.Length(40e-6) };
            Host.LayerData[layer.Guid] = new SemAcquisitionParameters(BeamType.Electron) { IsSelectedForAcquisition = checkedForAcquisition, LineIntegration = 2 };
            Host.Layers.Add(layer);
            return layer;
        }

        [Fact]
        public void TheStepsAreLabelledInTheWorkflowsOrder()
        {
            // The step names must match this order exactly, not only as a set.
            Assert.Equal(new[] { "Overview", "Data Definition", "Z-Stack Definition", "Run Job", "Data Visualization" },
                started.Plugin.WorkflowSteps.Select(step => step.DisplayName));
        }

        [Fact]
        public void TheOverviewOpensTheUserGuidanceThatTheSettingsName()
        {
            var guidance = started.Plugin.Overview.OpenUserGuidanceCommand;
            Assert.False(guidance.CanExecute(null));
            started.Microscope.IsConnected = true;
            // The guidance command can run only once the microscope is connected.
            Assert.True(guidance.CanExecute(null));
            started.Plugin.SettingsService.Settings.XtuiSettings.ApproachWorkflowPage = "Focus";

            guidance.Execute(null);
            // The page name from the XTUI settings is passed on with the fixed "Sample Approach"
            // guidance.
            Assert.Equal(("Sample Approach", "Focus"), started.Plugin.Xtui.UserGuidance);
        }

        [Fact]
        public void ScanSettingsComeFromTheActiveTemplateWhenTheVacuumModeHasADefault()
        {
            started.Microscope.IsConnected = true;
            var settings = started.Plugin.SettingsService.Settings;
            var setScanSettings = started.Plugin.Overview.SetScanSettingsCommand;
            Assert.False(setScanSettings.CanExecute(null));
            settings.TemplatesSettings.DefaultTemplates[VacuumMode.HighVacuum] = "Block face";
            settings.DefaultScanRotation_deg = 15;
            // The command becomes executable once a default template is named for high vacuum.
            Assert.True(setScanSettings.CanExecute(null));

            setScanSettings.Execute(null);
            // Applying the settings runs in the background, so the test polls until the progress
            // dialog titled "Applying scan conditions" is shown and closed.
            Assert.True(Started.WaitFor(() => Host.Dialogs.Shown.Any(dialog => dialog.Title == "Applying scan conditions" && !((ProgressDialog)dialog.Content).IsOpen)));
            Assert.Equal(2000, started.Microscope.GetBeamHighVoltage(BeamType.Electron));
            Assert.Equal(400e-12, started.Microscope.GetBeamCurrent(BeamType.Electron));
            // The rotation, 15°, comes from the settings and not from the template.
            Assert.Equal(15, started.Microscope.GetScanRotationDeg(BeamType.Electron));
            // 3 µs is 3e-6 s, so the comparison uses 12 decimal places.
            Assert.Equal(3e-6, started.Microscope.GetDwell(BeamType.Electron).RawValue, 12);

            Host.Templates.ActivateTemplate = null;
            setScanSettings.Execute(null);
            // With no active template the command reports failure in a dialog instead of throwing.
            Assert.True(Started.WaitFor(() => Host.Dialogs.Shown.Any(dialog => dialog.Text == "Cannot set scan settings.")));
        }

        [Fact]
        public void AnOverviewMakesTheAligningTileSetWhereTheStageIsAndGoesThere()
        {
            started.Microscope.IsConnected = true;
            started.Plugin.SettingsService.Settings.TemplatesSettings.DefaultTemplates[VacuumMode.HighVacuum] = "Block face";
            started.Microscope.Stage.CurrentMechanicalPosition = new Base.Position(new Base.Length(1e-3), new Base.Length(2e-3), new Base.Length(0), new Base.Angle(30), new Base.Angle(0), new Base.Angle(0));
            started.Microscope.SetHfw(BeamType.Electron, 80e-6);

            started.Plugin.Overview.TakeOverviewAndCreateTilesetCommand.Execute(null);
            // The overview creates its layer asynchronously, so the test waits until the current
            // layer is a tile layer named "AligningTileset".
            Assert.True(Started.WaitFor(() => Host.Selection.CurrentLayer is TileLayer layer && layer.DisplayName == "AligningTileset"));
            var aligning = (TileLayer)Host.Selection.CurrentLayer;
            // The origin copies the stage's X, Y and rotation: 1 mm, 2 mm and 30°.
            Assert.Equal((1e-3, 2e-3, 30.0), (aligning.Origin.X.Value.Meters, aligning.Origin.Y.Value.Meters, aligning.Origin.R.Value.Degrees));
            Assert.Equal((2u, 2u), (aligning.Columns, aligning.Rows));
            // The aligning tile set is not checked for acquisition.
            Assert.False(((SemAcquisitionParameters)Host.LayerData[aligning.Guid]).IsSelectedForAcquisition);
            // The viewer is centred on the stage position and is as wide as the 80 µm HFW set
            // before.
            Assert.Equal((1e-3, 2e-3, 80e-6), (Host.Viewer.View.CenterX, Host.Viewer.View.CenterY, Host.Viewer.View.Width));
            Assert.True(System.IO.File.Exists(Host.Layers.Layers.OfType<ImageLayer>().Single(layer => layer.Name == "Snapshot").ImagePath));
            // Afterwards, the microscope's HFW equals the aligning tile set's total HFW.
            Assert.Equal(aligning.TotalHfw.Meters, started.Microscope.GetHfw(BeamType.Electron).Meters, 12);
            // The command becomes executable again once the overview has finished.
            Assert.True(Started.WaitFor(() => started.Plugin.Overview.TakeOverviewAndCreateTilesetCommand.CanExecute(null)));
        }

        [Fact]
        public void AnOffsetCopyKeepsTheGridAndTheParametersAtItsPosition()
        {
            var source = TileSet("Block", true);
            source.ResizeWithMask(3, 1);
            var parameters = (SemAcquisitionParameters)Host.LayerData[source.Guid];
            parameters.MeaSettings.NumberOfEnergyLevels = 2;
            parameters.MeaSettings.SetMeaEnergyUseFlag(1, false);
            parameters.ScanInterlacing = 3;
            (parameters.VsAcquisitionParameters.UseBeamMode, parameters.VsAcquisitionParameters.BeamMode) = (true, Rendario.Applications.SAL.BeamMode.Acceleration);
            parameters.VsAcquisitionParameters.Quads[2].Enabled = true;
            parameters.VsAcquisitionParameters.ReferenceQuad = parameters.VsAcquisitionParameters.Quads[2];

            // The copy is placed at (3 mm, −1 mm), while the source keeps its own origin.
            var copy = started.Plugin.ProjectHelper.CopyAndUpdateTileLayer(source, new Base.Position(3e-3, -1e-3));
            var copied = (SemAcquisitionParameters)Host.LayerData[copy.Guid];
            Assert.Equal((3e-3, -1e-3), (copy.Origin.X.Value.Meters, copy.Origin.Y.Value.Meters));
            Assert.Equal(3u, copy.Columns);
            // The parameters are a separate object, not a shared reference.
            Assert.NotSame(parameters, copied);
            // Two levels with level 1 switched off give the used-positions array [true, false].
            Assert.Equal(new[] { true, false }, copied.MeaSettings.UsedEnergyPositions);
            Assert.True(copied.IsSelectedForAcquisition);
            Assert.Equal(3u, copied.ScanInterlacing);
            Assert.Equal(Rendario.Applications.SAL.BeamMode.Acceleration, copied.VsAcquisitionParameters.BeamMode);
            // The reference quad points into the copy's own Quads list, not into the source's.
            Assert.Same(copied.VsAcquisitionParameters.Quads[2], copied.VsAcquisitionParameters.ReferenceQuad);
            Assert.True(copied.VsAcquisitionParameters.Quads[2].Enabled);
        }

        [Fact]
        public void TheRunJobStepWritesTheJobSettingsToTheProject()
        {
            var runJob = started.Plugin.RunJob;
            var settings = started.Plugin.ProjectHelper.SemProjectSettings.VsJobSettings;
            runJob.NumberOfSlicesToPerform = 30;
            Assert.Equal(30, settings.NumberOfSlicesToPerform);
            runJob.NumberOfSlicesToPerform = -1;
            // A negative slice count is refused, and the stored value stays at 30.
            Assert.Equal(30, settings.NumberOfSlicesToPerform);

            settings.CurrentSliceInSBFIJob = 10;
            // The finally block clears this flag again even if an assertion throws.
            S.SBFIJob_IsRunning.V = true;
            try
            {
                runJob.NumberOfSlicesToPerform = 5;
                // While the flag is set and the current slice is 10, a count of 5 is refused and
                // 12 is accepted.
                Assert.Equal(30, settings.NumberOfSlicesToPerform);
                runJob.NumberOfSlicesToPerform = 12;
                Assert.Equal(12, settings.NumberOfSlicesToPerform);
            }
            finally
            {
                S.SBFIJob_IsRunning.V = false;
            }

            // Values are rounded to 9 places to avoid floating-point noise.
            Assert.Equal(new[] { 0.1, 0.3, 1.0, 3.0 }, runJob.CuttingVelocities.Select(v => Math.Round(v, 9)));
            runJob.CuttingVelocity = 3;
            // The view model's value 3 is stored as 3e-3, a factor of 1000.
            Assert.Equal(3e-3, settings.CuttingVelocity, 12);
            runJob.CheckDebrisAfterCut = true;
            Assert.True(settings.CheckDebrisAfterCut);
        }

        [Fact]
        public void TheRunJobStepStepsThroughTheCheckedTileSetsAndShowsTheSelectedOne()
        {
            var first = TileSet("First", true);
            TileSet("Unchecked", false);
            var second = TileSet("Second", true);
            var runJob = started.Plugin.RunJob;
            var raised = new System.Collections.Generic.List<string>();
            runJob.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            Host.Workflow.StartWorkflow(started.Plugin.Workflow);
            // Starting the workflow already raises a change of AvailableLayersCount.
            Assert.Contains(nameof(runJob.AvailableLayersCount), raised);

            Host.Selection.SelectLayer(first);
            // Only the two checked layers count, and the index is one-based: selecting the first
            // gives 1.
            Assert.Equal((2, 1), (runJob.AvailableLayersCount, runJob.CurrentLayerIndex));
            runJob.SetNextLayerCommand.Execute(null);
            Assert.Same(second, Host.Selection.CurrentLayer);
            runJob.SetNextLayerCommand.Execute(null);
            // Stepping wraps around: Next from the last layer goes back to the first, and Previous
            // from the first goes to the last.
            Assert.Same(first, Host.Selection.CurrentLayer);
            runJob.SetPreviousLayerCommand.Execute(null);
            Assert.Same(second, Host.Selection.CurrentLayer);

            var info = runJob.TilesetInfoViewModel;
            Assert.Equal(("Second", 2.0), (info.Name, info.LineIntegration));
            // The expected pixel size is the 40 µm tile HFW divided by the tile's pixel width and
            // multiplied by 1e9 to give nanometres.
            Assert.Equal(40e-6 / second.TilePixelWidth * 1e9, info.PixelSize, 9);

            raised.Clear();
            started.Plugin.ProjectHelper.JobAcquisitionSelectionService.SetFlag_IsPlannedForAcquisition(first.Guid, false);
            Assert.Contains(nameof(runJob.AvailableLayersCount), raised);
            // Clearing the acquisition flag of one layer notifies the step and leaves one
            // available layer.
            Assert.Equal(1, runJob.AvailableLayersCount);
        }

        [Fact]
        public void DataVisualisationOpensTheZStackOfASelectedTileSet()
        {
            var open = started.Plugin.DataVisualization.OpenZStackCommand;
            // Without a selected tile set there is nothing to open, so the command cannot run.
            Assert.False(open.CanExecute(null));
            Host.Selection.SelectLayer(TileSet("Block", true));
            Assert.True(open.CanExecute(null));
            open.Execute(null);
            Assert.True(Host.ZStackBrowser.IsOpen);
        }
    }
}
