/*
 * Checks the plugin's main menu against the test host and simulated microscope. The snapshot
 * command copies the live field width into the preview settings and runs a job, and its enable
 * state follows connection, project, lock and jobs. Sample-plane commands ask through dialogs
 * answered from Host.Dialogs.Answers. Option toggles write through to the plugin settings, and the
 * data-browser and XTUI import commands are also covered. Each test starts from a fresh Started
 * and opens a project or connects the microscope only when it needs one.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Maps.Host;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.MEA.Jobs;
using Rendario.Common.Metadata;
using LinearUnit = Rendario.Types.LinearUnit;
using Xunit;

namespace Tests
{
    public class MainMenuTests
    {
        private readonly Started started = new Started();

        [Fact]
        public void SnapshotTakesTheLiveFieldWidthIntoThePreviewSettingsAndRunsTheJob()
        {
            started.Microscope.IsConnected = true;
            started.OpenProject();
            // The live 60 µm electron HFW is written into the electron preview settings before the
            // snapshot job runs.
            started.Microscope.SetHfw(BeamType.Electron, 60e-6);
            var menu = started.Plugin.MainMenu;

            menu.SnapshotCommand.Execute(null);

            var preview = started.Plugin.SettingsService.Settings.PreviewSettings.First(p => p.BeamType == BeamType.Electron);
            Assert.Equal(60e-6, preview.Hfw.GetValue(LinearUnit.Meters), 12);
            Assert.True(Started.WaitFor(() => started.Host.Layers.Layers.OfType<ImageLayer>().Any() && started.Host.JobDirector.CurrentJob == null));
            var snapshot = started.Host.Layers.Layers.OfType<ImageLayer>().Single();
            Assert.Equal(60e-6, snapshot.Fov.Width, 12);
            // The snapshot is 60 µm wide and 40 µm high, a 768:512 aspect.
            Assert.Equal(40e-6, snapshot.Fov.Height, 12);
            Assert.True(menu.SnapshotCommand.CanExecute(null));

            // After switching to the ion beam at 150 µm, the next snapshot uses the ion width.
            started.Microscope.CurrentBeamType = BeamType.Ion;
            started.Microscope.SetHfw(BeamType.Ion, 150e-6);
            menu.SnapshotCommand.Execute(null);
            Assert.True(Started.WaitFor(() => started.Host.Layers.Layers.OfType<ImageLayer>().Count() == 2 && started.Host.JobDirector.CurrentJob == null));
            Assert.Equal(150e-6, started.Host.Layers.Layers.OfType<ImageLayer>().Last().Fov.Width, 12);
        }

        [Fact]
        public void SnapshotIsEnabledOnlyWhenConnectedUnlockedIdleAndWithAProject()
        {
            var menu = started.Plugin.MainMenu;
            var raised = 0;
            // Counts CanExecuteChanged events.
            menu.SnapshotCommand.CanExecuteChanged += (s, e) => raised++;
            Assert.False(menu.SnapshotCommand.CanExecute(null));

            started.Microscope.IsConnected = true;
            Assert.False(menu.SnapshotCommand.CanExecute(null));
            started.OpenProject();
            Assert.True(menu.SnapshotCommand.CanExecute(null));

            started.Host.Lock.IsLocked = true;
            Assert.False(menu.SnapshotCommand.CanExecute(null));
            started.Host.Lock.IsLocked = false;
            started.Host.JobDirector.PreemptJob(new NavcamJobParameters());
            Assert.False(menu.SnapshotCommand.CanExecute(null));
            started.Host.JobDirector.FinishCurrentJob();
            Assert.True(menu.SnapshotCommand.CanExecute(null));
            // At least four state changes were raised across connect, open, lock, unlock, preempt
            // and finish.
            Assert.True(raised >= 4);
        }

        [Fact]
        public void ASnapshotThatFailsShowsAMessage()
        {
            started.Microscope.IsConnected = true;
            started.OpenProject();
            // With no preview settings, the snapshot shows a single "Cannot grab snapshot" dialog
            // and starts no job.
            started.Plugin.SettingsService.Settings.PreviewSettings.Clear();

            started.Plugin.MainMenu.SnapshotCommand.Execute(null);

            Assert.Equal("Cannot grab snapshot", started.Host.Dialogs.Shown.Single().Text);
            Assert.Null(started.Host.JobDirector.CurrentJob);
        }

        [Fact]
        public void ImportNavCamAsksOnceWhetherTheNavCamIsOnTheDoor()
        {
            started.Microscope.IsConnected = true;
            var menu = started.Plugin.MainMenu;
            Assert.True(menu.ImportNavCamCommand.CanExecute(null));
            // The single queued Yes answers the only question; the second import asks nothing and
            // keeps NavCamIsExternal true.
            started.Host.Dialogs.Answers.Enqueue(Result.Yes);

            menu.ImportNavCamCommand.Execute(null);
            menu.ImportNavCamCommand.Execute(null);

            Assert.True(started.Plugin.SettingsService.Settings.Instrument.NavCamIsExternal);
            Assert.Single(started.Host.Dialogs.Shown, d => d.Title == "Nav-Cam Installed");
        }

        [Fact]
        public void SetSamplePlaneAsksFirstAndUnsetsWithoutAsking()
        {
            started.Microscope.IsConnected = true;
            var menu = started.Plugin.MainMenu;
            var changed = new List<string>();
            menu.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // With no answer queued, the first attempt leaves the plane unset.
            menu.SetSamplePlaneCommand.Execute(null);
            Assert.False(menu.IsSamplePlaneSet);

            started.Host.Dialogs.Answers.Enqueue(Result.Yes);
            menu.SetSamplePlaneCommand.Execute(null);
            Assert.True(menu.IsSamplePlaneSet);
            Assert.Equal(2, started.Host.Dialogs.Shown.Count(d => d.Title == "Cryo.SetSampleTiltDialog.Title"));
            Assert.Contains("IsSamplePlaneSet", changed);

            // Unsetting shows no dialog, so the count stays at the two confirmations.
            menu.SetSamplePlaneCommand.Execute(null);
            Assert.False(menu.IsSamplePlaneSet);
            Assert.Equal(2, started.Host.Dialogs.Shown.Count);
        }

        [Fact]
        public void RestoreSamplePlaneAsksFirstAndBringsBackTheLastPlane()
        {
            started.Microscope.IsConnected = true;
            var menu = started.Plugin.MainMenu;
            // Setting the plane at 10° tilt records it; the stage then moves to 25° before the
            // plane is unset.
            MoveStage(10);
            menu.IsSamplePlaneSet = true;
            MoveStage(25);
            menu.IsSamplePlaneSet = false;
            Assert.True(menu.CanRestoreSamplePlane);

            menu.RestoreSamplePlaneCommand.Execute(null);
            Assert.False(menu.IsSamplePlaneSet);
            started.Host.Dialogs.Answers.Enqueue(Result.Yes);
            // Once confirmed, the restore brings back the recorded 10° plane and is not offered
            // again.
            menu.RestoreSamplePlaneCommand.Execute(null);

            Assert.True(menu.IsSamplePlaneSet);
            Assert.Equal(10, menu.SamplePlaneTilt.Degrees);
            Assert.False(menu.CanRestoreSamplePlane);
        }

        [Fact]
        public void SamplePlaneTiltIsZeroOfflineThePlanesWhenSetAndElseTheStages()
        {
            var menu = started.Plugin.MainMenu;
            MoveStage(15);
            var changed = new List<string>();
            menu.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Offline, the tilt reads 0 and setting is not allowed; when connected, it follows the
            // stage's 15°.
            Assert.Equal(0, menu.SamplePlaneTilt.Degrees);
            Assert.False(menu.CanSetSamplePlane);

            started.Microscope.IsConnected = true;
            Assert.True(menu.CanSetSamplePlane);
            Assert.Equal(15, menu.SamplePlaneTilt.Degrees);
            menu.IsSamplePlaneSet = true;
            // Once set, the plane's 15° holds even though the stage moves to 30°.
            MoveStage(30);

            Assert.Equal(15, menu.SamplePlaneTilt.Degrees);
            Assert.Contains("SamplePlaneTilt", changed);
        }

        [Fact]
        public void OptionTogglesWriteThePluginsSettings()
        {
            var menu = started.Plugin.MainMenu;
            var settings = started.Plugin.SettingsService.Settings;

            // Each toggle writes straight into the plugin's settings object.
            menu.CanChangeBeamMode = true;
            menu.StopAfterFailedRegistration = true;
            menu.PreferScanRotationForCreate = true;

            Assert.True(settings.Instrument.CanChangeBeamMode);
            Assert.True(settings.Stabilization.StopAfterFailedRegistration);
            Assert.True(settings.PreferScanRotationForCreate);
            // The stop-after-failed-registration option shows only on a volume microscope.
            Assert.False(menu.StopAfterFailedRegistrationIsVisible);
            started.Microscope.IsVolumeScope = true;
            Assert.True(menu.StopAfterFailedRegistrationIsVisible);
        }

        [Fact]
        public void TheDataBrowserCommandWritesTheProjectsBrowserPage()
        {
            // The command is first run with no project open; the page is then written once a
            // project exists.
            started.Plugin.MainMenu.ShowProjectHTMLBrowserCommand.Execute(null);
            var project = started.OpenProject();
            File.WriteAllBytes(Path.Combine(project.FolderPath, "tile.tif"), new byte[1]);

            started.Plugin.MainMenu.ShowProjectHTMLBrowserCommand.Execute(null);

            var page = Path.Combine(project.FolderPath, "DataBrowser", "index.html");
            // The page links the file with a path relative to the DataBrowser folder.
            Assert.Contains("<a href=\"../tile.tif\">tile.tif</a>", File.ReadAllText(page));
        }

        [Fact]
        public void ImportFromTheMicroscopeNeedsAnOpenUnlockedProject()
        {
            var menu = started.Plugin.MainMenu;
            Assert.False(menu.CanGetImageFromXTUI);

            started.OpenProject();
            Assert.True(menu.CanGetImageFromXTUI);
            started.Host.Lock.IsLocked = true;
            Assert.False(menu.CanGetImageFromXTUI);
        }

        private void MoveStage(double tiltDegrees)
        {
            // Places the stage at 1 mm, 2 mm and varies only the tilt angle, which the
            // sample-plane tests read.
            started.Microscope.Stage.CurrentMechanicalPosition = new Position(new Length(1e-3), new Length(2e-3), new Length(0), new Angle(0), new Angle(tiltDegrees), new Angle(0));
        }
    }
}
