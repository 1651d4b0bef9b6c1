/*
 * Works out a slicing plan for the selected tile layer. From the depths of the layer's energy
 * levels and their optical spacing, it finds which physical slice thicknesses, energy counts and
 * starting depths fit together, then writes the chosen plan back as per-level energy use flags.
 * Model changes, project-setting changes and workflow activation all lead into RefreshValues. That
 * method runs on the dispatcher under the isRefreshing guard, rebuilds the option lists and
 * re-picks the selections. Picks made during a refresh re-enter through the SelectedEnergyCount
 * and SelectedStartingDepth setters, where the guard blocks a second refresh or apply.
 * SetCorrectStackToSlicingPlan copies the result into SliceGraphicsViewModel, and
 * CreateTilesetCommand copies the tile layer to an offset position.
 */
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSet;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.TileSetProperties;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Workflow;
using Rendario.Types;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Plugin.SEM.Model.Project;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class DataDefinitionWorkflowItemViewModel : SelectionBase
    {
        private readonly Maps.Plugins.Interfaces.Services.IDispatcherService dispatcher;
        /// <summary>
        /// Scale applied to thickness and depth values before they go to SliceGraphicsViewModel, so
        /// 4e-8 becomes 40.
        /// </summary>
        private const double m2nm = 1e9;
        /// <summary>
        /// Set while a dispatched refresh or an apply runs; while it is set, RefreshValues and
        /// ApplySlicingParameters do nothing, which breaks the loop through the selection setters.
        /// </summary>
        private bool isRefreshing;

        /// <summary>
        /// Scratch formatter that turns candidate thickness values into the same strings
        /// PossiblePhysicalSliceThicknessess holds; its limits are wide enough to accept any value.
        /// </summary>
        private readonly LimitedPhysicalValueViewModel<double> formatter = new LimitedPhysicalValueViewModel<double>(double.MinValue, double.MaxValue, Formats.SliceDepthAndThicknessUnit, Formats.SliceThicknessFormat);
        /// <summary>
        /// Orders the thickness strings by their numeric value when new entries are inserted.
        /// </summary>
        private readonly DepthComparer depthComparer = new DepthComparer();
        private ISemMicroscopeManager SemMicroscopeManager => microscopeManager;

        public DataDefinitionWorkflowItemViewModel(Maps.Plugins.Interfaces.Services.ISelectionService selectionService, Maps.Plugins.Interfaces.Services.ILayersManagerService layersManagerService, Maps.Plugins.Services.Layers.DataCache.ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, ISemProjectHelper semProjectHelper, ISemMicroscopeManager microscopeManager, Maps.Plugins.Interfaces.Services.IDispatcherService dispatcher,
            TileSetEditViewModel tileSetEditViewModel,
            TileSetAdvancedCommonAcquisitionSettingsViewModel tileSetAdvancedCommonAcquisitionSettingsViewModel)
            : base(selectionService, layersManagerService, tileLayerDataCache, microscopeManager, dispatcher)
        {
            this.semProjectHelper = semProjectHelper;
            this.dispatcher = dispatcher;
            RegisterForEventsFrom<ISemMeaSettingsCheckable>("MeaSettings");

            BasicTilesetPropertiesViewModel = new BasicTilesetPropertiesViewModel(selectionService, layersManagerService, tileLayerDataCache, microscopeManager, dispatcher, tileSetEditViewModel, tileSetAdvancedCommonAcquisitionSettingsViewModel);
            // Only candidates between 2e-8 and 1.5e-7 are ever offered by RefreshValues.
            PhysicalSliceThickness = new(2e-8, 1.5e-7, Formats.SliceDepthAndThicknessUnit, Formats.SliceThicknessFormat);
            // Only edits made through the Value property lead back into a refresh and an apply.
            PhysicalSliceThickness.ValueChangedByValueProperty += PhysicalSliceThickness_ValueChangedByValueProperty;
            OpticalSliceThickness = new(1e-9, 1.5e-7, Formats.SliceDepthAndThicknessUnit, Formats.SliceThicknessFormat);
            StartingEnergy = new(0, double.MaxValue, Formats.LandingEnergyUnit, Formats.LandingEnergyFormat);
            SliceGraphicsViewModel = new SliceGraphicsViewModel { PhysicalSliceThickness = PhysicalSliceThickness.Value * m2nm };
            JobDirectorService = semProjectHelper.JobDirectorService;
            // The command can't run while an energy alignment job is running.
            CreateTilesetCommand = new Maps.Plugins.ViewModels.MapsCommand(_ => CreateTilesetCommandExecute(), () => !AlignmentJobIsRunning, "CreateTilesetCommand", false);

            PossiblePhysicalSliceThicknessess = new ObservableCollection<string>();

            // These subscriptions are the outside triggers that keep the lists in step with
            // project settings and running jobs.
            semProjectHelper.VsWorkflowActivatedChanged += SemProjectHelper_VsWorkflowActivatedChanged;
            semProjectHelper.SemProjectSettingsChanged += SemProjectHelper_SemProjectSettingsChanged;
            JobDirectorService.StateChanged += JobDirectorService_StateChanged;
        }

        private void SemProjectHelper_VsWorkflowActivatedChanged(object sender, bool e)
        {
            // Only activation causes work; on deactivation RefreshValues would return at once
            // anyway.
            if (e)
            {
                RaiseGetterPropertiesChange();
                RefreshValues(false, true);
            }
        }

        private void JobDirectorService_StateChanged(object sender, JobDirectorState e)
        {
            var oldValue = AlignmentJobIsRunning;
            // True only when a job is running and it is one of the two energy alignment job types.
            AlignmentJobIsRunning = e.AJobIsRunning && (e.CurrentJob is AlignEnergiesJobParameters || e.CurrentJob is AlignEnergyJobParameters);

            // CanExecuteChanged is raised only on a real transition, and it is sent through the
            // dispatcher.
            if (oldValue != AlignmentJobIsRunning)
            {
                dispatcher.BeginInvoke(CreateTilesetCommand.RaiseCanExecuteChanged);
            }

            // Covers any current job, alignment or not; it is a plain auto property, so its change
            // is raised by hand.
            SomeJobIsRunning = e.CurrentJob != null;
            OnPropertyChanged(nameof(SomeJobIsRunning));
        }

        private void SemProjectHelper_SemProjectSettingsChanged(object sender, Base.Types.EventArgs<string> e)
        {
            // Other setting names are ignored; with localChange false the refresh reloads the
            // thickness from VsJobSettings.
            if (e.Data == "SliceThickness" || e.Data == "SemProjectSettings")
            {
                RefreshValues(false);
            }
        }

        /// <summary>
        /// Places the copy one step further out for each SBFI layer already checked for
        /// acquisition. For example, a field width of 100 µm with 2 checked layers gives a count of
        /// 3, a 20 µm tile size and a beam-shift delta of (60 µm, -60 µm), which is turned into
        /// stage axes by the scan rotation.
        /// </summary>
        private void CreateTilesetCommandExecute()
        {
            var scanRotation = SemMicroscopeManager.GetScanRotationDeg(SemAcquisitionParameters.BeamType);
            var existingTileLayersCount = semProjectHelper.GetSBFITileLayersCheckedForAcquisition().Count + 1;
            var tileSize = TileLayer.TileHfw.Meters * 0.2; // 20 % the size of field of view

            // Beam shift moves the picture to right => picture moves to left so we calculate with minus => delta is negative
            var sliceDelta = new BeamShiftXYCorrection(existingTileLayersCount * tileSize, -existingTileLayersCount * tileSize).ToStage(scanRotation);

            // The stage delta is subtracted from the source layer's origin.
            var position = new Base.Types.Position(TileLayer.Origin.X.Value.Meters - sliceDelta.DeltaX, TileLayer.Origin.Y.Value.Meters - sliceDelta.DeltaY);
            semProjectHelper.CopyAndUpdateTileLayer(TileLayer, position);
            RaiseGetterPropertiesChange();
        }

        protected override void OnModelChanged([CallerMemberName] string? propertyName = null)
        {
            base.OnModelChanged(propertyName);
            // Nothing here reacts while the workflow is inactive.
            if (!semProjectHelper.VsWorkflowActive)
            {
                return;
            }
            switch (propertyName)
            {
                // Changes to the layer's acquisition data rebuild everything and adopt the layer's
                // own energy count and start depth, because isTileLayerChanged is true.
                case nameof(SemAcquisitionParameters):
                case "UsedEnergyPositions":
                case nameof(SemAcquisitionParameters.MeaSettings):
                case "EnergyLevels":
                    RaiseGetterPropertiesChange();
                    RefreshValues(false, true);
                    break;
                // These only affect IsEnabled, so no rebuild is needed.
                case "HasAcquiredTiles":
                case "Permissions":
                    OnPropertyChanged(nameof(IsEnabled));
                    break;
            }
        }

        /// <summary>
        /// IsEnabled and CanChangePhysicalSliceThickness are computed properties, so their change
        /// notices are posted by hand on the dispatcher together with the command's CanExecute
        /// refresh.
        /// </summary>
        private void RaiseGetterPropertiesChange()
        {
            dispatcherService.BeginInvoke(() =>
            {
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(CanChangePhysicalSliceThickness));
                CreateTilesetCommand.RaiseCanExecuteChanged();
            });
        }

        private void PhysicalSliceThickness_ValueChangedByValueProperty(object? sender, ValueChangeEventArgs<double> e)
        {
            SliceGraphicsViewModel.PhysicalSliceThickness = PhysicalSliceThickness.Value * m2nm;
            // localChange true keeps the refresh from reloading the project value over the user's
            // edit. RefreshValues only queues its work, so the apply below uses the selections as
            // they stand now.
            RefreshValues(true);
            ApplySlicingParameters();
        }

        private void ApplySlicingParameters()
        {
            // The isRefreshing guard stops the SetMeaEnergyUseFlag calls from starting a
            // RefreshValues or a nested apply. Energy flags are never rewritten once the tile
            // layer has acquired tiles, nor while no starting depth is chosen.
            if (!isRefreshing && SemAcquisitionParameters != null && !TileLayer.HasAcquiredTiles && SelectedStartingDepth != null)
            {
                isRefreshing = true;
                try
                {
                    // Every flag is cleared first, so only the levels of the new plan stay set.
                    for (int i = 0; i < SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels; i++)
                    {
                        SemAcquisitionParameters.MeaSettings.SetMeaEnergyUseFlag(i, false);
                    }

                    // Assumes level i lies at the first level's depth plus i times OpticalSpacing.
                    // For example, a first depth of 10 nm, spacing 5 nm, start 20 nm and optical
                    // thickness 15 nm give skip 2 and step 3, so a count of 3 flags indices 2, 5
                    // and 8.
                    int skippedSlicesInBeginning = (int)Math.Round((SelectedStartingDepth.RawValue - SemAcquisitionParameters.MeaSettings.EnergyLevels.First().Depth.RawValue) / SemAcquisitionParameters.MeaSettings.OpticalSpacing);
                    int usedSlicePosition = (int)Math.Round(OpticalSliceThickness.Value / SemAcquisitionParameters.MeaSettings.OpticalSpacing);
                    // With a null SelectedEnergyCount the comparison is false, and with a step of
                    // 0 the bound equals the start, so in both cases no flag is set.
                    for (int i = skippedSlicesInBeginning; i < skippedSlicesInBeginning + (SelectedEnergyCount * usedSlicePosition); i += usedSlicePosition)
                    {
                        SemAcquisitionParameters.MeaSettings.SetMeaEnergyUseFlag(i, true);
                    }

                    EnergyHelper.SetReferenceEnergyIndex(semProjectHelper.ActiveTemplate, SemAcquisitionParameters.MeaSettings);
                }
                finally
                {
                    isRefreshing = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the thickness list, energy counts and starting depths, then re-picks each
        /// selection. localChange false reloads the thickness from project settings;
        /// isTileLayerChanged true takes the energy count and start depth from the layer instead of
        /// keeping the current ones.
        /// </summary>
        private void RefreshValues(bool localChange, bool isTileLayerChanged = false)
        {
            // A call made during a refresh is dropped, not queued.
            if (!semProjectHelper.VsWorkflowActive || isRefreshing) return;

            dispatcherService.BeginInvoke(() =>
            {
                isRefreshing = true;
                try
                {
                    if (SemAcquisitionParameters != null)
                    {
                        var availableEnergyLevels = SemAcquisitionParameters.MeaSettings.EnergyLevels.ToList();
                        var possibleSliceDepthsText = new List<string>();

                        // Candidates are multiples of OpticalSpacing between the larger of the
                        // thickness minimum and the shallowest depth, and the deepest depth. For
                        // example, spacing 5 nm, depths 10 to 100 nm and a 20 nm minimum give
                        // indices 4 to 20. With no levels there is a single candidate, and it
                        // fails the multiple-energy test.
                        var minIndex = (int)Math.Round(Math.Max(PhysicalSliceThickness.Minimum, availableEnergyLevels.Count > 0 ? availableEnergyLevels.Min(x => x.Depth.RawValue) : double.MinValue) / SemAcquisitionParameters.MeaSettings.OpticalSpacing);
                        var maxIndex = (int)Math.Round((availableEnergyLevels.Count > 0 ? availableEnergyLevels.Max(x => x.Depth.RawValue) : PhysicalSliceThickness.Minimum) / SemAcquisitionParameters.MeaSettings.OpticalSpacing);
                        var availableDepths = availableEnergyLevels.Select(x => x.Depth.RawValue).ToList();

                        for (int i = minIndex; i <= maxIndex; i++)
                        {
                            var value = SemAcquisitionParameters.MeaSettings.OpticalSpacing * i;
                            // A thickness is offered only if at least two energies can split it
                            // over existing depths.
                            if (value >= PhysicalSliceThickness.Minimum && value <= PhysicalSliceThickness.Maximum && CanUseMultipleEnergies(availableDepths, value))
                            {
                                formatter.Value = value;
                                possibleSliceDepthsText.Add(formatter.ValueStr);
                            }
                        }

                        SliceGraphicsViewModel.TickStepSize = SemAcquisitionParameters.MeaSettings.OpticalSpacing * m2nm;

                        // Updating by difference keeps the entries that remain, rather than
                        // replacing the whole collection.
                        List<string> itemsToRemove = PossiblePhysicalSliceThicknessess.Where(x => !possibleSliceDepthsText.Contains(x)).ToList();
                        List<string> itemsToAdd = possibleSliceDepthsText.Where(x => !PossiblePhysicalSliceThicknessess.Contains(x)).ToList();
                        PossiblePhysicalSliceThicknessess.RemoveRange(itemsToRemove);
                        foreach (var item in itemsToAdd)
                        {
                            PossiblePhysicalSliceThicknessess.AddSorted(item, depthComparer);
                        }

                        // For outside changes the project's stored thickness wins, even when it
                        // lies outside the limits.
                        if (!localChange)
                        {
                            PhysicalSliceThickness.SetValueNoLimitsCheck(semProjectHelper.SemProjectSettings.VsJobSettings.SliceThickness);
                        }

                        // After the list changed, or when every entry is new, a thickness that is
                        // no longer offered is replaced by the last, and so largest, entry, but
                        // only if it may be changed.
                        if ((itemsToRemove.Count > 0 || itemsToAdd.Count == PossiblePhysicalSliceThicknessess.Count) && !PossiblePhysicalSliceThicknessess.Contains(PhysicalSliceThickness.ValueStr) && PossiblePhysicalSliceThicknessess.Any() && CanChangePhysicalSliceThickness)
                        {
                            PhysicalSliceThickness.ValueStr = PossiblePhysicalSliceThicknessess.Last();
                        }

                        var physicalThicknessValue = PhysicalSliceThickness.Value;
                        PhysicalSliceThickness.SetValueNoLimitsCheck(0);
                        PhysicalSliceThickness.SetValueNoLimitsCheck(physicalThicknessValue);

                        semProjectHelper.SemProjectSettings.VsJobSettings.SliceThickness = physicalThicknessValue;
                        if (CanChangePhysicalSliceThickness)
                        {
                            semProjectHelper.SemProjectSettings.VsJobSettings.SliceThickness = PhysicalSliceThickness.Value;
                        }

                        // The energy counts that fit the thickness now in effect.
                        PossibleEnergies = GetEnergyCounts(availableDepths, PhysicalSliceThickness.Value);
                        if (isTileLayerChanged)
                        {
                            // For a layer change, the layer's own used count is kept if it still
                            // fits; otherwise the selection is cleared.
                            var numberOfUsedEnergies = SemAcquisitionParameters.MeaSettings.NumberOfUsedEnergyLevels;
                            if (PossibleEnergies.Contains(numberOfUsedEnergies))
                            {
                                SelectedEnergyCount = numberOfUsedEnergies;
                            }
                            else
                            {
                                SelectedEnergyCount = null;
                            }
                        }
                        else
                        {
                            // A read-only layer shows the largest possible count; an editable one
                            // keeps its count if valid, else falls back to the smallest.
                            if (!IsEnabled)
                            {
                                SelectedEnergyCount = PossibleEnergies.Count > 0 ? PossibleEnergies.Last() : 0;
                            }
                            else
                            {
                                // A null selection maps to int.MinValue, which is never in the
                                // list, so it also falls back.
                                if (!PossibleEnergies.Contains(SelectedEnergyCount ?? int.MinValue))
                                {
                                    SelectedEnergyCount = PossibleEnergies.Count > 0 ? PossibleEnergies.First() : 0;
                                }
                            }
                        }

                        // Optical thickness is the physical thickness split across the energies,
                        // e.g. 60 nm over 3 gives 20 nm; a null count gives 0.
                        OpticalSliceThickness.SetValueNoLimitsCheck(PhysicalSliceThickness.Value / SelectedEnergyCount ?? default);

                        // Copied first, because setting SelectedStartingDepth below replaces the
                        // property.
                        var startingDepth = SelectedStartingDepth;

                        if (availableEnergyLevels.Count > 0)
                        {
                            if (isTileLayerChanged)
                            {
                                // The layer's first used level, or else its first level, defines
                                // both the starting energy and the starting depth.
                                var energy = SemAcquisitionParameters.MeaSettings.UsedEnergyLevels.FirstOrDefault() ?? availableEnergyLevels.First();
                                StartingEnergy.SetValueNoLimitsCheck(energy.BeamHighVoltage.RawValue);
                                startingDepth = energy.Depth;
                            }
                            else
                            {
                                // Otherwise the starting energy follows the level at the current
                                // starting depth, with the same fallback as above.
                                var energyLevel = SemAcquisitionParameters.MeaSettings.EnergyLevels.FirstOrDefault(e => startingDepth != null && Utils.AreDepthsTheSame(e.Depth.RawValue, startingDepth.RawValue));
                                StartingEnergy.SetValueNoLimitsCheck(energyLevel?.BeamHighVoltage.RawValue ?? (SemAcquisitionParameters.MeaSettings.UsedEnergyLevels.FirstOrDefault() ?? availableEnergyLevels.First()).BeamHighVoltage.RawValue);
                            }
                        }

                        // Computed after the count and optical thickness above, since both decide
                        // which depths qualify.
                        PossibleStartingDepths = GetPossibleStartingDepths(availableDepths);
                        if (startingDepth == null)
                        {
                            SelectedStartingDepth = PossibleStartingDepths.FirstOrDefault();
                        }
                        else
                        {
                            if (isTileLayerChanged)
                            {
                                // On a layer change an unmatched depth leaves no selection; for
                                // local changes the first possible depth is used instead.
                                SelectedStartingDepth = PossibleStartingDepths.FirstOrDefault(x => Utils.AreDepthsTheSame(x.RawValue, startingDepth?.RawValue ?? -1));
                            }
                            else
                            {
                                SelectedStartingDepth = PossibleStartingDepths.FirstOrDefault(x => Utils.AreDepthsTheSame(x.RawValue, startingDepth?.RawValue ?? -1)) ?? PossibleStartingDepths.FirstOrDefault();
                            }
                        }
                        SetCorrectStackToSlicingPlan();
                    }
                }
                finally
                {
                    isRefreshing = false;
                }
            });
        }

        /// <summary>
        /// An editable layer shows the planned positions, starting at the chosen depth and spaced
        /// by the optical thickness; for example, start 20, spacing 20 and count 3 give 20, 40 and
        /// 60. Otherwise the positions come from the layer's acquisition parameters.
        /// </summary>
        private void SetCorrectStackToSlicingPlan()
        {
            if (IsEnabled)
            {
                SliceGraphicsViewModel.PhysicalSliceThickness = PhysicalSliceThickness.Value * m2nm;
                if (SelectedStartingDepth != null)
                {
                    var convertedStartingDepth = SelectedStartingDepth.RawValue * m2nm;
                    var convertedOpticalThickness = OpticalSliceThickness.Value * m2nm;
                    var cnt = SelectedEnergyCount;
                    var opticalDepths = new List<double>();
                    // A null count fails the comparison, leaving the list empty.
                    for (int i = 0; i < cnt; i++)
                    {
                        opticalDepths.Add(convertedStartingDepth + i * convertedOpticalThickness);
                    }
                    SliceGraphicsViewModel.OpticalSlicePositions = opticalDepths;
                }
                else
                {
                    SliceGraphicsViewModel.OpticalSlicePositions = new List<double>();
                }
            }
            else
            {
                SliceGraphicsViewModel.OpticalSlicePositions = EnergyHelper.CreateOpticalSlicesList(SemAcquisitionParameters);
            }
        }

        /// <summary>
        /// A depth qualifies when each of the next SelectedEnergyCount optical steps from it is
        /// also an available depth. With a null or zero count the range is empty, so every depth
        /// qualifies. Values are rounded to 9 decimals.
        /// </summary>
        private ObservableCollection<Length> GetPossibleStartingDepths(IEnumerable<double> availableDepths)
        {
            var energyCount = Enumerable.Range(1, SelectedEnergyCount ?? 0);
            var startingDepths = availableDepths
                .Where(x => energyCount.All(e => availableDepths.Any(y => Utils.AreDepthsTheSame(y, x + OpticalSliceThickness.Value * (e - 1)))))
                .Select(x => new Length(Math.Round(x, 9)));
            return new ObservableCollection<Length>(startingDepths);
        }

        /// <summary>
        /// Tries every count from 1 up to the number of levels. Count 1 fits whenever any depth
        /// exists, because its only target is the start depth itself.
        /// </summary>
        private ObservableCollection<int> GetEnergyCounts(IEnumerable<double> availableDepths, double physicalSliceThickness)
        {
            var energyCounts = new ObservableCollection<int>();
            for (int count = 1; count <= SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels; count++)
            {
                if (HasDepthSequence(availableDepths, physicalSliceThickness, count))
                {
                    energyCounts.Add(count);
                }
            }
            return energyCounts;
        }

        /// <summary>
        /// Starts at 2, so a thickness that only one energy can cover is left out of the list.
        /// </summary>
        private bool CanUseMultipleEnergies(IEnumerable<double> availableDepths, double physicalSliceThickness)
        {
            for (int count = 2; count <= SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels; count++)
            {
                if (HasDepthSequence(availableDepths, physicalSliceThickness, count))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool HasDepthSequence(IEnumerable<double> availableDepths, double physicalSliceThickness, int count)
        {
            var energyCount = Enumerable.Range(1, count);
            // True if some start depth x has x + thickness/count*(e-1) available for each e from 1
            // to count. For depths every 5 nm from 10 to 100, a 60 nm thickness with count 3 needs
            // steps of 20 nm, and 10, 30, 50 match.
            return availableDepths.AsParallel().Any(x => energyCount.All(e => availableDepths.Any(y => Utils.DoublesAreCloseEnough2(y, x + physicalSliceThickness / count * (e - 1)))));
        }

        public Maps.Plugins.Interfaces.IMapsCommand CreateTilesetCommand { get; }

        public BasicTilesetPropertiesViewModel BasicTilesetPropertiesViewModel { get; private set; }
        public LimitedPhysicalValueViewModel<double> PhysicalSliceThickness { get; private set; }
        public LimitedPhysicalValueViewModel<double> OpticalSliceThickness { get; private set; }
        public LimitedPhysicalValueViewModel<double> StartingEnergy { get; private set; }


        public SliceGraphicsViewModel SliceGraphicsViewModel { get; private set; }
        public bool SomeJobIsRunning { get; private set; }

        public bool AlignmentJobIsRunning
        {
            get { return Get(); }
            set { Set(value); }
        }

        public ObservableCollection<int> PossibleEnergies
        {
            get { return Get(); }
            set { Set(value); }
        }

        public ObservableCollection<Rendario.Types.Length> PossibleStartingDepths
        {
            get { return Get(); }
            set { Set(value); }
        }

        public ObservableCollection<string> PossiblePhysicalSliceThicknessess
        {
            get { return Get(); }
            set { Set(value); }
        }

        public string? PhysicalSliceThicknessTooltip => !CanChangePhysicalSliceThickness ? "Value cannot be changed as tileset with defined physical slice thickness already exists." : null;

        public int? SelectedEnergyCount
        {
            get { return Get(); }
            // A changed count refreshes, redraws and re-applies. During a refresh the guard turns
            // the refresh and the apply into no-ops, leaving only the redraw.
            set { if (Set(value)) { RefreshValues(false); SetCorrectStackToSlicingPlan(); ApplySlicingParameters(); } }

        }

        public Length? SelectedStartingDepth
        {
            get { return Get(); }
            // Clearing the depth does nothing more; a new depth redraws, refreshes and re-applies,
            // subject to the same guard.
            set { if (Set(value) && value != null) { SetCorrectStackToSlicingPlan(); RefreshValues(false); ApplySlicingParameters(); } }
        }

        /// <summary>
        /// Editable only while the layer has no acquired tiles and its permissions include Delete.
        /// </summary>
        public bool IsEnabled => TileLayer != null && !TileLayer.HasAcquiredTiles && TileLayer.Permissions.HasFlag(Maps.Plugins.DataTypes.LayerPermission.Delete);

        private ISemProjectHelper semProjectHelper;

        public bool CanChangePhysicalSliceThickness
        {
            get
            {
                var canChangePhysicalSliceThickness = IsEnabled;
                if (semProjectHelper.CurrentProject != null)
                {
                    var tileSets = semProjectHelper.GetSBFITileLayers();
                    // Once a project holds more than one SBFI tile layer, the thickness is fixed,
                    // even for an editable layer.
                    canChangePhysicalSliceThickness &= tileSets.Count() <= 1;
                }
                return canChangePhysicalSliceThickness;
            }
        }

        public IJobDirectorService JobDirectorService { get; }

        /// <summary>
        /// Parses each string back to a number, so "100" sorts after "25" instead of by text order.
        /// </summary>
        private class DepthComparer : IComparer<string>
        {
            /// <summary>
            /// It has its own formatter because Compare overwrites ValueStr on each call.
            /// </summary>
            private readonly LimitedPhysicalValueViewModel<double> formatter = new LimitedPhysicalValueViewModel<double>(double.MinValue, double.MaxValue, Formats.SliceDepthAndThicknessUnit, Formats.SliceThicknessFormat);

            public int Compare(string? x, string? y)
            {
                formatter.ValueStr = x;
                var valX = formatter.Value;
                formatter.ValueStr = y;
                var valY = formatter.Value;
                return valX.CompareTo(valY);
            }
        }
    }
}
