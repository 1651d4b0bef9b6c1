/*
 * Backs the SBFI job settings panel by wrapping the current project's volume-scope job settings
 * object and exposing slice count, slice thickness, cutting velocity, alignment and debris options
 * as bindable properties that write straight through to it. Project, settings and
 * microscope-connection events all lead into ReloadProject or OnMicroscopeIsConnected, which
 * re-read state and raise change notifications for the bound properties. Cutting velocity, tileset
 * estimate and acquisition-selection changes recompute the total acquisition time through the
 * layer manager. The debris and start/stop child view models share the same project helper, and
 * the start/stop one re-evaluates startability whenever the job director or the project changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Rendario.Applications.Perseus.Base.Types;
using Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared;
using Rendario.Applications.Perseus.Plugin.SEM.ViewModels.Shared.Formating;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;
using Rendario.Applications.Perseus.Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Maps.LoggingService;
using Maps.Plugin.SEM.API;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Services.Layers.DataCache;
using Maps.Plugins.ViewModels;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Plugin.SEM.Infrastructure;
using Maps.Plugins.Interfaces;
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class SbfiSettingsViewModel : MicroscopeBase, IVolumeScopeJobParametersEditable, INotifyPropertyChanged
    {
        private readonly JobTools jobtools;
        private readonly ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache;
        private readonly ISemProjectHelper semProjectHelper;
        private readonly ILayersManagerService layersManagerService;
        private readonly ReducedAreaManager semReducedAreaManager;
        private readonly ISemTileLayerManager layerManager;
        /// <summary>
        /// Current project's job settings, replaced by ReloadProject and read or written by the
        /// settings properties below. Getters fall back to defaults while it is null, but the
        /// setters other than NumberOfSlicesToPerform and CheckDebrisAfterCut expect it to be
        /// assigned.
        /// </summary>
        private IVsJobSettings vsJobSettings;
        public DebrisSettingsDetailsViewModel DebrisSettingsDetailsViewModel { get; private set; } 

        public StartStopSbfiJobViewModel StartStopSbfiJobViewModel { get; private set; }

        private ISemMicroscopeManager SemMicroscopeManager => microscopeManager;

        public SbfiSettingsViewModel(
            ISemMicroscopeManager semMicroscopeManager,
            ISemProjectHelper semProjectHelper,
            JobTools jobtools,
            ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache,
            ILayersManagerService layersManagerService,
            ReducedAreaManager semReducedAreaManager,
            ISemTileLayerManager layerManager,
            IDispatcherService dispatcherService,
            ISemJobEngineAdapter mapsJobEngineAdapter) : base(semMicroscopeManager, dispatcherService)
        {
            this.semProjectHelper = semProjectHelper;
            this.jobtools = jobtools;
            this.tileLayerDataCache = tileLayerDataCache;
            this.layersManagerService = layersManagerService;
            this.semReducedAreaManager = semReducedAreaManager;
            this.layerManager = layerManager;
            // The debris view model receives this instance, and CheckDebrisAfterCut later runs its
            // ConstructDebrisTilesetCommand.
            DebrisSettingsDetailsViewModel =
                new DebrisSettingsDetailsViewModel(SemMicroscopeManager, this.semProjectHelper, this.dispatcherService, this.layersManagerService, this);

            StartStopSbfiJobViewModel = new StartStopSbfiJobViewModel(dispatcherService, semProjectHelper, mapsJobEngineAdapter);

            // Toggles IsProcessingSuspended, and its can-execute delegate always returns true, so
            // the command is never disabled.
            ProcessingSuspensionCommand = new MapsCommand(_ => IsProcessingSuspended = !IsProcessingSuspended, () => true, "ProcessingSuspensionCommand");
            // Without a layer manager, tileset estimate changes are not followed.
            if (layerManager != null)
            {
                layerManager.SomeTilesetTimeEstimationChanged += LayerManager_SomeTilesetTimeEstimationChanged;
            }

            //Initiate SliceThickness
            var settings = this.semProjectHelper.SemSettingsService.Settings.Slicer;
            // The slicer limits are given in nanometres and scaled by 1e-9, so a 25 nm minimum
            // becomes 2.5e-8. SliceThickness therefore holds metres, the unit stored in the job
            // settings.
            SliceThickness = new LimitedPhysicalValueViewModel<double>(
                settings.MinSliceThickness_nm * 1e-9,
                settings.MaxSliceThickness_nm * 1e-9,
                Formats.SliceDepthAndThicknessUnit,
                Formats.SliceThicknessFormat);
            // Edits made through the Value property are pushed into the job settings by
            // SliceThickness_ValueChangedByValueProperty.
            SliceThickness.ValueChangedByValueProperty += SliceThickness_ValueChangedByValueProperty;

            // Starts empty, and OnMicroscopeIsConnected at the end of the constructor fills it if
            // a microscope is already connected.
            CuttingVelocities = new List<double>();

            this.semProjectHelper.Maps.JobDirector.StateChanged += JobDirector_StateChanged;
            this.semProjectHelper.JobAcquisitionSelectionService.CheckedForAcquisitionChanged += JobAcquisitionSelectionService_CheckedForAcquisitionChanged;
            this.semProjectHelper.ApplicationService.CurrentProjectChanged += ApplicationService_CurrentProjectChanged;
            this.semProjectHelper.SemProjectSettingsChanged += SemProjectHelper_SemProjectSettingsChanged;
            // ReloadProject runs here in the constructor, and the job settings change handler is
            // attached as on a project change.
            ReloadProject();
            // Subscribing after ReloadProject matters because vsJobSettings is still null until
            // ReloadProject assigns it.
            vsJobSettings.PropertyChanged += VsJobSettings_PropertyChanged;

            // Applies the current connection state once, so CuttingVelocities and the editable
            // flag are correct before any connection event arrives.
            OnMicroscopeIsConnected(MicroscopeIsConnected);      
        }

        private void JobDirector_StateChanged(object sender, EventArgs e)
        {
            // Job state changes only affect whether the SBFI job can be started or stopped, so
            // they are delegated to the start/stop view model.
            StartStopSbfiJobViewModel.ResolveSBFIStartabilityAndState();
        }

        private void SemProjectHelper_SemProjectSettingsChanged(object sender, EventArgs<string> e)
        {
            // The suspension flag only needs a notification because IsProcessingSuspended reads
            // the project settings directly. Any other key re-reads every setting.
            if (e.Data == "IsProcessingSuspended")
            {
                OnPropertyChanged("IsProcessingSuspended");
            }
            else
            {
                ReloadProject();
            }
        }

        private void LayerManager_SomeTilesetTimeEstimationChanged(object sender, EventArgs e)
        {
            UpdateTimeEstimation();
        }

        private void JobAcquisitionSelectionService_CheckedForAcquisitionChanged(object sender, EventArgs<ITileLayer> e)
        {
            UpdateTimeEstimation();
        }

        /// <summary>
        /// Connection state drives the list of selectable cutting velocities. Each value the slicer
        /// reports is multiplied by 1000 to match the CuttingVelocity scale, so 0.0012 becomes 1.2,
        /// and disconnecting clears the list. VolumeScopeJobParametersEditable depends on the
        /// connection, so its notification is raised in both cases.
        /// </summary>
        protected override void OnMicroscopeIsConnected(bool isConnected)
        {
            base.OnMicroscopeIsConnected(isConnected);

            if (isConnected)
            {
                CuttingVelocities =
                    SemMicroscopeManager.Slicer.GetCuttingVelocities().Select(x => x * 1000d).ToList();
            }
            else
            {
                CuttingVelocities = new List<double>();
            }
            OnPropertyChanged("VolumeScopeJobParametersEditable");
        }

        public int? NumberOfSlicesToPerform
        {
            get
            {
                return vsJobSettings?.NumberOfSlicesToPerform;
            }
            set
            {
                // While an SBFI job is running, the count may not drop below the slice the job has
                // reached: with CurrentSliceInSBFIJob at 120, 100 is ignored and 150 is accepted.
                // Negative values are always rejected. A null value fails the comparison, so it is
                // accepted only when no job is running.
                bool onlySetValueIfLargerThanAlreadyPerformedSlices = PublicStates.S.SBFIJob_IsRunning.V;
                int minSlicesAlreadyPerformed = vsJobSettings?.CurrentSliceInSBFIJob ?? 0;
                bool isNewValueOk = (!onlySetValueIfLargerThanAlreadyPerformedSlices 
                    || value >= minSlicesAlreadyPerformed) 
                    && !(value < 0);
                // Rejected, unchanged or unbacked values are dropped without logging or
                // notification.
                if(isNewValueOk && vsJobSettings != null && vsJobSettings.NumberOfSlicesToPerform != value)
                {
                    Log.Trace(this, string.Format("User changed NumberOfSlicesToPerform: {0}", value));
                    vsJobSettings.NumberOfSlicesToPerform = value;
                    OnPropertyChanged(MemberHelper.GetMemberName(() => NumberOfSlicesToPerform));
                }
            }
        }

        public LimitedPhysicalValueViewModel<double> SliceThickness
        {
            get { return Get(); }
            set { Set(value); }
        }

        /// <summary>
        /// Reacts to edits made through SliceThickness.Value. The value view model is set again
        /// without a limits check, the same number in metres is stored in the job settings, and the
        /// whole SliceThickness property is re-announced.
        /// </summary>
        void SliceThickness_ValueChangedByValueProperty(object sender, ValueChangeEventArgs<double> e)
        {
            SliceThickness.SetValueNoLimitsCheck(e.NewValue);
            vsJobSettings.SliceThickness = e.NewValue;
            OnPropertyChanged("SliceThickness");
        }

        /// <summary>
        /// Shown at 1000 times the stored value: a stored 0.0015 reads as 1.5, and setting 1.5
        /// stores 0.0015. With no settings loaded, the getter returns 1. A real change also
        /// re-estimates the total acquisition time.
        /// </summary>
        public double CuttingVelocity
        {
            get
            {
                return vsJobSettings?.CuttingVelocity * 1000d ?? 1;
            }
            set
            {
                if (vsJobSettings.CuttingVelocity != value / 1000d)
                {
                    vsJobSettings.CuttingVelocity = value / 1000d;
                    OnPropertyChanged(MemberHelper.GetMemberName(() => CuttingVelocity));
                    UpdateTimeEstimation();
                }
            }
        }

        public List<double> CuttingVelocities
        {
            get => Get();
            set => Set(value);
        }

        public TimeSpan EstimatedAcquisitionTime
        {
            get => Get();
            set
            {
                // TimeWarningShown is derived from this value, so it is re-announced only when Set
                // reports a change.
                if (Set(value))
                {
                    OnPropertyChanged(nameof(TimeWarningShown));
                }
            }
        }

        public bool IsProcessingSuspended
        {
            // Reads and writes the flag on the current project settings instead of the cached
            // vsJobSettings, so it follows the project even before ReloadProject runs.
            get { return semProjectHelper.SemProjectSettings.VsJobSettings.IsProcessingSuspended; }
            set
            {
                if (semProjectHelper.SemProjectSettings.VsJobSettings.IsProcessingSuspended != value)
                {
                    semProjectHelper.SemProjectSettings.VsJobSettings.IsProcessingSuspended = value;
                    OnPropertyChanged(MemberHelper.GetMemberName(() => IsProcessingSuspended));
                }
            }
        }
        public bool TimeWarningShown
        {
            // True once the estimate exceeds 28 days. An estimate of exactly 28 days shows no
            // warning.
            get { return EstimatedAcquisitionTime > TimeSpan.FromDays(28); }
        }

        /// <summary>
        /// Called on tileset estimate changes, acquisition selection changes and cutting velocity
        /// changes.
        /// </summary>
        private void UpdateTimeEstimation()
        {
            EstimatedAcquisitionTime = layerManager.EstimateSBFITotalAcquisitionTime();
        }

        /// <summary>
        /// Plain auto-property: unlike the other alignment options, it is not stored in the job
        /// settings and raises no change notification.
        /// </summary>
        public bool AlignAtTheBeginning { get; set; }

        public bool AlignAfterMSlices
        {
            get
            {
                return vsJobSettings != null && vsJobSettings.AlignAfterMSlices;
            }
            set
            {
                if (vsJobSettings.AlignAfterMSlices != value)
                {
                    vsJobSettings.AlignAfterMSlices = value;
                    OnPropertyChanged(MemberHelper.GetMemberName(() => AlignAfterMSlices));
                }
            }
        }

        public bool AlignAfterNMinutes
        {
            get
            {
                return vsJobSettings != null && vsJobSettings.AlignAfterNMinutes;
            }
            set
            {
                if (vsJobSettings.AlignAfterNMinutes != value)
                {
                    vsJobSettings.AlignAfterNMinutes = value;
                    OnPropertyChanged(MemberHelper.GetMemberName(() => AlignAfterNMinutes));
                }
            }
        }

        /// <summary>
        /// MSlices and NMinutes read 0 while no settings are loaded.
        /// </summary>
        public int MSlices
        {
            get { return vsJobSettings?.MSlices ?? 0; }
            set
            {
                if (vsJobSettings.MSlices != value)
                {
                    vsJobSettings.MSlices = value;
                    OnPropertyChanged(MemberHelper.GetMemberName(() => MSlices));
                }
            }
        }

        public int NMinutes
        {
            get { return vsJobSettings?.NMinutes ?? 0 ; }
            set
            {
                if (vsJobSettings.NMinutes != value)
                {
                    vsJobSettings.NMinutes = value;
                    OnPropertyChanged(MemberHelper.GetMemberName(() => NMinutes));
                }
            }
        }

        /// <summary>
        /// Switching the debris check on shows the surface analysis area if one is defined, and
        /// otherwise runs the debris tileset construction command. Switching it off hides the area.
        /// Without settings the setter does nothing.
        /// </summary>
        public bool CheckDebrisAfterCut
        {
            get
            {
                return vsJobSettings != null && vsJobSettings.CheckDebrisAfterCut;
            }
            set
            {
                if (vsJobSettings == null)
                {
                    return;
                }
                if (vsJobSettings.CheckDebrisAfterCut != value)
                {                    
                    vsJobSettings.CheckDebrisAfterCut = value;
                    OnPropertyChanged(MemberHelper.GetMemberName(() => CheckDebrisAfterCut));
                    if (value)
                    {
                        if (semProjectHelper.IsSurfaceAnalysisAreaDefined())
                        {
                            semProjectHelper.ShowOrHideSurfaceAnalysisAreaIfExists(true);
                        }
                        else
                        {
                            DebrisSettingsDetailsViewModel.ConstructDebrisTilesetCommand.Execute(new object());
                        }
                    }
                    else
                    {
                        semProjectHelper.ShowOrHideSurfaceAnalysisAreaIfExists(false);
                    }
                }
            }
        }

        /// <summary>
        /// Editable only when a project is open and the microscope is connected.
        /// </summary>
        public bool VolumeScopeJobParametersEditable => !(semProjectHelper.CurrentProject == null || !MicroscopeIsConnected);

        public ICommand ProcessingSuspensionCommand { get; private set; }

        public bool IsAvailable
        {
            // False until ReloadProject first assigns settings.
            get { return vsJobSettings != null; }
        }

        /// <summary>
        /// Re-reads every setting from the current project. Each assignment goes through the
        /// property setters, which compare against the freshly assigned vsJobSettings and mostly
        /// find nothing to change, so OnProjectLoaded raises the notifications explicitly
        /// afterwards.
        /// </summary>
        private void ReloadProject()
        {
            vsJobSettings = semProjectHelper.SemProjectSettings.VsJobSettings;
            NumberOfSlicesToPerform = vsJobSettings.NumberOfSlicesToPerform;
            // The thickness view model is first put at its own minimum without a limits check,
            // then given the stored value through Value, which applies its limits and change
            // handling.
            SliceThickness.SetValueNoLimitsCheck(SliceThickness.Minimum);
            SliceThickness.Value = vsJobSettings.SliceThickness;
            // Scaled up by 1000 because the CuttingVelocity setter divides by 1000 again.
            CuttingVelocity = vsJobSettings.CuttingVelocity * 1000d;
            AlignAfterMSlices = vsJobSettings.AlignAfterMSlices;
            MSlices = vsJobSettings.MSlices;
            AlignAfterNMinutes = vsJobSettings.AlignAfterNMinutes;
            NMinutes = vsJobSettings.NMinutes;
            CheckDebrisAfterCut = vsJobSettings.CheckDebrisAfterCut;

            OnProjectLoaded();
        }

        private void OnProjectLoaded()
        {
            // Announces every settings property at once, so bindings refresh after a load even
            // where the setters raised nothing.
            OnPropertyChanged(MemberHelper.GetMemberName(() => NumberOfSlicesToPerform));
            OnPropertyChanged(MemberHelper.GetMemberName(() => SliceThickness));
            OnPropertyChanged(MemberHelper.GetMemberName(() => CuttingVelocity));
            OnPropertyChanged(MemberHelper.GetMemberName(() => AlignAfterMSlices));
            OnPropertyChanged(MemberHelper.GetMemberName(() => AlignAfterNMinutes));
            OnPropertyChanged(MemberHelper.GetMemberName(() => MSlices));
            OnPropertyChanged(MemberHelper.GetMemberName(() => NMinutes));
            OnPropertyChanged(MemberHelper.GetMemberName(() => CheckDebrisAfterCut));
            OnPropertyChanged(MemberHelper.GetMemberName(() => VolumeScopeJobParametersEditable));
            // The start/stop view model then re-checks startability for the newly loaded project.
            StartStopSbfiJobViewModel.ResolveSBFIStartabilityAndState();
        }

        private void ApplicationService_CurrentProjectChanged(object sender, EventArgs e)
        {
            if (vsJobSettings != null)
            {
                // The handler moves from the old settings object to the new one. Detaching first
                // stops the old object from forwarding changes and avoids a double subscription if
                // the same object comes back.
                vsJobSettings.PropertyChanged -= VsJobSettings_PropertyChanged;
            }
            // Raised here because IsProcessingSuspended is not in OnProjectLoaded's list.
            OnPropertyChanged("IsProcessingSuspended");
            ReloadProject();
            vsJobSettings.PropertyChanged += VsJobSettings_PropertyChanged;
        }

        private void VsJobSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only NumberOfSlicesToPerform and CuttingVelocity changes made on the settings object
            // are forwarded. The nameof strings match because this view model's property names
            // equal the settings' property names.
            switch (e.PropertyName)
            {
                case nameof(NumberOfSlicesToPerform):
                    OnPropertyChanged(nameof(NumberOfSlicesToPerform));
                    break;
                case nameof(CuttingVelocity):
                    OnPropertyChanged(nameof(CuttingVelocity));
                    break;
                default:
                    break;
            }
        }
    }
}
