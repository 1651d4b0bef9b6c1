/*
 * Tests the plug-in's autofunction list for the selected tile set. Each test selects tile layers
 * whose SemAcquisitionParameters sit in the host's layer data. It then checks the rows, the
 * selections they write back to each definition, and the dialogs and tile-selection workflow they
 * open. Runs on the simulated microscope are not taken as finished when Execute returns: the tests
 * poll with Started.WaitFor until the microscope or the progress dialog reaches the expected
 * state.
 */
using System;
using System.Linq;
using AutoFunctionLibrarySem.Interfaces.Types;
using Maps.Host;
using Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels;
using Rendario.Common.Metadata;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The autofunction list of the selected tile set, as SemPlugin makes it.
    /// </summary>
    public class AutofunctionsTests
    {
        /// <summary>
        /// Each test gets its own Started, so dialogs, layers and microscope state don't carry over
        /// between tests.
        /// </summary>
        private readonly Started started = new Started();

        private HostServices Host => started.Host;

        /// <summary>
        /// The plug-in's own instance, which follows the host selection rather than being handed a
        /// layer.
        /// </summary>
        private AutofunctionsViewModel Autofunctions => started.Plugin.Autofunctions;

        /// <summary>
        /// Unlike the panel tests, the layer is also added to Host.Layers and named "Block".
        /// Parameters are stored before the selection so the list can read them when it reacts.
        /// </summary>
        private SemAcquisitionParameters SelectTileSet(BeamType beamType = BeamType.Electron, bool mapsTileSet = false)
        {
            var layer = new TileLayer { PluginGuid = PluginGuidHolder.Guid, DisplayName = "Block" };
            var parameters = new SemAcquisitionParameters(beamType) { IsMapsTileset = mapsTileSet };
            Host.LayerData[layer.Guid] = parameters;
            Host.Layers.Add(layer);
            Host.Selection.SelectLayer(layer);
            return parameters;
        }

        /// <summary>
        /// Finds the row by display name; Single throws if no row or several rows carry it.
        /// </summary>
        private AutofunctionDefinitionViewModel Row(AutoFunctionInfo info) => Autofunctions.ListOfAutofunctionVMs.Single(row => row.Name == info.DisplayName);

        [Fact]
        public void TheListHasARowPerDefinitionWithSharedModesAndWritesApplyAlignments()
        {
            var parameters = SelectTileSet();

            // One row per definition, all sharing one mode list object: none, first tile,
            // scheduled and every tile. On the electron beam, autofunctions are available.
            Assert.Equal(parameters.AutofunctionsDefinitions.Count, Autofunctions.ListOfAutofunctionVMs.Count);
            var modes = Autofunctions.ListOfAutofunctionVMs[0].ModeAvailableItems;
            Assert.All(Autofunctions.ListOfAutofunctionVMs, row => Assert.Same(modes, row.ModeAvailableItems));
            Assert.Equal(new AligningType?[] { null, AligningType.FirstTile, AligningType.Scheduled, AligningType.EveryTile }, modes.Select(mode => mode.Type));
            Assert.True(Autofunctions.AutofunctionsAreAvailable);

            // ApplyAlignments is written through to the MEA settings.
            Autofunctions.ApplyAlignments = true;
            Assert.True(parameters.MeaSettings.ApplyAlignments);
        }

        [Fact]
        public void AutofunctionsAreOnlyForTheElectronBeamAndOtherBeamsClearTheSelections()
        {
            var blockA = SelectTileSet();
            // Block A's local focus selection stays stored after an ion-beam tile set is selected,
            // and autofunctions become unavailable for it.
            Row(AutofunctionsHelper.focusInfo).LocalSelected = true;
            var parameters = SelectTileSet(BeamType.Ion);
            Assert.Contains(blockA.AutofunctionsDefinitions, definition => definition.LocalSelected);
            Assert.False(Autofunctions.AutofunctionsAreAvailable);

            // A row checked on the ion tile set is cleared from its definitions once
            // AutofunctionsAreAvailable is set false.
            Row(AutofunctionsHelper.focusInfo).LocalSelected = true;
            Autofunctions.AutofunctionsAreAvailable = false;
            Assert.DoesNotContain(parameters.AutofunctionsDefinitions, definition => definition.LocalSelected);
        }

        [Fact]
        public void AColumnTogglesItsVisibleRowsWhenTheMicroscopeAndTheEnergiesAllow()
        {
            var parameters = SelectTileSet();
            // Align all can only run with the microscope connected.
            Assert.False(Autofunctions.AlignAllCommand.CanExecute(null));
            started.Microscope.IsConnected = true;
            Assert.True(Autofunctions.AlignAllCommand.CanExecute(null));

            // Align all checks exactly the rows whose align box is visible, so position alignment
            // stays unchecked. A second run unchecks every definition.
            Autofunctions.AlignAllCommand.Execute(null);
            Assert.All(Autofunctions.ListOfAutofunctionVMs, row => Assert.Equal(row.AlignSelectedVisible, row.AlignSelected));
            Assert.False(Row(AutofunctionsHelper.positionAlignmentInfo).AlignSelected);
            Assert.True(Autofunctions.IsAnyAutofunctionSelected);

            Autofunctions.AlignAllCommand.Execute(null);
            Assert.DoesNotContain(parameters.AutofunctionsDefinitions, definition => definition.AlignSelected);
            Assert.False(Autofunctions.IsAnyAutofunctionSelected);

            // Once the MEA settings switch to another tile layer, align all and brief all are
            // disabled while local all still runs, and the focus row's align box is disabled.
            parameters.MeaSettings.SwitchMeaSettingsToUseOtherTileLayer(Guid.NewGuid());
            Assert.False(Autofunctions.AlignAllCommand.CanExecute(null));
            Assert.False(Autofunctions.BriefAllCommand.CanExecute(null));
            Assert.True(Autofunctions.LocalAllCommand.CanExecute(null));
            Assert.False(Row(AutofunctionsHelper.focusInfo).AlignSelectedEnabled);
        }

        [Fact]
        public void ARowWritesItsModeShowsItsReducedAreaAndStaysUneditableWithoutTheLicence()
        {
            var parameters = SelectTileSet();
            var row = Row(AutofunctionsHelper.contrastBrightnessInfo);
            var everyImage = row.ModeAvailableItems.Single(mode => mode.Type == AligningType.EveryTile);

            // Every-tile mode sets only the local flag; once and brief stay off.
            row.ModeSelectedItem = everyImage;
            var definition = parameters.AutofunctionsDefinitions.Single(d => d.Name == AutofunctionsHelper.contrastBrightnessInfo.DisplayName);
            Assert.True(definition.LocalSelected);
            Assert.False(definition.OnceSelected || definition.BriefSelected);
            Assert.Same(everyImage, row.ModeSelectedItem);

            // CanEdit is false here, yet no dialog has appeared and the local selection set
            // through the mode is kept.
            Assert.False(row.CanEdit);
            Assert.Empty(Host.Dialogs.Shown);
            Assert.True(definition.LocalSelected);

            // Each definition's reduced area is an annotation layer in Host.Layers. The row shows
            // its visibility control, starts hidden, and showing it makes the layer visible.
            var area = (AnnotationLayer)Host.Layers.GetLayer(definition.ReducedAreaGuid.Value);
            Assert.True(row.ReducedAreaVisibility);
            Assert.False(row.IsVisible);
            row.IsVisible = true;
            Assert.True(area.Visible);
        }

        [Fact]
        public void SelectingAReducedAreaOfTheTileSetKeepsItsAutofunctions()
        {
            var parameters = SelectTileSet();
            var layer = Host.Selection.CurrentLayer;
            var focus = parameters.AutofunctionsDefinitions.Single(d => d.Name == AutofunctionsHelper.focusInfo.DisplayName);
            // Selecting the focus definition's reduced area keeps the tile set as the list's
            // TileLayer and keeps one row per definition.
            Host.Selection.SelectLayer(Host.Layers.GetLayer(focus.ReducedAreaGuid.Value));
            Assert.Same(layer, Autofunctions.TileLayer);
            Assert.Equal(parameters.AutofunctionsDefinitions.Count, Autofunctions.ListOfAutofunctionVMs.Count);
        }

        [Fact]
        public void RunningOneNowRunsItOnTheMicroscopeBehindAProgressDialog()
        {
            SelectTileSet();
            ((TileLayer)Host.Selection.CurrentLayer).Origin = new Rendario.Applications.Perseus.Base.Types.Position(0.91e-3, 2.03e-3);
            started.Microscope.IsConnected = true;
            var row = Row(AutofunctionsHelper.focusInfo);
            Assert.True(row.ExecuteNowCommand.CanExecute(null));
            // Focus can run now on the connected microscope, position alignment cannot.
            Assert.False(Row(AutofunctionsHelper.positionAlignmentInfo).ExecuteNowCommand.CanExecute(null));

            row.ExecuteNowCommand.Execute(null);
            // The run is recorded as a working distance autofunction on the electron beam under a
            // "Running Focus" progress dialog. Once that closes, the working distance equals the
            // microscope's sample working distance to 9 places.
            Assert.True(Started.WaitFor(() => started.Microscope.AutofunctionRuns.Contains((AutoFunctionType.WorkingDistance, BeamType.Electron))));
            var progress = (ProgressDialog)Host.Dialogs.Shown.Single(dialog => dialog.Title == "Running Focus").Content;
            Assert.True(Started.WaitFor(() => !progress.IsOpen));
            Assert.Equal(started.Microscope.SampleWorkingDistance, started.Microscope.GetWorkingDistance(BeamType.Electron).GetValue(Rendario.Types.LinearUnit.Meters), 9);
            var stage = started.Microscope.Stage.CurrentMechanicalPosition;
            Assert.Equal((0.91e-3, 2.03e-3), (stage.X.Value.Meters, stage.Y.Value.Meters));
        }

        [Fact]
        public void ARunCanBeCancelledAndAFailureIsShown()
        {
            SelectTileSet();
            started.Microscope.IsConnected = true;
            // A 5 s run leaves time to cancel once progress reaches 20, and a cancelled run is not
            // recorded.
            started.Microscope.AutofunctionDuration = TimeSpan.FromSeconds(5);
            Row(AutofunctionsHelper.focusInfo).ExecuteNowCommand.Execute(null);
            Assert.True(Started.WaitFor(() => Host.Dialogs.Shown.Count == 1));
            var progress = (ProgressDialog)Host.Dialogs.Shown[0].Content;
            Assert.True(Started.WaitFor(() => progress.Progress >= 20));
            progress.Cancel();
            Assert.True(Started.WaitFor(() => !progress.IsOpen));
            Assert.Empty(started.Microscope.AutofunctionRuns);

            // With zero duration and the microscope disconnected, ExecuteNow leads to three
            // dialogs in all. The third is titled "Autofunction failed" and gives the
            // not-connected text.
            started.Microscope.AutofunctionDuration = TimeSpan.Zero;
            var row = Row(AutofunctionsHelper.contrastBrightnessInfo);
            started.Microscope.IsConnected = false;
            row.ExecuteNow(null);
            Assert.True(Started.WaitFor(() => Host.Dialogs.Shown.Count == 3));
            Assert.Equal(("Autofunction failed", "The microscope is not connected."), (Host.Dialogs.Shown[2].Title, Host.Dialogs.Shown[2].Text));
        }

        [Fact]
        public void TheDialogTitlesAreShortenedToTheirRoom()
        {
            var dialog = new AutofunctionsSettingDialogModel(null);
            // The block name goes in brackets. For aligning, a long name is shortened: "Block face
            // of the left lobe" becomes "Block face...".
            dialog.SetWindowTitle(false, "Block");
            Assert.Equal("Advanced Autofunction Settings (Block)", dialog.Title);
            dialog.SetWindowTitle(true, "Block face of the left lobe");
            Assert.Equal("Autofunction for Aligning (Block face...)", dialog.Title);
        }

        [Fact]
        public void ACustomTileListIsNamedUniquelyAndPickedThroughTheWorkflow()
        {
            // For a Maps tile set, the last mode of the maps focus row is an ellipsis item.
            var parameters = SelectTileSet(mapsTileSet: true);
            var row = Row(AutofunctionsHelper.focusMapsInfo);
            Autofunctions.CurrentAutofunctionVM = row;
            Assert.IsType<AfEllipsisModeSelectionItem>(row.ModeAvailableItems.Last());

            // Choosing it creates "Custom List 1" and links it to the definition by Guid. It also
            // starts a tile-selection workflow on that list, named after the row.
            row.ModeSelectedItem = row.ModeAvailableItems.Last();
            var list = parameters.AutofunctionSelectedTilesLists.Single();
            Assert.Equal("Custom List 1", list.Name);
            Assert.Equal(list.Guid, parameters.AutofunctionsDefinitions.Single(d => d.Name == row.Name).SelectedTilesListGuid);
            var workflow = (TileSelectionWorkflow)Host.Workflow.CurrentWorkflow;
            Assert.Same(list, workflow.TileList);
            Assert.Equal(row.Name, workflow.Name);

            // Renaming refuses a name another list has and the empty name, and accepts a new one,
            // which renames the list itself.
            parameters.AutofunctionSelectedTilesLists.Add(new SelectedTileList(Guid.NewGuid(), "Edges"));
            Assert.False(workflow.Rename("Edges"));
            Assert.False(workflow.Rename(""));
            Assert.True(workflow.Rename("Corners"));
            Assert.Equal("Corners", list.Name);

            // Choosing the first mode ends the workflow.
            row.ModeSelectedItem = row.ModeAvailableItems.First();
            Assert.Null(Host.Workflow.CurrentWorkflow);
        }
    }
}
