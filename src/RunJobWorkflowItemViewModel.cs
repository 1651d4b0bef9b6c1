/*
 * Drives the run-job step of the Vs workflow. Its job-setting properties read and write the
 * current project's VsJobSettings, and its commands step through the tile layers checked for
 * acquisition. It also builds the child view models that the step's view binds to. Changes from
 * the project helper, the job director, the acquisition check list and the layers manager are all
 * passed to RefreshValues. RefreshValues queues the property notifications on the dispatcher, and
 * only while the Vs workflow is active. When the project switches, the PropertyChanged
 * subscription moves from the outgoing settings object to the incoming one, so the changing and
 * changed handlers work as a pair. Cutting velocities are shown at 1000 times their stored value.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings;
using Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.Workflowable;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Rendario.Applications.Perseus.Plugin.SEM.Model.Project;
using Rendario.Types;

using Maps.LoggingService;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.ViewModels;
using Maps.Plugins.ViewModels.Messaging;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Infrastructure.MultiEnergy;
using Plugin.SEM.Interface.Job;
using Plugin.SEM.Interfaces;
using Plugin.SEM.MEA.Infrastructure;
using Plugin.SEM.Model.Project;
using Maps.Common.PerseusBase;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class RunJobWorkflowItemViewModel:
        SelectionBase,
        IVolumeScopeJobParametersEditable
    {
        private readonly ISemProjectHelper semProjectHelper;
        private readonly IDispatcherService dispatcher;
        private readonly ISemMicroscopeManager semMicroscopeManager;

        public SliceGraphicsViewModel SliceGraphicsViewModel { get; }

        public TilesetInfoViewModel TilesetInfoViewModel { get; }

        public SbfiProgressViewModel SbfiProgressViewModel { get; }

        public MicrotomeStatusViewModel MicrotomeStatusViewModel { get; }

        public DebrisSettingsDetailsViewModel DebrisSettingsDetailsViewModel { get; }

        public IrregularSlicesWarningViewModel IrregularSlicesWarningViewModel { get; }

        public StartStopSbfiJobViewModel StartStopSbfiJobViewModel { get; }

        public IMapsCommand SetNextLayerCommand { get; }

        public IMapsCommand SetPreviousLayerCommand { get; }

        /// <summary>
        /// The getter yields null while the project has no settings. The setter quietly drops a
        /// value that is negative, or one that is below the current slice while a job is running.
        /// For example, with a job running at slice 40, setting 30 is ignored and setting 50 is
        /// stored. A null value fails the comparison with the current slice, so it is rejected
        /// during a job but stored when no job is running.
        /// </summary>
        public int? NumberOfSlicesToPerform
        {
            get
            {
                return semProjectHelper.SemProjectSettings?.VsJobSettings.NumberOfSlicesToPerform;
            }

            set
            {
                
                var sbfiJobIsRunning = PublicStates.S.SBFIJob_IsRunning.V;
                // Without project settings the current slice counts as 0, so any non-negative
                // value passes this check.
                var currentSliceInSbfiJob = semProjectHelper.SemProjectSettings?.VsJobSettings.CurrentSliceInSBFIJob ?? 0;
                var valueIsPossible = (!sbfiJobIsRunning) || (sbfiJobIsRunning && value >= currentSliceInSbfiJob);

                // This applies whether or not a job is running, so it also covers the idle case
                // that the line above always accepts.
                if (value < 0)
                {
                    valueIsPossible = false;
                }

                if (valueIsPossible && semProjectHelper.SemProjectSettings != null)
                {
                    // The trace and the notification happen only on a real change, so rebinding
                    // the same value produces neither.
                    if (semProjectHelper.SemProjectSettings.VsJobSettings.NumberOfSlicesToPerform != value)
                    {
                        Log.Trace(this, $"User changed NumberOfSlicesToPerform: {value}");
                        semProjectHelper.SemProjectSettings.VsJobSettings.NumberOfSlicesToPerform = value;
                        this.OnPropertyChanged(() => NumberOfSlicesToPerform);
                    }
                }
            }
        }

        /// <summary>
        /// The stored velocity is scaled by 1000 for display, so a stored 0.0012 shows as 1.2. The
        /// setter divides by 1000 before comparing and storing. The getter falls back to 1.0 while
        /// there are no project settings.
        /// </summary>
        public double CuttingVelocity
        {
            get
            {
                if(semProjectHelper.SemProjectSettings != null)
                {
                    return semProjectHelper.SemProjectSettings.VsJobSettings.CuttingVelocity * 1000;
                }
                return 1.0;
            }

            set
            {
                if (semProjectHelper.SemProjectSettings.VsJobSettings.CuttingVelocity != value / 1000)
                {
                    semProjectHelper.SemProjectSettings.VsJobSettings.CuttingVelocity = value / 1000;
                    this.OnPropertyChanged(() => CuttingVelocity);
                }

            }
        }

        /// <summary>
        /// This list is filled once in the constructor with the slicer's velocities, using the same
        /// ×1000 scale as CuttingVelocity, so the selected value matches an entry.
        /// </summary>
        public List<double> CuttingVelocities
        {
            get => this.Get();
            set => this.Set(value);
        }

        /// <summary>
        /// This is true only when there is a checked layer to move to. That means either more than
        /// one layer is checked, or exactly one is checked and it is not the current TileLayer.
        /// Both navigation commands use it as their can-execute condition.
        /// </summary>
        public bool IsSelectionEnabled
        {
            get
            {
                if (semProjectHelper.CurrentProject != null)
                {
                    var layers = semProjectHelper.GetSBFITileLayersCheckedForAcquisition();
                    if (layers.Count > 1 || (layers.Count == 1 && layers[0] != TileLayer))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public int AvailableLayersCount
        {
            get 
            {
                if (semProjectHelper.CurrentProject != null)
                {
                    return semProjectHelper.GetSBFITileLayersCheckedForAcquisition().Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// The position is 1-based. If the current layer is not in the checked list, IndexOf
        /// returns -1, so the result is 0, the same value as when no project is open.
        /// </summary>
        public int CurrentLayerIndex
        {
            get 
            { 
                if (semProjectHelper.CurrentProject != null)
                {
                    return semProjectHelper.GetSBFITileLayersCheckedForAcquisition().IndexOf(TileLayer) + 1;
                }
                return 0; 
            }
        }

        /// <summary>
        /// The message changes only when the job director is not idle. In every other state the
        /// no-tilesets text is returned.
        /// </summary>
        public string RunJobTooltip
        {
            get
            {
                var msg = "There are no tilesets suitable for acquisition.";

                if (semProjectHelper.Maps.JobDirector.State != JobState.Idle)
                    msg = "The acquisition job is already running.";

                return msg;
            }
        }

        public RunJobWorkflowItemViewModel(
            ISelectionService selectionService, 
            ILayersManagerService layersManagerService, 
            Maps.Plugins.Services.Layers.DataCache.ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
            ISemProjectHelper semProjectHelper,
            IDispatcherService dispatcher,
            ISemJobEngineAdapter mapsJobEngineAdapter,
            IXtuiParametersSynchronizer xtuiParameterSynchronizer,
            ISemMicroscopeManager semMicroscopeManager) 
            : base(selectionService, layersManagerService, tileLayerDataCache, semMicroscopeManager, dispatcher)
        {
            this.semProjectHelper = semProjectHelper;
            this.dispatcher = dispatcher;
            this.semMicroscopeManager = semMicroscopeManager;

            RegisterForEventsFrom<ISemMeaSettingsCheckable>(nameof(this.MeaSettings));

            semProjectHelper.VsWorkflowActivatedChanged += SemProjectHelper_VsWorkflowActivatedChanged;
            semProjectHelper.CurrentProjectChanging += ApplicationService_CurrentProjectChanging;
            semProjectHelper.CurrentProjectChanged += ApplicationService_CurrentProjectChanged;

            this.SliceGraphicsViewModel = new SliceGraphicsViewModel();
            this.TilesetInfoViewModel = new TilesetInfoViewModel(semProjectHelper);
            this.SbfiProgressViewModel = new SbfiProgressViewModel(semProjectHelper, mapsJobEngineAdapter, xtuiParameterSynchronizer, semMicroscopeManager, dispatcher);
            this.MicrotomeStatusViewModel = new MicrotomeStatusViewModel();
            // The debris view model is given this instance, so it can reach this view model.
            this.DebrisSettingsDetailsViewModel = new DebrisSettingsDetailsViewModel(
                                                        this.semMicroscopeManager, 
                                                        this.semProjectHelper, 
                                                        this.dispatcher,
                                                        semProjectHelper.Maps.LayersManagerService,
                                                        this); 
            this.IrregularSlicesWarningViewModel = new IrregularSlicesWarningViewModel(selectionService, layersManagerService, tileLayerDataCache, semProjectHelper, semMicroscopeManager, dispatcher);
            this.StartStopSbfiJobViewModel = new StartStopSbfiJobViewModel(dispatcher, semProjectHelper, mapsJobEngineAdapter);

            // Job state changes and layer additions or removals all lead to a full RefreshValues.
            // A change of current layer only retargets the tileset info panel.
            semProjectHelper.Maps.JobDirector.StateChanged += JobDirector_StateChanged;
            semProjectHelper.Maps.SelectionService.CurrentLayerChanged += SelectionService_CurrentLayerChanged;
            semProjectHelper.Maps.LayersManagerService.LayerAdded += LayersManagerService_LayerChanged;
            semProjectHelper.Maps.LayersManagerService.LayerRemoved += LayersManagerService_LayerChanged;

            semProjectHelper.JobAcquisitionSelectionService.CheckedForAcquisitionChanged += JobAcquisitionSelectionService_CheckedForAcquisitionChanged;

            // Neither command re-evaluates its can-execute condition by itself. RefreshValues
            // raises RaiseCanExecuteChanged for both when the checked layers or the selection
            // context change.
            SetNextLayerCommand = new MapsCommand((_) => semProjectHelper.Maps.SelectionService.SelectLayer(GetNextTileLayer()),
                                                    () => IsSelectionEnabled);
            SetPreviousLayerCommand = new MapsCommand((_) => semProjectHelper.Maps.SelectionService.SelectLayer(GetPreviousTileLayer()),
                                                    () => IsSelectionEnabled);
            CuttingVelocities = semMicroscopeManager.Slicer.GetCuttingVelocities().Select(x => x * 1000).ToList();
        }

        /// <summary>
        /// Only activation triggers a refresh. On deactivation RefreshValues would return straight
        /// away anyway.
        /// </summary>
        private void SemProjectHelper_VsWorkflowActivatedChanged(object sender, bool activatedChanged)
        {
            if (activatedChanged)
            {
                RefreshValues();
            }
        }

        private void JobAcquisitionSelectionService_CheckedForAcquisitionChanged(object sender, EventArgs<ITileLayer> e)
        {
            RefreshValues();
        }

        private void SelectionService_CurrentLayerChanged(object sender, EventArgs e)
        {
            TilesetInfoViewModel.SetTileLayer(semProjectHelper.Maps.SelectionService.CurrentLayer as ITileLayer);
        }

        private void LayersManagerService_LayerChanged(object sender, LayerEventArgs e)
        {
            RefreshValues();
        }

        private void JobDirector_StateChanged(object sender, EventArgs e)
        {
            RefreshValues();
        }

        /// <summary>
        /// This detaches the settings of the project being left, so they stop forwarding property
        /// changes to this view model after the switch.
        /// </summary>
        private void ApplicationService_CurrentProjectChanging(object sender, EventArgs e)
        {
            if (semProjectHelper.SemProjectSettings != null)
            {
                semProjectHelper.SemProjectSettings.PropertyChanged -= ProjectSettings_PropertyChanged;
            }
        }

        /// <summary>
        /// The handler subscribes to the new project's settings, then refreshes both the job values
        /// and the surface-analysis flags, because every bound value may differ in the new project.
        /// </summary>
        private void ApplicationService_CurrentProjectChanged(object sender, EventArgs e)
        {
            if (semProjectHelper.SemProjectSettings != null)
            {
                semProjectHelper.SemProjectSettings.PropertyChanged += ProjectSettings_PropertyChanged;
            }
            RefreshValues();
            RefreshSurfaceAnalysisRelatedParameters();
        }

        /// <summary>
        /// The property names are compared as literal strings and must match those that the
        /// settings object raises.
        /// </summary>
        private void ProjectSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "NumberOfSlicesToPerform")
            {
                this.OnPropertyChanged(() => NumberOfSlicesToPerform);
            }

            if(e.PropertyName == "SurfaceAnalysisAreaParameters" ||
               e.PropertyName == "CheckDebrisAfterCut")
            {
                RefreshSurfaceAnalysisRelatedParameters();
            }
        }

        /// <summary>
        /// Moves forward and wraps at the end. For example, with 3 layers and the current one at
        /// index 2, the index becomes 3 and wraps to 0. A current layer that is not in the list
        /// gives IndexOf -1, so the first layer is chosen. The method returns null when nothing is
        /// checked.
        /// </summary>
        private ITileLayer GetNextTileLayer()
        {
            var layers = semProjectHelper.GetSBFITileLayersCheckedForAcquisition();

            if (layers.Count == 0)
            {
                return null;
            }

            var index = layers.IndexOf(TileLayer) + 1;

            if (index >= layers.Count)
            {
                index = 0;
            }

            return layers[index];
        }

        /// <summary>
        /// Moves backward and wraps at the start. With the current layer at index 0, the index
        /// becomes -1 and goes to the last layer. A current layer that is not in the list gives -2,
        /// which also goes to the last layer. The method returns null when nothing is checked.
        /// </summary>
        private ITileLayer GetPreviousTileLayer()
        {
            var layers = semProjectHelper.GetSBFITileLayersCheckedForAcquisition();

            if(layers.Count == 0)
            {
                return null;
            }

            var index = layers.IndexOf(TileLayer) - 1;
            if (index < 0)
            {
                index = layers.Count - 1;
            }

            return layers[index];
        }

        /// <summary>
        /// Changes to the acquisition, energy or MEA settings refresh every value. Changes to
        /// display-only parameters just reload the tileset info panel.
        /// </summary>
        protected override void OnModelChanged([CallerMemberName] string propertyName = null)
        {
            base.OnModelChanged(propertyName);

            switch (propertyName)
            {
                case nameof(this.SemAcquisitionParameters):
                case nameof(this.MeaSettings):
                case nameof(this.UsedEnergyPositions):
                case nameof(this.EnergyLevels):
                    {
                        RefreshValues();
                        break;
                    }

                case nameof(this.DisplayName):
                case nameof(this.LineIntegration):
                case nameof(this.NumberOfFramesString):
                case nameof(this.DwellTime):
                case nameof(this.TilePixelWidth):
                case nameof(this.TileHfw):
                    {
                        this.TilesetInfoViewModel.ReloadParameters();
                        break;
                    }
            }
        }

        public void RefreshValues()
        {
            // While the Vs workflow is inactive, no notifications are queued at all.
            if (!semProjectHelper.VsWorkflowActive)
                return;

            //dispatcher.BeginInvoke delegates call for sequence ... because you have to keep the order of notifications
            dispatcher.BeginInvoke(() => {

                SetNextLayerCommand.RaiseCanExecuteChanged();
                SetPreviousLayerCommand.RaiseCanExecuteChanged();
                this.OnPropertyChanged(() => IsSelectionEnabled);

                this.OnPropertyChanged(() => AvailableLayersCount);
                this.OnPropertyChanged(() => CurrentLayerIndex);
                this.OnPropertyChanged(() => NumberOfSlicesToPerform);

                this.OnPropertyChanged(() => RunJobTooltip);
                this.OnPropertyChanged(() => CuttingVelocity);

                // The slice graphics are updated only when acquisition parameters exist. Both
                // spacings are multiplied by 1e9, so 5e-8 becomes 50.
                if (SemAcquisitionParameters != null)
                {
                    SliceGraphicsViewModel.TickStepSize = SemAcquisitionParameters.MeaSettings.OpticalSpacing * 1e+9;
                    SliceGraphicsViewModel.PhysicalSliceThickness = semProjectHelper.SemProjectSettings.VsJobSettings.SliceThickness * 1e+9;
                    SliceGraphicsViewModel.OpticalSlicePositions = EnergyHelper.CreateOpticalSlicesList(SemAcquisitionParameters);
                }

                // Startability is resolved last, inside the same queued action, after every value
                // above has been notified.
                this.StartStopSbfiJobViewModel.ResolveSBFIStartabilityAndState();
            });
        }

        /// <summary>
        /// These notifications are queued on the dispatcher like RefreshValues, so they arrive in
        /// order with the other queued notifications.
        /// </summary>
        private void RefreshSurfaceAnalysisRelatedParameters()
        {
            dispatcher.BeginInvoke(() =>
            {
                this.OnPropertyChanged(() => VolumeScopeJobParametersEditable);
                this.OnPropertyChanged(() => CheckDebrisAfterCut);
            });
        }

        /// <summary>
        /// Parameters count as editable whenever a project is open, whatever the job state.
        /// </summary>
        public bool VolumeScopeJobParametersEditable
        {
            get
            {
                if (semProjectHelper.CurrentProject == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// This is null if either the helper or its project settings is null. The properties below
        /// check for null before using it.
        /// </summary>
        private IVsJobSettings VSJobSettings =>
            semProjectHelper?.SemProjectSettings?.VsJobSettings;

        /// <summary>
        /// Reads false and ignores writes while there are no job settings. Turning it on shows the
        /// surface analysis area if one is defined, or otherwise runs the debris tileset
        /// construction command. Turning it off hides the area. The flag is stored and notified
        /// before these side effects run.
        /// </summary>
        public bool CheckDebrisAfterCut
        {
            get
            {
                return VSJobSettings == null ? false : VSJobSettings.CheckDebrisAfterCut;
            }

            set
            {
                if (VSJobSettings == null)
                    return;

                if (VSJobSettings.CheckDebrisAfterCut != value)
                {
                    VSJobSettings.CheckDebrisAfterCut = value;
                    this.OnPropertyChanged(() => CheckDebrisAfterCut);

                    if (value)
                    {
                        if (semProjectHelper.IsSurfaceAnalysisAreaDefined())
                        {
                            semProjectHelper.ShowOrHideSurfaceAnalysisAreaIfExists(true);
                        }
                        else
                        {
                            this.DebrisSettingsDetailsViewModel.ConstructDebrisTilesetCommand.Execute(new object());
                        }
                    }
                    else
                    {
                        semProjectHelper.ShowOrHideSurfaceAnalysisAreaIfExists(false);
                    }
                }
            }
        }

    }
}
