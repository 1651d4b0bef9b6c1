/*
 * Checks the energy levels of a tile set's MEA settings and the jobs that align and image them.
 * The checks go through the model, EnergyHelper, the plugin's job tools, the host's z-stack
 * browser and the column-preset interop. TileSet registers a layer with its acquisition parameters
 * in the host's layer data, and the jobs read those parameters back through the tileset object
 * built from them. Job tests start the job through JobTools and wait with Started.WaitFor for its
 * final state, then inspect the levels, the simulated microscope's recorded autofunction runs and
 * the files written under the data storage folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using AutoFunctionLibrarySem.Interfaces.Types;
using Maps.Host;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Infrastructure.PublicStates;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability;
using Rendario.Common.Metadata;
using Rendario.Types;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The energy levels of a tile set and the jobs that align and image them. The energy view models need WPF, so
    /// these tests go through the model, the jobs and the z-stack filter that SemPlugin joins them to.
    /// </summary>
    public class EnergyTests
    {
        /// <summary>
        /// xUnit creates a new test-class instance per test, so each test gets a fresh host and
        /// microscope.
        /// </summary>
        private readonly Started started = new Started();

        private HostServices Host => started.Host;

        /// <summary>
        /// Creates an electron tile set with the given number of levels, 20 nm optical spacing and
        /// a starting energy of 1500 V. It registers the parameters under the layer's Guid and adds
        /// the layer to the host without selecting it.
        /// </summary>
        private (TileLayer Layer, SemAcquisitionParameters Parameters) TileSet(int levels)
        {
            var layer = new TileLayer { PluginGuid = PluginGuidHolder.Guid, DisplayName = "Block" };
            var parameters = new SemAcquisitionParameters(BeamType.Electron);
            parameters.MeaSettings.NumberOfEnergyLevels = levels;
            parameters.MeaSettings.OpticalSpacing = 20e-9;
            parameters.MeaSettings.StartingEnergy = 1500;
            Host.LayerData[layer.Guid] = parameters;
            Host.Layers.Add(layer);
            return (layer, parameters);
        }

        [Fact]
        public void TheZStackShowsThePlanesOfTheEnergiesThatAreOn()
        {
            var (layer, parameters) = TileSet(3);
            // Level index 2 is switched off, so only the first two energies are listed for the
            // three planes.
            parameters.MeaSettings.SetMeaEnergyUseFlag(2, false);
            layer.PlaneInfos.Add(1);
            layer.PlaneInfos.Add(2);
            layer.PlaneInfos.Add(3);
            var browser = Host.ZStackBrowser;
            browser.ShowTileLayer(layer);
            var energies = started.Plugin.ZStackEnergies.Energies;
            Assert.Equal(new[] { "Energy #1", "Energy #2" }, energies.Select(energy => energy.Title));

            // The browser accepts plane 3 and labels it "#02"; turning off energy entries then
            // limits which planes can be shown.
            Assert.True(browser.ShowPlane(3));
            Assert.Equal("#02", browser.PlaneText);
            energies[1].Activated = false;
            Assert.False(browser.ShowPlane(1));
            Assert.True(browser.ShowPlane(2));
            Assert.True(browser.CanNavigatePlanes);
            // With both listed energies deactivated, no plane navigation is left.
            energies[0].Activated = false;
            Assert.False(browser.CanNavigatePlanes);

            // A tile layer with no registered parameters yields no energy entries, and its planes
            // are still shown.
            var bare = new TileLayer { PluginGuid = PluginGuidHolder.Guid };
            bare.PlaneInfos.Add(1);
            bare.PlaneInfos.Add(2);
            browser.ShowTileLayer(bare);
            Assert.Empty(energies);
            Assert.True(browser.ShowPlane(1));
        }

        [Fact]
        public void LevelsLieASpacingApartInDepthAndTakeTheirLandingEnergy()
        {
            var (_, parameters) = TileSet(3);
            var levels = parameters.MeaSettings.EnergyLevels;
            var material = parameters.MeaSettings.Material;
            Assert.Equal(1500, levels[0].BeamHighVoltage.RawValue);
            // Each level lies one spacing deeper than the one before, so level 2 is depth(1500) +
            // 2 × 20 nm = +40 nm, and its voltage is the rounded landing energy at that depth.
            Assert.Equal(material.GetDepth(1500) + 40, levels[2].Depth.GetValue(LinearUnit.Nanometers), 6);
            Assert.Equal(Math.Round(material.GetLandingEnergy(levels[2].Depth.GetValue(LinearUnit.Nanometers))), levels[2].BeamHighVoltage.RawValue);
            Assert.True(levels[1].BeamHighVoltage.RawValue > 1500 && levels[2].BeamHighVoltage.RawValue > levels[1].BeamHighVoltage.RawValue);
            // GetLandingEnergy inverts GetDepth, here checked at 2000 V.
            Assert.Equal(2000, material.GetLandingEnergy(material.GetDepth(2000)), 6);

            // Levels are recomputed from the spacing: at 40 nm, level 1 now sits at the +40 nm
            // that level 2 had before.
            parameters.MeaSettings.OpticalSpacing = 40e-9;
            Assert.Equal(material.GetDepth(1500) + 40, levels[1].Depth.GetValue(LinearUnit.Nanometers), 6);
        }

        [Fact]
        public void TheLowestVoltageReachesTheShallowestSliceSoEveryOfferedStackHasAStartingEnergy()
        {
            var (layer, parameters) = TileSet(4);
            started.Microscope.IsConnected = true;
            Host.Selection.SelectLayer(layer);
            var limits = (SemTileLayerLimits)started.Plugin.TileSetEdit.TileLayerLimits;
            var material = parameters.MeaSettings.Material;
            // The high-voltage lower limit must not exceed the landing energy of the minimum slice
            // depth.
            Assert.True(limits.HighVoltageMin <= material.GetLandingEnergy(material.MinimumSliceDepth));
        }

        [Fact]
        public void AnUnusedLevelLeavesTheStackAndTheReferenceMovesToAUsedOne()
        {
            var (_, parameters) = TileSet(3);
            var settings = parameters.MeaSettings;
            var raised = new System.Collections.Generic.List<string>();
            settings.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            // The reference starts on level 1, which is switched off next.
            settings.ReferenceEnergyIndex = 1;

            // Disabling a level raises UsedEnergyLevels and drops that level from the used list,
            // leaving 2 of 3.
            settings.SetMeaEnergyUseFlag(1, false);
            Assert.Contains(nameof(ISemMeaSettingsCheckable.UsedEnergyLevels), raised);
            Assert.Equal(2, settings.NumberOfUsedEnergyLevels);
            Assert.DoesNotContain(settings.EnergyLevels[1], settings.UsedEnergyLevels);

            // A one-level template whose voltage equals level 2's makes SetReferenceEnergyIndex
            // pick index 2, matching the reference by voltage.
            var template = new SemAcquisitionParameters(BeamType.Electron);
            template.MeaSettings.NumberOfEnergyLevels = 1;
            template.MeaSettings.ReferenceEnergyIndex = 0;
            template.MeaSettings.EnergyLevels[0].BeamHighVoltage = settings.EnergyLevels[2].BeamHighVoltage;
            EnergyHelper.SetReferenceEnergyIndex(new TileSetTemplate(new TileLayer(), template, false), settings);
            Assert.Equal(2, settings.ReferenceEnergyIndex);

            // With no template, the reference falls to the remaining used level 0; with every
            // level off it becomes −1.
            settings.SetMeaEnergyUseFlag(2, false);
            EnergyHelper.SetReferenceEnergyIndex(null, settings);
            Assert.Equal(0, settings.ReferenceEnergyIndex);
            settings.SetMeaEnergyUseFlag(0, false);
            EnergyHelper.SetReferenceEnergyIndex(null, settings);
            Assert.Equal(-1, settings.ReferenceEnergyIndex);
        }

        [Fact]
        public void LevelsTakenFromAnotherTileSetGiveTheOwnOnesBackUnlessForgotten()
        {
            var (_, parameters) = TileSet(2);
            var settings = parameters.MeaSettings;
            var other = Guid.NewGuid();

            // Linking to another tile set's Guid makes the settings non-custom. Switching back to
            // custom clears the link and restores the tile set's own 2 levels, discarding the 4
            // set meanwhile.
            settings.SwitchMeaSettingsToUseOtherTileLayer(other);
            Assert.False(settings.IsCustom);
            Assert.Equal(other, settings.ReferencedTileLayerGuid);
            settings.NumberOfEnergyLevels = 4;
            settings.SwitchMeaSettingsToCustom();
            Assert.True(settings.IsCustom);
            Assert.Equal(Guid.Empty, settings.ReferencedTileLayerGuid);
            Assert.Equal(2, settings.NumberOfEnergyLevels);

            settings.SwitchMeaSettingsToUseOtherTileLayer(other);
            settings.NumberOfEnergyLevels = 4;
            // ClearMemory drops the remembered own settings, so the 4 levels set while linked stay
            // after switching back.
            settings.ClearMemory();
            settings.SwitchMeaSettingsToCustom();
            Assert.Equal(4, settings.NumberOfEnergyLevels);
        }

        /// <summary>
        /// Selects focus for aligning and stigmator only locally, builds an align-all job using the
        /// current microscope state, and starts it. The caller waits on the returned job's state.
        /// </summary>
        private AlignEnergiesJobParameters AlignAll(TileLayer layer, SemAcquisitionParameters parameters)
        {
            parameters.AutofunctionsDefinitions.Single(d => d.Name == AutofunctionsHelper.focusInfo.DisplayName).AlignSelected = true;
            parameters.AutofunctionsDefinitions.Single(d => d.Name == AutofunctionsHelper.stigmatorInfo.DisplayName).LocalSelected = true;
            var job = new AlignEnergiesJobParameters(AligningType.WithCurrentMicroscopeStatus, layer.PrepareInternalTilesetObjectForAligningEnergies(parameters, true))
            {
                Autofunctions = parameters.AutofunctionsDefinitions.ToSafeList(),
            };
            started.Plugin.JobTools.EnqueueAndStartSingleJob(job);
            return job;
        }

        [Fact]
        public void AligningAllRunsTheAligningAutofunctionsAtEachUsedLevelAndKeepsWhatTheyFound()
        {
            // Level 1 is turned off, so only levels 0 and 2 are aligned.
            started.OpenProject();
            var (layer, parameters) = TileSet(3);
            parameters.MeaSettings.SetMeaEnergyUseFlag(1, false);
            started.Microscope.IsConnected = true;

            var job = AlignAll(layer, parameters);
            Assert.True(Started.WaitFor(() => job.JobState == JobState.Finished));
            // Two runs, one per used level, all of type WorkingDistance: the stigmator is selected
            // only locally and adds no run.
            Assert.Equal(2, started.Microscope.AutofunctionRuns.Count);
            Assert.All(started.Microscope.AutofunctionRuns, run => Assert.Equal(AutoFunctionType.WorkingDistance, run.Type));
            var levels = parameters.MeaSettings.EnergyLevels;
            // Level 2 keeps the microscope's working distance and level 0 keeps the focus result,
            // while the unused level 1 keeps default optics.
            Assert.Equal(started.Microscope.SampleWorkingDistance, levels[2].SemMeaEnergyLevelOptics.WorkingDistance);
            Assert.Equal(AutofunctionResult.ResultStatusOk, levels[0].SemMeaAligningResults[AutofunctionsHelper.focusInfo]);
            Assert.True(levels[1].SemMeaEnergyLevelOptics.IsDefault);
            // The microscope is left at level 2's voltage, the last level aligned.
            Assert.Equal(levels[2].BeamHighVoltage.RawValue, started.Microscope.GetBeamHighVoltage(BeamType.Electron));
            var storage = started.Plugin.JobTools.DataStorageSettings;
            // One jpg per aligned level goes into the Monte Carlo folder, and a text file records
            // the focus result.
            Assert.Equal(2, Directory.GetFiles(storage.GetTilesetSubDirPath(layer, TilesetSubDirs.MonteCarlo_Aligning, VsVersion.Current), "*.jpg").Length);
            Assert.Equal("Focus: ResultStatusOk", File.ReadAllText(Directory.GetFiles(storage.GetTilesetSubDirPath(layer, TilesetSubDirs.Aligning, VsVersion.Ver2)).First()).Trim());
            Assert.True(Started.WaitFor(() => !started.Plugin.ProjectHelper.JobDirectorService.State.AJobIsRunning));
            Assert.False(started.Plugin.JobTools.IsSomeJobActive);
        }

        [Fact]
        public void StoppingTheDirectorCancelsTheAligning()
        {
            var (layer, parameters) = TileSet(2);
            started.Microscope.IsConnected = true;
            // Each autofunction takes 5 s, leaving time to stop the director before any run
            // completes.
            started.Microscope.AutofunctionDuration = TimeSpan.FromSeconds(5);
            JobDirectorState seen = null;
            var service = started.Plugin.ProjectHelper.JobDirectorService;
            // Keeps only the first state reported as Started, so later states cannot overwrite it.
            service.StateChanged += (sender, state) => seen = seen ?? (state.CurrentState == JobState.Started ? state : null);

            var job = AlignAll(layer, parameters);
            Assert.True(Started.WaitFor(() => seen != null));
            Assert.Same(job, seen.CurrentJob);
            Assert.True(seen.AJobIsRunning);
            // Stopping the acquisition director cancels the job, and no autofunction run is
            // recorded.
            service.AcquisitionJobDirector.Stop();
            Assert.True(Started.WaitFor(() => job.JobState == JobState.Canceled));
            Assert.Empty(started.Microscope.AutofunctionRuns);
        }

        [Fact]
        public void AligningOneLevelTellsThatItRunsAndAlignsOnlyThatLevel()
        {
            started.OpenProject();
            var (layer, parameters) = TileSet(2);
            started.Microscope.IsConnected = true;
            parameters.AutofunctionsDefinitions.Single(d => d.Name == AutofunctionsHelper.contrastBrightnessInfo.DisplayName).AlignSelected = true;
            var running = false;
            // Records whether the single-energy running flag was ever true while the job ran; the
            // handler is removed afterwards.
            Action watch = () => running |= S.AligningOfSingleEnergyIsRunning.V;
            S.AligningOfSingleEnergyIsRunning.ValueChanged += watch;
            var job = new AlignEnergyJobParameters(layer.Guid)
            {
                Tileset = layer.PrepareInternalTilesetObjectForAligningEnergies(parameters, true),
                Autofunctions = parameters.AutofunctionsDefinitions.ToSafeList(),
                EnergyIndex = 1,
            };
            var changes = new System.Collections.Concurrent.ConcurrentQueue<string>();
            parameters.MeaSettings.PropertyChanged += (sender, e) => changes.Enqueue(e.PropertyName);
            started.Plugin.JobTools.EnqueueAndStartSingleJob(job);
            Assert.True(Started.WaitFor(() => job.JobState == JobState.Finished));
            S.AligningOfSingleEnergyIsRunning.ValueChanged -= watch;

            Assert.True(running);
            Assert.False(S.AligningOfSingleEnergyIsRunning.V);
            // Level 1's gain becomes 50, level 0's optics stay default, and the settings announce
            // an EnergyLevels change.
            Assert.Equal(50, parameters.MeaSettings.EnergyLevels[1].SemMeaEnergyLevelOptics.Gain);
            Assert.True(parameters.MeaSettings.EnergyLevels[0].SemMeaEnergyLevelOptics.IsDefault);
            Assert.Contains("EnergyLevels", changes);
        }

        [Fact]
        public void GrabbingAligningImagesSavesOneFinalImagePerUsedLevelWhichResettingDeletes()
        {
            started.OpenProject();
            var (layer, parameters) = TileSet(2);
            started.Microscope.IsConnected = true;
            // The acquisition job is filled by the jobs factory. It writes one final aligning
            // image per level into the AligningTestsAfterAligning folder and runs no autofunction.
            var job = new SemTilelayerAcquisitionJobParameters(layer, started.Plugin.TileLayerManager, parameters);
            started.Plugin.JobTools.JobsFactory.Fill_SemTileLayerAcquisitionJobParameters(job, false);
            started.Plugin.JobTools.EnqueueAndStartSingleJob(job);
            Assert.True(Started.WaitFor(() => job.JobState == JobState.Finished));

            var storage = started.Plugin.JobTools.DataStorageSettings;
            var folder = storage.GetTilesetSubDirPath(layer, TilesetSubDirs.AligningTestsAfterAligning, VsVersion.VS2to224);
            foreach (var level in parameters.MeaSettings.EnergyLevels)
            {
                // Each file name is built from the level's voltage as an integer.
                Assert.True(File.Exists(Path.Combine(folder, DataStorageSettings.GetAligningFinalImageFilename((int)level.BeamHighVoltage.RawValue, ".jpg"))));
            }
            Assert.Empty(started.Microscope.AutofunctionRuns);

            // Removing the alignment plugin data deletes that folder.
            storage.RemoveAlignmentPluginData(layer);
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void ALevelGoesToTheColumnPresetsAndComesBackRelativeToTheReferenceFocus()
        {
            var (_, parameters) = TileSet(2);
            started.Microscope.IsConnected = true;
            var level = parameters.MeaSettings.EnergyLevels[0];
            // 400 pA, 4.2 mm working distance and gain 45 go into a preset whose spot size comes
            // from the beam current.
            level.BeamCurrent = new Ampere(400e-12, AmpereUnit.Ampere);
            level.SemMeaEnergyLevelOptics.WorkingDistance = 4.2e-3;
            level.SemMeaEnergyLevelOptics.Gain = 45;
            var preset = ColumnPresetFactory.Create("c1", "SEM", "Electron");
            preset.Spotsize = level.BeamCurrent.RawValue.ConvertBeamCurrentToSpotSize();
            // The preset is filled relative to a 5 mm reference focus and stored through the Xtui
            // interop.
            EnergyLevelColumnPresetConvertor.FillColumnPresetByEnergyLevel(preset, level, 5e-3);
            var xtui = started.Plugin.Xtui;
            Assert.True(xtui.IsAvailable());
            xtui.SetColumnPreset(preset);

            // The preset is listed only under the "SEM" group it was created in, not under
            // "Standard".
            Assert.Empty(xtui.GetColumnPresets("Standard", "Electron").Presets);
            var presets = xtui.GetColumnPresets("SEM", "Electron");
            var writer = new StringWriter();
            // Round-trips the group through XmlSerializer so the lookup runs on the deserialized
            // presets.
            new XmlSerializer(typeof(PresetsGroup)).Serialize(writer, presets);
            presets = (PresetsGroup)new XmlSerializer(typeof(PresetsGroup)).Deserialize(new StringReader(writer.ToString()));
            // A voltage 5 V off still counts as the same, while 10 V does not.
            var found = presets.SelectFirst(cp => Utils.AreVoltagesTheSame(cp.HighVoltage, level.BeamHighVoltage.RawValue + 5));
            Assert.NotNull(found);
            Assert.Null(presets.SelectFirst(cp => Utils.AreVoltagesTheSame(cp.HighVoltage, level.BeamHighVoltage.RawValue + 10)));

            var other = parameters.MeaSettings.EnergyLevels[1];
            // Reading the preset back with a 6 mm reference gives 4.2 + (6 − 5) = 5.2 mm, so the
            // working distance moves with the reference focus.
            EnergyLevelColumnPresetConvertor.FillEnergyLevelByColumnPreset(other, found, 6e-3);
            Assert.Equal(400e-12, other.BeamCurrent.RawValue, 15);
            Assert.Equal(5.2e-3, other.SemMeaEnergyLevelOptics.WorkingDistance.Value, 12);
            Assert.Equal(45, other.SemMeaEnergyLevelOptics.Gain);
        }
    }
}
