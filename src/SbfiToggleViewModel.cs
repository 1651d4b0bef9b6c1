/*
 * Drives an SBFI on/off toggle. It reads and writes the job type through the project helper,
 * switches layouts, and ends a running VolumeScope workflow when SBFI is turned off. It also
 * computes IsEnabled, IsVisible and Tooltip for the control. Events from the job director, the job
 * type service, the microscope connection and slicer readiness all lead into UpdateState. Changes
 * of the inherited IsJobSBFI flag are caught by this class's own PropertyChanged handler, which
 * re-raises IsJobSBFIChecked and picks the layout. The base constructor runs first, so the flag's
 * first value is set before that handler is attached and switches no layout.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    using Rendario.Applications.Perseus.Plugin.SEM.Manager;
    using Maps.Common.PerseusBase;
    using Maps.Plugins.Interfaces.Services;
    using Maps.Plugins.Interfaces.Services.DialogService;
    using global::Plugin.SEM.Interfaces;
    using global::Plugin.SEM.Interfaces.Enums;
    using System.ComponentModel;

    public class SbfiToggleViewModel : SbfiEnabledViewModel
    {
        private readonly ISemMicroscopeManager semMicroscope;
        private readonly ISemProjectHelper semProjectHelper;
        private readonly IJobDirector jobDirector;
        private readonly ILayoutService layoutService;
        private readonly IWorkflowService workflowService;
        private readonly IProcessingManagerService processingManagerService;

        public SbfiToggleViewModel(ISemMicroscopeManager semMicroscope, ISemProjectHelper semProjectHelper, IDialogService dialogService, IJobDirector jobDirector, ILayoutService layoutService, IWorkflowService workflowService, IProcessingManagerService processingManagerService)
            : base(semProjectHelper)
        {
            this.semMicroscope = semMicroscope;
            this.semProjectHelper = semProjectHelper;
            this.jobDirector = jobDirector;
            this.layoutService = layoutService;
            this.workflowService = workflowService;
            this.processingManagerService = processingManagerService;
            this.Initialize();
        }

        private void Initialize()
        {
            this.jobDirector.CurrentJobChanged += this.jobDirector_CurrentJobChanged;
            this.jobDirector.StateChanged += this.jobDirector_StateChanged;
            // The base class attached its JobTypeChanged handler earlier, so on each event
            // IsJobSBFI is updated before this handler's UpdateState reads it.
            this.semProjectHelper.JobTypeService.JobTypeChanged += this.JobTypeService_JobTypeChanged;
            // With no microscope manager, the connection and slicer events are not hooked, and
            // UpdateState takes its offline branch.
            if (this.semMicroscope != null)
            {
                this.semMicroscope.IsConnectedChanged += this.SemMicroscope_IsConnectedChanged;
                this.semMicroscope.Slicer.ReadyForSBFIChanged += this.Slicer_ReadyForSBFIChanged;
            }

            this.PropertyChanged += this.SbfiToggleViewModel_PropertyChanged;

            this.UpdateState();
        }

        private void Slicer_ReadyForSBFIChanged(object sender, bool e)
        {
            this.UpdateState();
        }

        private void JobTypeService_JobTypeChanged(object sender, System.EventArgs e)
        {
            this.UpdateState();
        }

        private void SbfiToggleViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(this.IsJobSBFI)))
            {
                // IsJobSBFIChecked only mirrors IsJobSBFI, so it needs its own notification
                // whenever the flag changes, or a bound checkbox would keep a stale value.
                this.OnPropertyChanged(nameof(this.IsJobSBFIChecked));

                if (this.IsJobSBFI)
                {
                    this.layoutService.SwitchToLayout(this.layoutService.VolumeScopeLayout);
                }
                else
                {
                    // Turning SBFI off ends an in-progress VolumeScope workflow with shutDown
                    // before the default layout is restored; workflows of other types are left
                    // running.
                    if (this.workflowService.WorkflowInProgress && this.workflowService.CurrentWorkflow is VolumeScopeWorkflow)
                    {
                        this.workflowService.EndWorkflow(shutDown: true);
                    }

                    this.layoutService.SwitchToLayout(this.layoutService.DefaultLayout);
                }
            }
        }

        private void SemMicroscope_IsConnectedChanged(object sender, System.EventArgs e)
        {
            this.UpdateState();
        }

        private void jobDirector_CurrentJobChanged(object sender, CurrentJobChangedEventArgs e)
        {
            // CanChangeJobType is computed, not stored, so a change of job or state has to be
            // announced explicitly; UpdateState then reads the new value.
            this.OnPropertyChanged(nameof(this.CanChangeJobType));
            this.UpdateState();
        }

        private void jobDirector_StateChanged(object sender, System.EventArgs e)
        {
            this.OnPropertyChanged(nameof(this.CanChangeJobType));
            this.UpdateState();
        }

        public bool IsJobSBFIChecked
        {
            get => this.IsJobSBFI;
            set
            {
                // Only a real change reaches SetSbfiJob, so writing the value it already has does
                // nothing.
                if (this.IsJobSBFI != value)
                {
                    this.SetSbfiJob(value);
                }
            }
        }

        public void SetSbfiJob(bool sbfi)
        {
            var sbfiType = sbfi ? JobType.SBFI : JobType.SEM;
            // When the requested type is already current, the flag follows it.
            if (this.semProjectHelper.JobTypeService.JobType != sbfiType)
            {
                // Before the type is switched to SEM, any in-progress VolumeScope workflow is
                // ended.
                if (sbfiType == JobType.SEM && this.workflowService.WorkflowInProgress && this.workflowService.CurrentWorkflow is VolumeScopeWorkflow)
                {
                    this.workflowService.EndWorkflow(shutDown: true);
                }

                this.semProjectHelper.JobTypeService.JobType = sbfiType;
                // The flag is read back from the service rather than taken from sbfiType, so it
                // reflects what the service holds after the assignment.
                this.IsJobSBFI = this.semProjectHelper.JobTypeService.JobType == JobType.SBFI;
            }
            else
            {
                this.IsJobSBFI = sbfiType == JobType.SBFI;
            }

            // Runs on both branches, so the processing service setting is reapplied even when the
            // type did not change: SBFI turns it on, SEM turns it off.
            this.processingManagerService.UseProcessingService = this.IsJobSBFI;
        }

        private void UpdateState()
        {
            if (this.semMicroscope != null)
            {
                bool result = this.semMicroscope.Slicer.IsSlicerReadyForSBFI(out string tooltip);
                // Reduces to CanChangeJobType && (result || IsJobSBFI). For example, with the
                // slicer not ready and CanChangeJobType true, an SBFI job stays enabled so the
                // user can switch it off, while an SEM job is disabled and gets the slicer's
                // tooltip.
                this.IsEnabled = this.CanChangeJobType && (result || (result == false && this.IsJobSBFI));
                // When the toggle is disabled only because CanChangeJobType is false, the slicer's
                // tooltip is still the one shown.
                this.Tooltip = this.IsEnabled ? null : tooltip;
                // Visibility depends only on IsVolumeScope, not on readiness or job state.
                this.IsVisible = this.semMicroscope.IsVolumeScope;
            }
            else
            {
                this.IsEnabled = false;
                this.IsVisible = false;
                this.Tooltip = "Microscope offline.";
            }
        }

        /// <summary>
        /// False only when the current job is an ISbfiJobParamaters and the director is Busy, Idle
        /// or Paused. For example, a paused SBFI job blocks the change, while any other state or
        /// job type allows it.
        /// </summary>
        public bool CanChangeJobType =>
            !((this.jobDirector.State == JobState.Busy || this.jobDirector.State == JobState.Idle || this.jobDirector.State == JobState.Paused) && this.jobDirector.CurrentJob is ISbfiJobParamaters);

        public bool IsEnabled
        {
            get => this.Get(nameof(this.IsEnabled));
            set => this.Set(value);
        }

        public bool IsVisible
        {
            get => this.Get(nameof(this.IsVisible));
            set => this.Set(value);
        }

        public string Tooltip
        {
            get => this.Get(nameof(this.Tooltip));
            set => this.Set(value);
        }
    }
}
