/*
 * Tests the processing setup view model against a ProcessingServer started on the host's
 * configured processing address and port. Each test opens a project and builds an acquired tile
 * set with AcquiredTileSet, which selects it so that Setup works on it; most tests also start the
 * server. Dispose stops the server if one was started. The tests cover parameter ranges, the
 * status and the reasons shown for disabled commands, and the start, pause and reset commands,
 * whose asynchronous work is awaited by polling with Started.WaitFor.
 */
using System;
using System.Linq;
using Maps.Host;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.ViewModels;
using Maps.ProcessingService;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels;
using Rendario.Common.Metadata;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The processing setup of the selected tile set, with the processing service's stand-in on this machine.
    /// </summary>
    public sealed class ProcessingTests : IDisposable
    {
        private readonly Started started = new Started();
        /// <summary>
        /// Stays null until StartServer runs. The status test relies on the server being absent at
        /// first.
        /// </summary>
        private ProcessingServer server;

        public ProcessingTests()
        {
            // Every test needs an open project, because the server records processed planes under
            // the current project's Guid.
            started.OpenProject();
        }

        private HostServices Host => started.Host;

        private ProcessingSetupViewModel Setup => started.Plugin.ProcessingSetup;

        public void Dispose()
        {
            // Null-conditional, because tests that never call StartServer leave the field null.
            server?.Stop();
        }

        /// <summary>
        /// PlaneDuration is set per plane. The 20 ms default keeps runs short, while the pause test
        /// passes 300 ms so that it can pause midway.
        /// </summary>
        private void StartServer(int planeMilliseconds = 20)
        {
            server = ProcessingServer.Start(Host.ProcessingService.ServiceAddress, Host.ProcessingService.ServicePort);
            server.PlaneDuration = TimeSpan.FromMilliseconds(planeMilliseconds);
        }

        /// <summary>
        /// Returns a tile layer of columns × 1 tiles, all marked acquired, with planes 0 to planes
        /// − 1, paired with parameters that hold a SemPlaneInfo for each plane index. The
        /// parameters are stored under the layer's Guid, and then the layer is added and selected,
        /// which makes it the tile set that Setup works on.
        /// </summary>
        private (TileLayer Layer, SemAcquisitionParameters Parameters) AcquiredTileSet(int planes, uint columns = 1)
        {
            var layer = new TileLayer { PluginGuid = PluginGuidHolder.Guid, DisplayName = "Block" };
            layer.ResizeWithMask(columns, 1);
            layer.Tiles.ForEach(tile => tile.Acquired = true);
            // Cleared first, so the plane list holds exactly the indices added below.
            layer.PlaneInfos.Clear();
            var parameters = new SemAcquisitionParameters(BeamType.Electron);
            for (var plane = 0; plane < planes; plane++)
            {
                layer.PlaneInfos.Add(plane);
                parameters.ProcessingParameters.PlaneInfos[plane] = new SemPlaneInfo(plane);
            }
            Host.LayerData[layer.Guid] = parameters;
            Host.Layers.Add(layer);
            Host.Selection.SelectLayer(layer);
            return (layer, parameters);
        }

        [Fact]
        public void TheParametersAreWrittenWithinTheirRangesAndDeconvolutionNeedsRegistration()
        {
            StartServer();
            var (_, parameters) = AcquiredTileSet(1);
            var processing = parameters.ProcessingParameters;
            // True here because the server is running. The status test shows it is false without
            // one.
            Assert.True(Setup.CanChangeParameters);

            Setup.DenoisingMedianStrength = 0.3;
            Setup.ImageNormalizationClipping = 0.5;
            Setup.DenoisingGaussianBlurStDev = 2;
            Assert.Equal((0.3, 0.5, 2.0), (processing.DenoisingMedianStrength, processing.ImageNormalizationClipping, processing.DenoisingGaussianBlurStDev));
            // Each rejected value throws and keeps the last good one, as the assertion after these
            // lines shows for the median strength.
            Assert.Throws<ValidationException>(() => Setup.DenoisingMedianStrength = 1.5);
            // A clipping of 0.5 was accepted above, while 0.6 is rejected.
            Assert.Throws<ValidationException>(() => Setup.ImageNormalizationClipping = 0.6);
            Assert.Throws<ValidationException>(() => Setup.DenoisingGaussianBlurStDev = -1);
            Assert.Equal(0.3, processing.DenoisingMedianStrength);

            // Deconvolution shows only once the parameters have two energy levels.
            Assert.False(Setup.IsDeconvolutionVisible);
            parameters.MeaSettings.NumberOfEnergyLevels = 2;
            Assert.True(Setup.IsDeconvolutionVisible);
            // Turning deconvolution on forces registration on and locks it, so the attempt to
            // clear it below has no effect.
            Setup.PerformDeconvolution = true;
            Assert.True(processing.Registration);
            Assert.False(Setup.IsRegistrationControllable);
            Setup.PerformRegistration = false;
            Assert.True(processing.Registration);

            // A second tile set with two columns is selected in turn. Its registration transform
            // is None, and stitching becomes visible.
            var (_, multiTile) = AcquiredTileSet(1, columns: 2);
            Assert.Equal(RegistrationTransformations.None, multiTile.ProcessingParameters.RegistrationTransformType);
            Assert.True(Setup.IsStitchingVisible);
        }

        [Fact]
        public void TheStatusAndTheReasonsFollowTheServiceAndTheProject()
        {
            AcquiredTileSet(2);
            // No server has been started, so the service counts as unavailable, start is disabled
            // with that reason and the parameters are locked.
            Assert.Equal(ProcessingSetupStatus.PsNotAvailable, Setup.ProcessingSetupStatus);
            Assert.False(Setup.StartProcessingCommand.CanExecute(null));
            Assert.Equal("Processing service is not availabe", Setup.CannotStartReason);
            Assert.False(Setup.CanChangeParameters);

            StartServer();
            // Starting the server alone moves the status to NothingProcessed. Nothing is running,
            // so pause and reset stay disabled with their reasons.
            Assert.Equal(ProcessingSetupStatus.NothingProcessed, Setup.ProcessingSetupStatus);
            Assert.True(Setup.StartProcessingCommand.CanExecute(null));
            Assert.False(Setup.PauseProcessingCommand.CanExecute(null));
            Assert.Equal("No plane is being processed", Setup.CannotPauseReason);
            Assert.False(Setup.ResetProcessingCommand.CanExecute(null));
            Assert.Equal("No data to be reset", Setup.CannotResetReason);

            // Loading takes precedence and disables start. It is cleared again so that it doesn't
            // mask the suspension check below.
            server.IsLoading = true;
            Assert.Equal(ProcessingSetupStatus.PsLoading, Setup.ProcessingSetupStatus);
            Assert.False(Setup.StartProcessingCommand.CanExecute(null));
            Assert.Equal("Loading...", Setup.CannotStartReason);
            server.IsLoading = false;

            // Suspension comes from a project job setting, not from a server flag.
            started.Plugin.ProjectHelper.SemProjectSettings.VsJobSettings.IsProcessingSuspended = true;
            Assert.Equal(ProcessingSetupStatus.Suspended, Setup.ProcessingSetupStatus);
        }

        [Fact]
        public void StartHandsTheAcquiredPlanesToTheServiceAndEndsWhenAllAreProcessed()
        {
            StartServer();
            var (layer, parameters) = AcquiredTileSet(3);
            // Execute returns before processing ends, so the command's IsExecuting and the status
            // are polled.
            Setup.StartProcessingCommand.Execute(null);

            Assert.True(Started.WaitFor(() => !Setup.StartProcessingCommand.IsExecuting && Setup.ProcessingSetupStatus == ProcessingSetupStatus.AllProcessed));
            // The server must hold a result for each of the three planes, keyed by project, layer
            // and plane index.
            Assert.All(Enumerable.Range(0, 3), plane => Assert.True(server.IsProcessed(Host.Application.CurrentProject.Guid, layer.Guid, plane)));
            // After a start, the tile set stays set to process planes after acquisition. Start
            // therefore stays disabled while waiting for new planes, and pause stays available.
            Assert.True(parameters.ProcessingParameters.ProcessAfterAcquisition);
            Assert.False(Setup.StartProcessingCommand.CanExecute(null));
            Assert.Equal("Processing... (waiting for new planes)", Setup.CannotStartReason);
            Assert.True(Setup.PauseProcessingCommand.CanExecute(null));
            Assert.False(Setup.CanChangeParameters);
        }

        [Fact]
        public void PauseStopsTheServiceAndEndsTheStart()
        {
            // At 300 ms per plane, four planes leave room to pause before all of them are done.
            StartServer(300);
            var (layer, parameters) = AcquiredTileSet(4);
            Setup.StartProcessingCommand.Execute(null);
            // Waits until every plane has been handed over while the tile set is still being
            // processed.
            Assert.True(Started.WaitFor(() => Setup.IsTilesetBeingProcessed && !Setup.IsAnyNotProcessedPlane));
            Assert.False(Setup.StartProcessingCommand.CanExecute(null));
            Assert.Equal("Processing...", Setup.CannotStartReason);
            Assert.True(Setup.PauseProcessingCommand.CanExecute(null));

            Setup.PauseProcessingCommand.Execute(null);
            // Pause is waited on together with start, since pausing ends the running start.
            Assert.True(Started.WaitFor(() => !Setup.StartProcessingCommand.IsExecuting && !Setup.PauseProcessingCommand.IsExecuting));
            var processed = parameters.ProcessingParameters.PlaneInfos.Values.Count(plane => plane.IsProcessed);
            // Fewer than four planes finished, so the pause cut processing short.
            Assert.True(processed < 4);
            Assert.False(parameters.ProcessingParameters.ProcessAfterAcquisition);
            Assert.False(Setup.IsTilesetBeingProcessed);
            // 700 ms covers more than two plane durations. An unchanged count afterwards shows
            // that the service stopped processing.
            System.Threading.Thread.Sleep(700);
            Assert.Equal(processed, parameters.ProcessingParameters.PlaneInfos.Values.Count(plane => plane.IsProcessed));
            Assert.DoesNotContain(parameters.ProcessingParameters.PlaneInfos.Values, plane => plane.IsBeingProcessed);
            Assert.True(Setup.StartProcessingCommand.CanExecute(null));
        }

        [Fact]
        public void ResetAsksFirstAndThenDeletesTheProcessedData()
        {
            StartServer();
            var (layer, parameters) = AcquiredTileSet(2);
            Setup.StartProcessingCommand.Execute(null);
            Assert.True(Started.WaitFor(() => Setup.ProcessingSetupStatus == ProcessingSetupStatus.AllProcessed && !Setup.StartProcessingCommand.IsExecuting));
            Assert.True(Setup.ResetProcessingCommand.CanExecute(null));

            // No answer is queued, so the confirmation titled Reset processing is shown and the
            // processed data stays.
            Setup.ResetProcessingCommand.Execute(null);
            Assert.True(Started.WaitFor(() => !Setup.ResetProcessingCommand.IsExecuting));
            Assert.Equal("Reset processing", Host.Dialogs.Shown.Last().Title);
            Assert.True(parameters.ProcessingParameters.PlaneInfos.Values.All(plane => plane.IsProcessed));

            // With Yes queued, the next reset deletes the server's results and turns processing
            // after acquisition off, which enables start again.
            Host.Dialogs.Answers.Enqueue(Result.Yes);
            Setup.ResetProcessingCommand.Execute(null);
            Assert.True(Started.WaitFor(() => !Setup.ResetProcessingCommand.IsExecuting && Setup.ProcessingSetupStatus == ProcessingSetupStatus.NothingProcessed));
            Assert.False(server.IsProcessed(Host.Application.CurrentProject.Guid, layer.Guid, 0));
            Assert.False(parameters.ProcessingParameters.ProcessAfterAcquisition);
            Assert.True(Setup.StartProcessingCommand.CanExecute(null));
        }
    }
}
