/*
 * Drives the multi-energy aligning panel of the SEM plugin: it exposes commands that start or stop
 * an energy-alignment job, grab illustration images for every energy, reset alignment data, open
 * the aligning results folder, and copy energy levels from or to the microscope's column presets.
 * Each command's CanExecute reads the current acquisition parameters, tile layer, job activity and
 * microscope connection. Job-engine state changes, synchronizer availability, model property
 * changes and the energy setup's aligning state all re-raise CanExecuteChanged through the
 * dispatcher. Jobs are built from the selected tile layer and parameters, then handed to the job
 * tools to enqueue and start.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using AutoFunctionLibrarySem;
    using Rendario.Applications.Perseus.Plugin.SEM.MEA;
    using Rendario.Applications.Perseus.Plugin.SEM.Manager;
    using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Autofunctions;
    using Rendario.Applications.Perseus.Plugin.SEM.XTUIInteroperability;
    using Rendario.Applications.SAL;
    using Rendario.Common.Metadata;
    using Rendario.Common.Quantities;
    using global::Maps.Common.PerseusBase;
    using global::Maps.LoggingService;
    using global::Maps.Plugin.SEM.API.AcquireRequestObjects;
    using global::Maps.Plugins.DataTypes;
    using global::Maps.Plugins.Interfaces;
    using global::Maps.Plugins.Interfaces.Services;
    using global::Maps.Plugins.Services.Layers.DataCache;
    using global::Maps.Plugins.ViewModels;
    using global::Maps.Plugins.ViewModels.Messaging;
    using global::Plugin.SEM.Datastructures.Enums;
    using global::Plugin.SEM.Infrastructure;
    using global::Plugin.SEM.Infrastructure.PublicStates;
    using global::Plugin.SEM.Infrastructure.Shared;
    using global::Plugin.SEM.Interfaces;
    using global::Plugin.SEM.Interfaces.Enums;
    using global::Plugin.SEM.Model.Project;
    using global::Plugin.SEM.XTUIInteroperability;

    public class MultiEnergyAligningViewModel : SelectionBase
    {                             
        /// <summary>
        /// May be null because the constructor passes it on with a null-conditional. Execute and
        /// CanExecute methods check it before use, but some do so only through
        /// JobToolsAndMicroscopeReady.
        /// </summary>
        private readonly JobTools jobtools;
        private readonly ISemProjectHelper semProjectHelper;
        private readonly IXtuiParametersSynchronizer xtuiParameterSynchronizer;
        private readonly ISemJobEngineAdapter semJobEngine;
        private readonly ISemTileLayerManager semTileLayerManager;

        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Passed unchanged into the settings-dialog event so the dialog can decide whether to
        /// offer an align action.
        /// </summary>
        private readonly bool showAlignButton;

        private AligningState aligningState;

        public MultiEnergyAligningViewModel(
            ISelectionService selectionService,
            ILayersManagerService layersManagerService,
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
            JobTools jobtools,
            ISemProjectHelper semProjectHelper,
            IDispatcherService dispatcher,
            IXtuiParametersSynchronizer xtuiParameterSynchronizer,
            ISemJobEngineAdapter semJobEngine,
            ISemTileLayerManager semTileLayerManager,
            EnergySetupViewModel energySetupViewModel,
            IEventAggregator eventAggregator,
            bool showAlignButton)
            : base(selectionService, layersManagerService, tileLayerDataCache, jobtools?.MicroscopeManager, dispatcher)
        {
            // The services are stored before the commands are built and before subscribing,
            // because the event handlers call RaiseCanExecuteChanged on these commands.
            this.jobtools = jobtools;
            this.semProjectHelper = semProjectHelper;
            this.xtuiParameterSynchronizer = xtuiParameterSynchronizer;
            this.semJobEngine = semJobEngine;
            this.semTileLayerManager = semTileLayerManager;
            this.EnergySetupViewModel = energySetupViewModel;
            this.eventAggregator = eventAggregator;
            this.showAlignButton = showAlignButton;

            this.AlignAllCommand = new MapsCommand(AlignAllExecute, AlignAllCanExecute, nameof(MultiEnergyAligningViewModel.AlignAllCommand));
            this.ResetAligningCommand = new MapsCommand(ResetAligningExecute, ResetAligningCanExecute, nameof(MultiEnergyAligningViewModel.ResetAligningCommand));
            this.FromPresetsCommand = new MapsCommand(FromPresetsExecute, FromPresetsCanExecute, nameof(MultiEnergyAligningViewModel.FromPresetsCommand));
            this.ToPresetsCommand = new MapsCommand(ToPresetsExecute, ToPresetsCanExecute, nameof(MultiEnergyAligningViewModel.ToPresetsCommand));
            this.ShowAlignResultsCommand = new MapsCommand(ShowAlignResultsExecute, ShowAlignResultsCanExecute, nameof(MultiEnergyAligningViewModel.ShowAlignResultsCommand));
            this.GrabAligningImagesCommand = new MapsCommand(GrabIllustrationImageForAllEnergiesExecute, GrabIllustrationImageForAllEnergiesCanExecute, nameof(MultiEnergyAligningViewModel.GrabAligningImagesCommand));
            this.OpenAligningSettingsCommand = new MapsCommand((_) => OpenAligningSettings(), () => true, nameof(OpenAligningSettingsCommand));

            // Subscription happens last, once every command exists. Otherwise an early
            // StateChanged or PropertyChanged event would reach a null command.
            this.SetSubscription(true);
        }

        private void OpenAligningSettings()
        {
            // Publishes on the calling thread. If no aggregator was injected, the null-conditional
            // turns the command into a no-op.
            this.eventAggregator?.PublishOnCurrentThread(new OpenAutofunctionsAligingDialogEvent(this, this.showAlignButton));
        }

        public IMapsCommand OpenAligningSettingsCommand
        {
            get;
        }

        /// <summary>
        /// One method handles both subscribing and unsubscribing. The local-function handlers
        /// capture only this, so the delegates built on the false branch compare equal to those
        /// added on the true branch and -= removes them.
        /// </summary>
        private void SetSubscription(bool trueToSubscribe)
        {
            void RefreshCommandsExecutabilityHandler(object sender, EventArgs e) => this.RefreshCommandsExecutability();
            void AlignStateChangedHandler(object sender, PropertyChangedEventArgs e)
            {
                // Only a change of the energy setup's AligningState matters here, because
                // AlignAllCanExecute reads that state and not this view model's own AligningState.
                if (e.PropertyName == nameof(EnergySetupViewModel.AligningState))
                {
                    this.dispatcherService.BeginInvoke(() => this.AlignAllCommand.RaiseCanExecuteChanged());
                }
            }

            if (trueToSubscribe)
            {
                // Only an engine that also implements IJobEngine raises StateChanged, so other
                // adapters are skipped without error.
                if (this.semJobEngine is IJobEngine jobEngine)
                {
                    jobEngine.StateChanged += RefreshCommandsExecutabilityHandler;
                }

                if (this.xtuiParameterSynchronizer != null)
                {
                    this.xtuiParameterSynchronizer.AvailabilityChanged += RefreshCommandsExecutabilityHandler;
                }

                // Registers for change events from the MeaSettings member of the selected
                // parameters, so energy-level changes come back through OnModelChanged.
                RegisterForEventsFrom<ISemMeaSettingsCheckable>(nameof(SemAcquisitionParametersNoExtDep.MeaSettings));

                EnergySetupViewModel.PropertyChanged += AlignStateChangedHandler;
            }
            else
            {
                if (this.semJobEngine is IJobEngine jobEngine)
                {
                    jobEngine.StateChanged -= RefreshCommandsExecutabilityHandler;
                }

                if (this.xtuiParameterSynchronizer != null)
                {
                    this.xtuiParameterSynchronizer.AvailabilityChanged -= RefreshCommandsExecutabilityHandler;
                }

                EnergySetupViewModel.PropertyChanged -= AlignStateChangedHandler;
            }
        }

        #region Re-configuration
        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);

            this.RefreshCommandsExecutability();
        }

        /// <summary>
        /// Routes model property names to the refresh each one needs. Energy-level count changes
        /// affect only visibility. Permission and tile-layer changes affect both visibility and the
        /// commands. Acquisition progress, job type and a swap of the parameters object affect only
        /// the commands.
        /// </summary>
        protected override void OnModelChanged(string propertyName)
        {
            base.OnModelChanged(propertyName);

            switch (propertyName)
            {
                case nameof(ISemMeaSettings.NumberOfEnergyLevels):
                case nameof(ISemMeaSettings.UsedEnergyLevels):
                    this.OnPropertyChanged(nameof(this.IsVisible));
                    break;

                case nameof(SemAcquisitionParameters.Permissions):
                case nameof(Tileset.TileLayer):
                    this.RefreshCommandsExecutability();
                    this.OnPropertyChanged(nameof(this.IsVisible));
                    break;

                case nameof(Tileset.HasAcquiredTiles):
                case nameof(ISemAcquisitionParametersNoExtDep.CurrentJobType):
                case nameof(TileLayer.AllTilesAreAcquired):
                    this.RefreshCommandsExecutability();
                    break;
                case nameof(SemAcquisitionParameters):
                    this.RefreshCommandsExecutability();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The raises are queued on the dispatcher, so they run on the dispatcher's thread
        /// whichever thread fired the triggering event. All six commands are refreshed together
        /// because their conditions overlap.
        /// </summary>
        private void RefreshCommandsExecutability()
        {
            this.dispatcherService.BeginInvoke(() =>
            {
                this.AlignAllCommand.RaiseCanExecuteChanged();
                this.ShowAlignResultsCommand.RaiseCanExecuteChanged();
                this.ResetAligningCommand.RaiseCanExecuteChanged();
                this.GrabAligningImagesCommand.RaiseCanExecuteChanged();
                this.ToPresetsCommand.RaiseCanExecuteChanged();
                this.FromPresetsCommand.RaiseCanExecuteChanged();
            });
        }
        #endregion

        #region Commands
        public IMapsCommand AlignAllCommand
        {
            get;
            private set;
        }

        public IMapsCommand ResetAligningCommand
        {
            get;
            private set;
        }

        public IMapsCommand FromPresetsCommand
        {
            get;
            private set;
        }

        public IMapsCommand ToPresetsCommand
        {
            get;
            private set;
        }

        public IMapsCommand ShowAlignResultsCommand
        {
            get;
            private set;
        }

        public IMapsCommand GrabAligningImagesCommand
        {
            get;
            private set;
        }
        #endregion

        public bool IsVisible
        {
            // Hidden when nothing is selected. For example, NumberOfEnergyLevels 0 hides the panel
            // and 1 or more shows it.
            get => this.SemAcquisitionParameters != null && this.SemAcquisitionParameters.MeaSettings.NumberOfEnergyLevels >= 1;
        }

        public EnergySetupViewModel EnergySetupViewModel
        {
            get;
            private set;
        }

        public IJobDirectorService JobDirectorService
        {
            get;
            private set;
        }

        public AligningState AligningState
        {
            get =>
                this.aligningState;
            // Only a real change raises PropertyChanged and re-queues the Align All CanExecute, so
            // setting the same value again is silent.
            set
            {
                if (value != this.aligningState)
                {
                    this.aligningState = value;
                    this.OnPropertyChanged(nameof(this.AligningState));
                    this.dispatcherService.BeginInvoke(() => this.AlignAllCommand.RaiseCanExecuteChanged());
                }
            }
        }

        #region AlignAll

        /// <summary>
        /// Shared by most CanExecute methods: job tools must exist, no job may be running, and the
        /// microscope must be connected.
        /// </summary>
        private bool JobToolsAndMicroscopeReady => (this.jobtools != null) && (!this.jobtools.IsSomeJobActive) && this.MicroscopeIsConnected;

        /// <summary>
        /// While aligning, the command stays enabled because pressing it again stops the job, even
        /// though a job is then active. Stopping and no-autofunction states disable it. Otherwise
        /// it needs an unfinished tileset, parameters, ready tools and an editable layer. For
        /// example, ReadyToAlign with all montage tiles acquired returns false.
        /// </summary>
        private bool AlignAllCanExecute()
        {
            if (this.EnergySetupViewModel.AligningState == AligningState.Aligning)
            {
                return true;
            }

            if (this.EnergySetupViewModel.AligningState == AligningState.StoppingAlignment ||
                this.EnergySetupViewModel.AligningState == AligningState.NoAutofunctionSelected)
            {
                return false;
            }

            if (!this.TileSetAlreadyAcquired() && 
                (this.SemAcquisitionParameters != null) && 
                this.JobToolsAndMicroscopeReady && 
                this.TileLayer is var layer && 
                layer != null)
            {
                return layer.Permissions.HasFlag(LayerPermission.Edit);
            }

            return false;
        }

        /// <summary>
        /// The button behaves as a toggle keyed on the energy setup's AligningState: ReadyToAlign
        /// starts a job, Aligning stops the acquisition job director, and any other state does
        /// nothing.
        /// </summary>
        private void AlignAllExecute(object parameter)
        {
            Log.Trace(this, "[Button] Align all");

            if (this.EnergySetupViewModel.AligningState == ViewModels.AligningState.ReadyToAlign)
            {
                // Only ReadyToAlign starts a job; the tileset object is prepared from the current
                // parameters and the autofunction list is copied with ToSafeList so the job sees a
                // snapshot taken when the button is pressed.
                var jobParameters = new AlignEnergiesJobParameters(AligningType.WithCurrentMicroscopeStatus, this.TileLayer.PrepareInternalTilesetObjectForAligningEnergies(this.SemAcquisitionParameters, true))
                {
                    Autofunctions = this.SemAcquisitionParameters.AutofunctionsDefinitions.ToSafeList(),
                };
                this.jobtools.EnqueueAndStartSingleJob(jobParameters);
                // Re-evaluated at once so the button reflects the job just enqueued.
                this.AlignAllCommand.RaiseCanExecuteChanged();
                return;
            }

            if (this.EnergySetupViewModel.AligningState == ViewModels.AligningState.Aligning)
            {
                try
                {
                    // The finally block re-evaluates the button even if Stop throws; the exception
                    // still propagates to the caller.
                    this.semProjectHelper.JobDirectorService.AcquisitionJobDirector.Stop();
                }
                finally
                {
                    this.AlignAllCommand.RaiseCanExecuteChanged();
                }

                return;
            }
        }

        #endregion

        #region Grab illustration images for all energies
        private bool GrabIllustrationImageForAllEnergiesCanExecute()
        {
            // Unlike Align All, this ignores permissions, aligning state and whether tiles are
            // already acquired.
            return this.TileLayer != null && this.JobToolsAndMicroscopeReady;
        }

        private void GrabIllustrationImageForAllEnergiesExecute(object parameter)
        {
            Log.Trace(this, "[Button] Grab Illustration Image For All Energies");

            // The parameters are filled from the jobs factory first. PhysicalPlane is then set to
            // the number of slices performed so far, which overrides anything the factory set.
            var jobParameters = new SemTilelayerAcquisitionJobParameters(this.TileLayer, this.semTileLayerManager, this.SemAcquisitionParameters);
            this.jobtools.JobsFactory.Fill_SemTileLayerAcquisitionJobParameters(jobParameters, false);
            jobParameters.PhysicalPlane = this.semProjectHelper.SemProjectSettings.VsJobSettings.TotalNumberOfSlicesPerformed;
            // The public flag is raised and the state listener attached before the job is
            // enqueued, so no early state change is missed.
            this.SetTestAcquirePublicState(jobParameters);
            this.jobtools.EnqueueAndStartSingleJob(jobParameters);
        }

        /// <summary>
        /// Raises the test-acquire running flag and clears it, detaching its own handler, when the
        /// job's JobState becomes Canceled.
        /// </summary>
        private void SetTestAcquirePublicState(IJob job)
        {
            void Job_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(IJob.JobState))
                {
                    var job = sender as IJob;
                    // The handler unsubscribes itself by name, which works because it is removed
                    // from the same job it was attached to.
                    if ((job != null) && (job.JobState == JobState.Canceled))
                    {
                        job.PropertyChanged -= Job_PropertyChanged;
                        S.TestAcquireIsRunning.Set(false);
                    }
                }
            }

            S.TestAcquireIsRunning.Set(true);
            job.PropertyChanged += Job_PropertyChanged;
        }
        #endregion

        #region Reset from current column configurations
        private bool ResetAligningCanExecute()
        {
            // Needs no tile layer, though the execute step passes this.TileLayer to the alignment
            // data removal.
            return this.SemAcquisitionParameters != null && this.JobToolsAndMicroscopeReady;
        }

        /// <summary>
        /// Wipes every energy level's optics and aligning results, clears the MEA memory, removes
        /// stored alignment data for the layer and clears the stage's UI position corrections. It
        /// then re-evaluates the commands, since several of them depend on this state.
        /// </summary>
        private void ResetAligningExecute(object parameter)
        {
            Log.Trace(this, "[Button] Reset all");

            // ToList takes a snapshot of the levels; the levels themselves are still the same
            // objects, so clearing them changes the settings.
            var energyLevels = this.SemAcquisitionParameters.MeaSettings.EnergyLevels.ToList();
            energyLevels.ForEach(x => { x.SemMeaEnergyLevelOptics.Clear(); });
            energyLevels.ForEach(x => { x.SemMeaAligningResults.Clear(); });
            this.SemAcquisitionParameters.MeaSettings.ClearMemory();
            this.jobtools.DataStorageSettings.RemoveAlignmentPluginData(this.TileLayer);
            this.jobtools.MicroscopeManager.Stage.ClearUIPositionCorrections();
            this.RefreshCommandsExecutability();
        }
        #endregion

        #region Show results
        private bool ShowAlignResultsCanExecute()
        {
            // Enabled only when the aligning subfolder for the layer already exists on disk, under
            // the version-2 folder layout.
            return
                (this.TileLayer != null) &&
                (this.jobtools != null) &&
                (Directory.Exists(this.jobtools.DataStorageSettings.GetTilesetSubDirPath(this.TileLayer, TilesetSubDirs.Aligning, VsVersion.Ver2)));
        }

        private void ShowAlignResultsExecute(object parameter)
        {
            Log.Trace(this, "[Button] Results (Aligning)");

            var aligningFolder = jobtools.DataStorageSettings.GetTilesetSubDirPath(this.TileLayer, TilesetSubDirs.Aligning, VsVersion.Ver2);
            // Checked again because the folder can be removed between the CanExecute check and the
            // click.
            if (Directory.Exists(aligningFolder))
            {
                // Starting a directory path opens it with the shell's default handler, typically a
                // file browser window.
                Process.Start(aligningFolder);
            }
        }
        #endregion

        #region From/To Column Presets
        private bool FromPresetsCanExecute()
        {
            // Requires the presets synchronizer to report itself available, in addition to
            // parameters and ready job tools.
            return 
                this.xtuiParameterSynchronizer != null && this.xtuiParameterSynchronizer.IsAvailable() &&
                this.SemAcquisitionParameters != null && this.JobToolsAndMicroscopeReady;
        }	

        private void FromPresetsExecute(object parameter)
        {
            // Each energy level is matched by high voltage to the first preset with the same
            // voltage. Levels with no match are left unchanged. A match overwrites the level's
            // optics from the preset at the microscope's reference working distance, and detector
            // type and mode are translated from XT to SAL names.
            void TryFillEnergiesListWithCorrectValuesFromColumnPresets(ISemAcquisitionParameters settings, PresetsGroup presets)
            {
                var meaSettings = settings.MeaSettings;
                var workingdist = (double)this.jobtools.MicroscopeManager.GetWorkingDistanceReference(settings.BeamType);

                foreach (var x in meaSettings.EnergyLevels)
                {
                    var highVoltage = x.BeamHighVoltage.RawValue;
                    var cp = presets.SelectFirst(preset => Utils.AreVoltagesTheSame(preset.HighVoltage, highVoltage));
                    if (cp != null)
                    {
                        EnergyLevelColumnPresetConvertor.FillEnergyLevelByColumnPreset(x, cp, workingdist);

                        var detectorMode = this.jobtools.MicroscopeManager.DetectorNameTranslator.ConvertDetectorMode_XTToSAL(cp.DetectorSettings.Mode);
                        var detectorType = this.jobtools.MicroscopeManager.DetectorNameTranslator.ConvertDetectorType_XTToSAL(cp.DetectorSettings.Type);

                        // The microscope detector is written only when the reference quad carries
                        // no detector of its own. Quad index 1 is used when there is no reference
                        // quad, and each matched level repeats this write.
                        if (settings.VsAcquisitionParameters.ReferenceQuad?.Detector == null)
                        {
                            var quadIndex = settings.VsAcquisitionParameters.ReferenceQuad != null ? settings.VsAcquisitionParameters.ReferenceQuad.QuadIndex : 1;
                            var detector = this.jobtools.MicroscopeManager.Imaging.GetDetectorSettings(settings.BeamType, quadIndex);
                            detector.Detectormode = detectorMode;
                            detector.DetType = detectorType;
                        }
                    }
                }
            }

            try
            {
                Log.Trace(this, "[Button] FromPresetsCommand");
                // Returns quietly instead of throwing, since the parameter check in CanExecute
                // does not cover these members.
                if (this.xtuiParameterSynchronizer == null || this.jobtools == null || this.TileLayer == null)
                {
                    return;
                }

                this.FillBeamModeAndBeamType(this.SemAcquisitionParameters, out var beamMode, out var beamType);
                var presets = this.xtuiParameterSynchronizer.GetColumnPresets(beamMode, beamType);
                TryFillEnergiesListWithCorrectValuesFromColumnPresets(this.SemAcquisitionParameters, presets);
                // Stored alignment data for the layer is removed after the levels' optics are
                // replaced by preset values.
                this.jobtools.DataStorageSettings.RemoveAlignmentPluginData(this.TileLayer);

                this.RefreshCommandsExecutability();
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so a preset error never escapes the
                // command.
                Log.Error(this, "failure of FromPresetsCommand", ex);
            }
        }

        private bool ToPresetsCanExecute()
        {
            return
                this.xtuiParameterSynchronizer != null && this.xtuiParameterSynchronizer.IsAvailable() &&
                this.SemAcquisitionParameters != null && this.JobToolsAndMicroscopeReady;
        }

        private void ToPresetsExecute(object parameter)
        {
            // Builds one preset per energy level, named c1, c2 and so on in list order. Three
            // levels, for example, give c1, c2 and c3. All presets share the beam mode and type
            // and the detector type and mode of the current settings, while spot size is derived
            // from each level's beam current.
            PresetsGroup CreateListOfColumnPresetsFromEnergies(ISemAcquisitionParameters settings)
            {
                var presets = new PresetsGroup();

                var meaSettings = settings.MeaSettings;
                var workingdist = (double)this.jobtools.MicroscopeManager.GetWorkingDistanceReference(settings.BeamType);
                this.FillBeamModeAndBeamType(settings, out var beamMode, out var beamType);
                this.GetDetectorTypeAndMode(settings, out var detectortype, out var detectormode);

                var i = 1;
                foreach (var x in meaSettings.EnergyLevels)
                {
                    // AddOrModifyPreset keyed on these names means duplicate names would
                    // overwrite, but the counter keeps them distinct.
                    var cp = ColumnPresetFactory.Create($"c{i}", beamMode, beamType);
                    cp.DetectorSettings = new FakeDetectorSettings()
                    {
                        Type = detectortype,
                        Mode = detectormode,
                    };
                    cp.UseCaseName = beamMode;
                    cp.BeamType = beamType;
                    cp.Spotsize = x.BeamCurrent.RawValue.ConvertBeamCurrentToSpotSize();

                    EnergyLevelColumnPresetConvertor.FillColumnPresetByEnergyLevel(cp, x, workingdist);

                    presets.AddOrModifyPreset(cp);
                    i++;
                }

                return presets;
            }

            try
            {
                Log.Trace(this, "[Button] ToPresetsCommand");

                if (this.xtuiParameterSynchronizer == null ||
                    this.jobtools == null ||
                    this.TileLayer == null)
                {
                    return;
                }

                var presets = CreateListOfColumnPresetsFromEnergies(this.SemAcquisitionParameters);

                // The group is serialized to XML only to log its full content before it is sent.
                var serializer = new XmlSerializer(typeof(PresetsGroup));
                var writer = new StringWriter();
                serializer.Serialize(writer, presets);
                Log.Trace(this, $"{writer}");

                // Presets are pushed one at a time; if one call throws, the remaining presets are
                // not sent and the error is logged below.
                foreach (var cp in presets.Presets.Values)
                {
                    this.xtuiParameterSynchronizer.SetColumnPreset(cp);
                }
            }
            catch (Exception ex)
            {
                Log.Error(this, "failure of ToPresetsCommand", ex);
            }
        }

        /// <summary>
        /// Defaults to SEM mode and Electron type. Null settings keep both defaults. Missing VS
        /// parameters keep the default mode but still take the beam type from the settings.
        /// </summary>
        private void FillBeamModeAndBeamType(ISemAcquisitionParameters settings, out string beamMode, out string beamType)
        {
            beamMode = BeamMode.SEM.ToString();
            beamType = BeamType.Electron.ToString();

            if (settings == null)
            {
                return;
            }

            if (settings.VsAcquisitionParameters != null)
            {
                beamMode = settings.VsAcquisitionParameters.BeamMode.ToString();
            }

            beamType = settings.BeamType.ToString();
        }
        #endregion

        /// <summary>
        /// Only a Montage job type can count as already acquired, and then only when the layer
        /// reports all tiles acquired. Any other job type, or no layer, yields false.
        /// </summary>
        private bool TileSetAlreadyAcquired()
        {
            if (this.SemAcquisitionParameters?.CurrentJobType == JobType.Montage)
            {
                return this.TileLayer?.AllTilesAreAcquired ?? false;
            }

            return false;
        }

        /// <summary>
        /// Defaults are used when settings or VS parameters are null. Otherwise the detector comes
        /// from the reference quad, then from the microscope at the quad's index (1 without a
        /// quad), then from a fixed fallback. It is converted from SAL to XT names, the reverse of
        /// the conversion used by FromPresets.
        /// </summary>
        private void GetDetectorTypeAndMode(ISemAcquisitionParameters settings, out string detectortype, out string detectormode)
        {
            detectortype = DetectorType.MixedSESSE.ToString();
            detectormode = DetectorMode.TeamExtended.ToString();

            if (settings == null)
            {
                return;
            }

            if (settings.VsAcquisitionParameters != null)
            {
                // Getting the detector settings only from the virtual camera (this.TileLayer.VsAcquisitionParameters.DetectorSettings) isn't accurate.
                // Because client can select track scan and get the wrong settings in the acquisition and in the aligning procedure.
                // Example of track scan: acquisition was done with In-Column mode, but the aligning was done with the detectors.
                var detector = settings.VsAcquisitionParameters.ReferenceQuad?.Detector;
                if (detector == null)
                {
                    var quadIndex = settings.VsAcquisitionParameters.ReferenceQuad != null ? settings.VsAcquisitionParameters.ReferenceQuad.QuadIndex : 1;
                    detector = this.jobtools.MicroscopeManager.Imaging.GetDetectorSettings(settings.BeamType, quadIndex);
                }

                if (detector == null) // Workaround to prevent crash
                {
                    detector = new Detector()
                    {
                        DetType = DetectorType.HDBSDZero,
                        Detectormode = DetectorMode.Image,
                    };
                }

                // The translator turns SAL enum values into the string names that column presets
                // carry.
                detectortype = this.jobtools.MicroscopeManager.DetectorNameTranslator.ConvertDetectorType_SALToXT(detector.DetType);
                detectormode = this.jobtools.MicroscopeManager.DetectorNameTranslator.ConvertDetectorMode_SALToXT(detector.Detectormode);
            }
        }
    }
}
