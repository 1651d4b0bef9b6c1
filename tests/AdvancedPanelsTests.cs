/*
 * Tests the advanced tile-set panels. Each panel view model is built from the test host's services
 * and the layer-data cache of SemAcquisitionParameters. A tile layer is selected whose parameters
 * sit in the host's layer data, then panel properties are set. Each test checks what reaches the
 * layer, its parameters, the host's dialogs and the plug-in settings. Some panels are built before
 * any layer is selected, so they pick up the tile set only through the selection.
 */
using System;
using System.Linq;
using AutoFunctionLibrarySem.Interfaces.Types;
using Maps.Host;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;
using Xunit;
using Base = Rendario.Applications.Perseus.Base.Types;

namespace Tests
{
    /// <summary>
    /// The advanced panels that load without WPF, made with the services that the container hands them.
    /// </summary>
    public class AdvancedPanelsTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test method, so every test gets its own
        /// host, plug-in and simulated microscope.
        /// </summary>
        private readonly Started started = new Started();

        private HostServices Host => started.Host;

        /// <summary>
        /// Makes a layer of this plug-in sized columns by rows, then stores electron-beam
        /// parameters of the chosen job type under its Guid before selecting it. The order lets
        /// anything reacting to the selection already read them. The layer is not added to
        /// Host.Layers here, unlike in AutofunctionsTests.
        /// </summary>
        private TileLayer SelectTileSet(JobType jobType = JobType.Standard, uint columns = 1, uint rows = 1)
        {
            var layer = new TileLayer { PluginGuid = PluginGuidHolder.Guid };
            layer.ResizeWithMask(columns, rows);
            Host.LayerData[layer.Guid] = new SemAcquisitionParameters(BeamType.Electron) { CurrentJobType = jobType };
            Host.Selection.SelectLayer(layer);
            return layer;
        }

        /// <summary>
        /// Reads back what the panels wrote. The cast throws if layer data under that Guid holds
        /// another type.
        /// </summary>
        private SemAcquisitionParameters Parameters(TileLayer layer) => (SemAcquisitionParameters)Host.LayerData[layer.Guid];

        /// <summary>
        /// Resolves the layer-data cache from the host container and passes it to the panel's
        /// constructor, so the panel and Parameters see the same layer data.
        /// </summary>
        private T Panel<T>(Func<Maps.Plugins.Services.Layers.DataCache.ILayerDataCache<SemAcquisitionParameters>, T> create) =>
            create(Host.GetService<Maps.Plugins.Services.Layers.DataCache.ILayerDataCache<SemAcquisitionParameters>>());

        /// <summary>
        /// With the microscope connected and a properly calibrated tile set using line integration
        /// 4, the panel reports line integration as supported but keeps it and interlacing
        /// disabled. It shows the tooltip instead and leaves the stored 4 untouched.
        /// </summary>
        [Fact]
        public void LineIntegrationAndInterlacingStayOffWithoutTheExtensibilityLicence()
        {
            var common = Panel(cache => new TileSetAdvancedCommonAcquisitionSettingsViewModel(Host.Selection, Host.Layers, started.Microscope,
                cache, started.Plugin.TileLayerManager, Host, Host.LayerLocks, Host.GetService<Maps.Plugins.Interfaces.Services.IDispatcherService>()));
            started.Microscope.IsConnected = true;
            var layer = SelectTileSet();
            Parameters(layer).AcquisitionType = AcquisitionType.ProperlyCalibrated;
            Parameters(layer).LineIntegration = 4;
            // The layer is selected again after its parameters changed, so the panel reads the new
            // acquisition type and line integration.
            Host.Selection.SelectLayer(layer);
            Assert.True(common.LineIntegrationSupported);
            Assert.False(common.LineIntegrationEnabled);
            Assert.False(common.ScanInterlacingEnabled);
            Assert.True(common.LineIntegrationToolTipEnabled);
            Assert.Equal(4u, Parameters(layer).LineIntegration);
        }

        [Fact]
        public void OriginOverlapAndRotationAreWrittenWithinTheLimits()
        {
            var location = Panel(cache => new TileSetAdvancedCommonLocationSettingsViewModel(Host.Selection, Host.Layers, cache, started.Plugin.TileLayerManager,
                Host, Host.LayerLocks, started.Microscope, Host.GetService<Maps.Plugins.Interfaces.Services.IDispatcherService>(), started.Plugin.ProjectHelper));
            started.Microscope.IsConnected = true;
            var layer = SelectTileSet();

            // Millimetre input is stored in metres on the layer origin: 2 mm gives 2e-3 m, and Y
            // stays 0. The 60 mm refused for Y lies outside the ±55 mm named in the message, the
            // same bounds as the stub stage's X and Y travel limits.
            location.OriginX = new Length(2, LinearUnit.Millimeters);
            Assert.Equal(2e-3, layer.Origin.X.Value.Meters, 12);
            Assert.Equal(0, layer.Origin.Y.Value.Meters);
            Assert.Equal("Must be between -55 mm and 55 mm", Assert.Throws<ValidationException>(() => location.OriginY = new Length(60, LinearUnit.Millimeters)).Message);

            // Overlap can be set as a percentage or in pixels, and each setter updates the other
            // form. 20 % is stored as 0.2 and reads back as 154 pixels, 77 vertical pixels read
            // back as 15 %, 50 horizontal pixels are stored as 0.065, and 90 % is rejected.
            location.OverlapHorizontal = new Percentage(20);
            Assert.Equal(0.2, layer.HorizontalOverlap, 12);
            Assert.Equal(154, location.OverlapHorizontalPixels);
            location.OverlapVerticalPixels = 77;
            Assert.Equal(15, location.OverlapVertical.RawValue, 9);
            location.OverlapHorizontalPixels = 50;
            Assert.Equal(0.065, layer.HorizontalOverlap, 12);
            Assert.Throws<ValidationException>(() => location.OverlapHorizontal = new Percentage(90));

            // Scan rotation in degrees is written to the layer unchanged.
            location.ScanRotation = new Angle(30, AngleUnit.Degrees);
            Assert.Equal(30, layer.ScanRotation.Degrees);
        }

        [Fact]
        public void UnlockingThePositionWarnsUntilNotAgainAndResetsTheDriftReference()
        {
            var location = Panel(cache => new TileSetAdvancedCommonLocationSettingsViewModel(Host.Selection, Host.Layers, cache, started.Plugin.TileLayerManager,
                Host, Host.LayerLocks, started.Microscope, Host.GetService<Maps.Plugins.Interfaces.Services.IDispatcherService>(), started.Plugin.ProjectHelper));
            var layer = SelectTileSet();
            // Two plane infos and a stored drift correction give the unlock something to reset.
            var planes = Parameters(layer).ProcessingParameters.PlaneInfos;
            planes[0] = new SemPlaneInfo(0);
            planes[1] = new SemPlaneInfo(1);
            Parameters(layer).VsAcquisitionParameters.LastCorrections.Add(new DoublePair { X = 1 });

            // Locking takes the Move permission off the layer and disables position editing.
            location.TilesetPositionLocked = true;
            Assert.False(layer.Permissions.HasFlag(LayerPermission.Move));
            Assert.False(location.CanEditPosition);

            // The first unlock only shows the "Position reset" warning. With no answer queued, the
            // lock stays on.
            location.TilesetPositionLocked = false;
            Assert.True(location.TilesetPositionLocked);
            Assert.Equal("Position reset", Host.Dialogs.Shown.Single().Title);

            // Answering Ok with the do-not-show-again box ticked unlocks and resets the drift
            // reference. The first plane becomes bound to the next and the second does not, the
            // last corrections are cleared, and the plug-in setting that shows the warning is
            // switched off.
            Host.Dialogs.Answers.Enqueue(Result.Ok);
            Host.Dialogs.TickNotAgain = true;
            location.TilesetPositionLocked = false;
            Assert.False(location.TilesetPositionLocked);
            Assert.False(planes[1].IsBoundToNext);
            Assert.True(planes[0].IsBoundToNext);
            Assert.Empty(Parameters(layer).VsAcquisitionParameters.LastCorrections);
            Assert.False(started.Plugin.SettingsService.Settings.Stabilization.ShowPositionResetWarning);

            // The warning is now off, so another lock and unlock needs no answer; the count
            // staying at two shows no new dialog appeared.
            location.TilesetPositionLocked = true;
            location.TilesetPositionLocked = false;
            Assert.False(location.TilesetPositionLocked);
            Assert.Equal(2, Host.Dialogs.Shown.Count);

            // Once the job director has a preempted job, locking is refused and the position stays
            // unlocked.
            Host.JobDirector.PreemptJob(new object());
            location.TilesetPositionLocked = true;
            Assert.False(location.TilesetPositionLocked);
        }

        [Fact]
        public void TheVolumeScopePanelOffersTheBeamsDetectorsAndGivesTheElectronDose()
        {
            var vs = Panel(cache => new TileSetAdvancedVsAcquisitionSettingsViewModel(Host.Selection, Host.Layers, started.Microscope, cache,
                started.Plugin.TileLayerManager, Host, Host.LayerLocks, Host.GetService<Maps.Plugins.Interfaces.Services.IDispatcherService>()));
            // On a connected microscope with a VS acquisition tile set, the panel shows, finds a
            // detector, defaults to ETD and lists one detector under the name "BSD (vCD)".
            started.Microscope.IsConnected = true;
            var layer = SelectTileSet(JobType.VsAcquisition);
            Assert.True(vs.Visibility);
            Assert.True(vs.SomeDetectorIsAvailable);
            Assert.Equal(DetectorType.ETD, vs.Detector.DetType);
            Assert.Contains("BSD (vCD)", vs.AvailableDetectors.Values);

            // Picking a detector writes it into the first quad. With that quad disabled, picking
            // ETD still changes the panel's detector; the quad is re-enabled afterwards.
            vs.Detector = vs.AvailableDetectors.Keys.Single(d => d.DetType == DetectorType.HDBSDZero);
            Assert.Equal(DetectorType.HDBSDZero, Parameters(layer).VsAcquisitionParameters.Quads[0].Detector.DetType);
            Parameters(layer).VsAcquisitionParameters.Quads[0].Enabled = false;
            vs.Detector = vs.AvailableDetectors.Keys.Single(d => d.DetType == DetectorType.ETD);
            Assert.Equal(DetectorType.ETD, vs.Detector.DetType);
            Parameters(layer).VsAcquisitionParameters.Quads[0].Enabled = true;

            // A value of 0 for acquiring every Nth cut is ignored, so the earlier 3 stays stored.
            Assert.True(vs.CanUseEveryNthCut);
            vs.AcquireEveryNthCut = 3;
            vs.AcquireEveryNthCut = 0;
            Assert.Equal(3, Parameters(layer).VsAcquisitionParameters.AcquireEveryNthCut);

            Assert.Equal("0.0 e/nm²", vs.ElectronDose);
            // Two energy levels, with the first as reference, and 1.602e-9 A propagated over the
            // energy stack. The second level takes 3 frames, and the 768 nm HFW and line
            // integration 2 complete the inputs of the dose worked out below.
            var mea = Parameters(layer).MeaSettings;
            mea.NumberOfEnergyLevels = 2;
            mea.ReferenceEnergyIndex = 0;
            mea.PropagateBeamCurrentToEnergyStack(1.602e-9);
            mea.EnergyLevels[1].NumberOfFrames = 3;
            layer.TileHfw = new Base.Length(768e-9);
            Parameters(layer).LineIntegration = 2;
            // 1 nm pixels, 1 µs dwell and 1.602 nA give 10^4 electrons per nm² a line; 1 + 3 frames of 2 lines.
            Assert.Equal("80000.0 e/nm²", vs.ElectronDose);
        }

        [Fact]
        public void AnXtTileSetEndsEarlyByTimeAndCutsToARectangleOnlyFromASpiral()
        {
            var xt = Panel(cache => new TileSetAdvancedXtAcquisitionSettingsViewModel(Host.Selection, Host.Layers, started.Microscope, cache,
                started.Plugin.TileLayerManager, Host, Host.LayerLocks, Host.GetService<Maps.Plugins.Interfaces.Services.IDispatcherService>()));
            // Even with no tile set selected, the info text starts with "Spiral out". A 3 by 3 XT
            // tile set then offers meander X and spiral out, in that order.
            Assert.StartsWith("Spiral out", xt.MakeRectInfoText);
            var layer = SelectTileSet(JobType.Xt, 3, 3);
            Assert.Equal(new[] { TileAcquisitionOrder.MeanderX, TileAcquisitionOrder.SpiralOut }, xt.AvailableAcquisitionOrders);

            // Terminating by time stores the 90 s limit as a TimeSpan in the early termination
            // parameters. At this point the make-rectangle option is disabled.
            xt.TerminateByTimeChecked = true;
            xt.MaximumRunTime = new Dwell(90, TimeUnit.Seconds);
            Assert.Equal(TimeSpan.FromSeconds(90), Parameters(layer).EarlyTerminationParameters.MaximumRunTime);
            Assert.False(xt.ShouldMakeRectBeEnabled);

            // Spiral out is written to the layer, enables the rectangle option and empties the
            // info text.
            xt.AcquisitionOrder = TileAcquisitionOrder.SpiralOut;
            Assert.Equal(TileAcquisitionOrder.SpiralOut, layer.TileAcquisitionOrder);
            Assert.True(xt.ShouldMakeRectBeEnabled);
            Assert.Equal(string.Empty, xt.MakeRectInfoText);
            xt.MakeRectangularTileSet = true;

            // Going back to meander X clears the rectangle flag stored on the parameters, although
            // it was set, and the info text returns.
            xt.AcquisitionOrder = TileAcquisitionOrder.MeanderX;
            Assert.False(Parameters(layer).EarlyTerminationParameters.MakeRectangularTileSet);
            Assert.StartsWith("Spiral out", xt.MakeRectInfoText);
        }

        [Fact]
        public void AnXtOriginTakesZAndTiltFromTheStageOrItsOwnValues()
        {
            var xtLocation = Panel(cache => new TileSetAdvancedXtLocationSettingsViewModel(Host.Selection, Host.Layers, started.Microscope, cache,
                started.Plugin.TileLayerManager, Host, Host.LayerLocks, Host.GetService<Maps.Plugins.Interfaces.Services.IDispatcherService>()));
            started.Microscope.IsConnected = true;
            var layer = SelectTileSet();
            Assert.True(xtLocation.Visibility);
            // Places the stage at Z 12 mm and tilt 20°; the stub's setter raises
            // CurrentMechanicalPositionChanged. No sample plane is set, so the stub's
            // MechanicalToStage leaves the tilt at 20°.
            started.Microscope.Stage.CurrentMechanicalPosition = new Base.Position(new Base.Length(0), new Base.Length(0), new Base.Length(12e-3), new Base.Angle(0), new Base.Angle(20), new Base.Angle(0));

            // Using the stage's Z and tilt copies them into the layer origin: 12e-3 m and 20°.
            xtLocation.UseStageZ = true;
            xtLocation.UseStageT = true;
            Assert.Equal(12e-3, layer.Origin.Z.Value.Meters, 12);
            Assert.Equal(20, layer.Origin.AT.Value.Degrees);

            // Rotation is written unchanged. The refused 80° tilt and 70 mm Z both lie outside the
            // stub's travel limits of -10° to 60° and 0 to 65 mm.
            xtLocation.OriginR = new Angle(45, AngleUnit.Degrees);
            Assert.Equal(45, layer.Origin.R.Value.Degrees);
            Assert.Throws<ValidationException>(() => xtLocation.OriginTilt = new Angle(80, AngleUnit.Degrees));
            Assert.Throws<ValidationException>(() => xtLocation.OriginZ = new Length(70, LinearUnit.Millimeters));

            // Turning stage Z off leaves the origin's Z null rather than keeping the stage value.
            xtLocation.UseStageZ = false;
            Assert.Null(layer.Origin.Z);

            // A layer whose stored origin has its own 5 mm Z and no rotation or tilts. Selecting
            // it shows UseStageZ as true and keeps its Z at 5e-3 m.
            var stored = new TileLayer { PluginGuid = PluginGuidHolder.Guid, Origin = new Base.Position(new Base.Length(0), new Base.Length(0), new Base.Length(5e-3), null, null, null) };
            Host.LayerData[stored.Guid] = new SemAcquisitionParameters(BeamType.Electron);
            Host.Selection.SelectLayer(stored);
            Assert.True(xtLocation.UseStageZ);
            Assert.Equal(5e-3, stored.Origin.Z.Value.Meters, 12);
        }

        [Fact]
        public void FocusComesFromTheMicroscopeAtTheStrategyAndThePointsWithAnErrorWhenItCannot()
        {
            // The focus panel is the plug-in's own instance. With an acquisition tile set it shows
            // and offers interpolated focus, but it allows editing only once the microscope is
            // connected.
            var focus = started.Plugin.FocusOptions;
            var layer = SelectTileSet(JobType.Acquisition);
            Assert.True(focus.Visibility);
            Assert.Contains(FocusStrategy.Interpolated, focus.FocusStrategies);
            Assert.False(focus.CanEditFocus);
            started.Microscope.IsConnected = true;
            Assert.True(focus.CanEditFocus);
            // The 4 mm electron working distance is the value the focus strategies are expected to
            // read.
            started.Microscope.SetWorkingDistance(BeamType.Electron, 4e-3);

            // AutoFunctionWd copies the working distance into the fixed focus value and records a
            // fixed focus position.
            focus.SelectedFocusOption = FocusStrategy.AutoFunctionWd;
            var settings = Parameters(layer).FocusSettings;
            Assert.Equal(4e-3, settings.FixedFocusValue.Meters, 12);
            Assert.NotNull(settings.FixedFocusPosition);
            Assert.True(focus.FixedFocusOptionsVisible);

            // With interpolated focus, the first command stores the 4 mm point and shows the
            // interpolation data in the viewer. Running the same command again unsets the point.
            focus.SelectedFocusOption = FocusStrategy.Interpolated;
            Assert.True(focus.InterpolatedFocusOptionsVisible);
            focus.SetFocus1Command.Execute(null);
            Assert.True(focus.FocusPoint1Set);
            Assert.Equal(4e-3, focus.FocusPoint1Value.Meters, 12);
            Assert.Contains(settings.FocusInterpolationData, Host.ViewerObjects.Shown);
            focus.SetFocus1Command.Execute(null);
            Assert.False(focus.FocusPoint1Set);

            // With the beam switched to multibeam, setting point 2 fails: the point stays unset
            // and an "Error" dialog is the only one shown.
            Parameters(layer).BeamType = BeamType.MultiBeam;
            focus.SetFocus2Command.Execute(null);
            Assert.False(focus.FocusPoint2Set);
            Assert.Equal("Error", Host.Dialogs.Shown.Single().Title);
        }

        [Fact]
        public void ADisplayStoresItsDetectorAndWarnsWhenTheMicroscopeLacksIt()
        {
            started.Microscope.IsConnected = true;
            var parameters = new SemAcquisitionParameters(BeamType.Electron);
            var quad = parameters.VsAcquisitionParameters.Quads[1];
            // Quads[1] gives QuadId 2, so quad ids count from 1.
            var display = new SemQuadViewModel(started.Microscope, quad, parameters, Host.GetService<Maps.Plugins.Interfaces.Services.IDispatcherService>());
            Assert.Equal(2, display.QuadId);

            // Enabling the display and checking its detector stores TLD in the quad, and the
            // connected microscope reports it as available.
            display.Enabled = true;
            display.DetectorChecked = true;
            Assert.Equal(DetectorType.TLD, quad.Detector.DetType);
            Assert.False(display.DetectorNotAvailable);

            // ICE is flagged as unavailable only while connected; after disconnecting, the flag
            // drops. Unchecking the detector then sets the quad's detector to null.
            quad.Detector = new Detector(DetectorType.ICE, "ICE");
            Assert.True(display.DetectorNotAvailable);
            started.Microscope.IsConnected = false;
            Assert.False(display.MicroscopeIsConnected);
            Assert.False(display.DetectorNotAvailable);
            display.DetectorChecked = false;
            Assert.Null(quad.Detector);
        }

        [Fact]
        public void DriftCorrectionFollowsAFrameCountThatRisesAboveOne()
        {
            // The watcher keeps the frame counts it last saw. It reports true on the call where a
            // level first rises above one frame (level 1 to 4 here) and false on the next call
            // with the same counts, so each rise is reported once.
            var mea = new SemMeaSettings { NumberOfEnergyLevels = 2 };
            var watcher = new FramesWatcher(mea.UsedEnergyLevels);
            Assert.False(watcher.AnyFrameCrossedOne(mea.UsedEnergyLevels));
            mea.EnergyLevels[1].NumberOfFrames = 4;
            Assert.True(watcher.AnyFrameCrossedOne(mea.UsedEnergyLevels));
            Assert.False(watcher.AnyFrameCrossedOne(mea.UsedEnergyLevels));
        }
    }
}
