/*
 * Xunit tests that drive the SEM plugin's toolbar through a `Started` fixture and assert how it
 * reacts to the fake microscope and host. The tests cover beam selection, the beam control's
 * enabled and visible states, the Z-stack open command and the block-face job toggle. Each test
 * changes microscope or host state first and then reads the toolbar, so the assertions check that
 * the toolbar follows those changes.
 */
using Maps.Host;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Common.Metadata;
using Xunit;

namespace Tests
{
    public class ToolbarTests
    {
        /// <summary>
        /// xUnit creates a new test-class instance for every test, so each test starts from its own
        /// fresh, disconnected fixture.
        /// </summary>
        private readonly Started started = new Started();

        [Fact]
        public void ChoosingABeamSetsTheMicroscopesBeamOnlyWhenConnected()
        {
            var toolbar = started.Plugin.Toolbar;
            // Both beams are offered, with Electron listed before Ion.
            Assert.Equal(new[] { BeamType.Electron, BeamType.Ion }, System.Linq.Enumerable.ToArray(toolbar.AvailableBeams));

            toolbar.CurrentBeam = BeamType.Ion;
            // While disconnected, choosing Ion is ignored, and the microscope stays on Electron.
            Assert.Equal(BeamType.Electron, started.Microscope.CurrentBeamType);

            started.Microscope.IsConnected = true;
            toolbar.CurrentBeam = BeamType.Electron;
            // The toolbar passes through Electron before Ion, so the final assignment differs from
            // the one made while disconnected.
            toolbar.CurrentBeam = BeamType.Ion;
            Assert.Equal(BeamType.Ion, started.Microscope.CurrentBeamType);

            started.Microscope.CurrentBeamType = BeamType.Electron;
            // Binding works the other way too: a beam change on the microscope shows up in the
            // toolbar.
            Assert.Equal(BeamType.Electron, toolbar.CurrentBeam);
        }

        [Fact]
        public void TheBeamChoiceIsEnabledWhenConnectedAndUnlockedAndShownWhenTheMicroscopeIsThere()
        {
            var toolbar = started.Plugin.Toolbar;
            Assert.False(toolbar.CurrentBeamEnabled);
            Assert.False(toolbar.CurrentBeamVisible);

            started.Microscope.IsConnected = true;
            Assert.True(toolbar.CurrentBeamEnabled);
            Assert.True(toolbar.IsMicroscopeAvailable);
            Assert.True(toolbar.CurrentBeamVisible);

            started.Host.Lock.IsLocked = true;
            // A host lock disables the choice even while connected, so enabling needs both a
            // connection and no lock.
            Assert.False(toolbar.CurrentBeamEnabled);
        }

        [Fact]
        public void OpenZStackWorksOnlyOnAZStackTileLayer()
        {
            var command = started.Plugin.Toolbar.ZStackOpenCommand;
            var raised = 0;
            // Counts notifications so the test can check that each change of the current layer
            // re-raises CanExecuteChanged.
            command.CanExecuteChanged += (s, e) => raised++;
            Assert.False(command.CanExecute(null));

            started.Host.Selection.CurrentLayer = new TileLayer();
            // A tile layer without plane infos is not treated as a Z-stack.
            Assert.False(command.CanExecute(null));
            started.Host.Selection.CurrentLayer = new TileLayer { PlaneInfos = { 1, 2, 3, 4 } };
            Assert.True(command.CanExecute(null));
            // Two notifications are expected, one for each assignment to CurrentLayer.
            Assert.Equal(2, raised);

            command.Execute(null);
            Assert.True(started.Host.ZStackBrowser.IsOpen);
        }

        [Fact]
        public void TheSbfiToggleSwitchesJobTypeLayoutAndProcessing()
        {
            var toggle = started.Plugin.Toolbar.SbfiToggleViewModel;
            started.Microscope.IsVolumeScope = true;
            started.Microscope.IsConnected = true;
            Assert.True(toggle.IsVisible);
            Assert.False(toggle.IsEnabled);
            // Connected and on a volume scope, the toggle is shown but stays disabled, with this
            // tooltip, until the slicer reports ready.
            Assert.Equal("The microtome is not ready.", toggle.Tooltip);

            started.Microscope.Slicer.Ready = true;
            Assert.True(toggle.IsEnabled);
            toggle.IsJobSBFIChecked = true;
            Assert.True(toggle.IsJobSBFI);
            // Checking the toggle switches the host to the volume-scope layout.
            Assert.Same(started.Host.Layout.VolumeScopeLayout, started.Host.Layout.CurrentLayout);

            started.Host.Workflow.StartWorkflow(new VolumeScopeWorkflow());
            toggle.IsJobSBFIChecked = false;
            Assert.False(started.Host.Workflow.WorkflowInProgress);
            // Unchecking ends the running workflow and restores the default layout.
            Assert.Same(started.Host.Layout.DefaultLayout, started.Host.Layout.CurrentLayout);

            started.Plugin.ProjectHelper.JobTypeService.JobType = JobType.SBFI;
            toggle.SetSbfiJob(true);
            // SetSbfiJob(true) succeeds once the project's job type service already reports SBFI.
            Assert.True(toggle.IsJobSBFI);
        }

        [Fact]
        public void TheJobTypeIsLockedWhileABlockFaceJobRuns()
        {
            var toggle = started.Plugin.Toolbar.SbfiToggleViewModel;
            started.Microscope.IsVolumeScope = true;
            started.Microscope.IsConnected = true;
            started.Microscope.Slicer.Ready = true;

            started.Host.JobDirector.PreemptJob(new SbfiJob());

            Assert.False(toggle.CanChangeJobType);
            // A preempted block-face job locks the job type and disables the toggle, even though
            // the slicer is ready.
            Assert.False(toggle.IsEnabled);
        }

        /// <summary>
        /// An empty implementation whose type alone is what PreemptJob receives in the lock test.
        /// </summary>
        private class SbfiJob : ISbfiJobParamaters
        {
        }
    }
}
