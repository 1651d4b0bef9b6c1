/*
 * Keeps a bindable IsJobSBFI flag in step with whether the project helper's job type service
 * reports SBFI. The constructor computes the flag once and then subscribes to project-change and
 * job-type-change events, and each of those events recomputes it. Subclasses can watch the flag
 * through property change notification.
 */
namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    using global::Plugin.SEM.Interfaces;
    using global::Plugin.SEM.Interfaces.Enums;

    public class SbfiEnabledViewModel : global::Plugin.SEM.Infrastructure.Shared.BindableBase
    {
        private readonly ISemProjectHelper semProjectHelper;

        public SbfiEnabledViewModel(ISemProjectHelper semProjectHelper)
        {
            this.semProjectHelper = semProjectHelper;
            // Initialize is private, so a subclass method with the same name does not replace this
            // call, and both run.
            this.Initialize();
        }

        private void Initialize()
        {
            this.UpdateIsJobSbfi();
            this.semProjectHelper.ApplicationService.CurrentProjectChanged += this.ApplicationService_CurrentProjectChanged;
            this.semProjectHelper.JobTypeService.JobTypeChanged += this.JobTypeService_JobTypeChanged;
        }

        private void ApplicationService_CurrentProjectChanged(object sender, System.EventArgs e)
        {
            this.UpdateIsJobSbfi();
        }

        private void JobTypeService_JobTypeChanged(object sender, System.EventArgs e)
        {
            this.UpdateIsJobSbfi();
        }

        private void UpdateIsJobSbfi()
        {
            // Any job type other than SBFI yields false.
            this.IsJobSBFI = this.semProjectHelper.JobTypeService.JobType == JobType.SBFI;
        }

        public bool IsJobSBFI
        {
            get => this.Get(nameof(this.IsJobSBFI));
            set => this.Set(value);
        }

    }


}
