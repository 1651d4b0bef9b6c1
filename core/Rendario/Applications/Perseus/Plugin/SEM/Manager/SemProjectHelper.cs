using System;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemProjectHelper : ISemProjectHelper
    {
        private readonly IJobDirector jobDirector;

        public SemProjectHelper(IApplicationService applicationService, IJobTypeService jobTypeService, ISemSettingsService semSettingsService, IMailService mailService, IJobAcquisitionSelectionService jobAcquisitionSelectionService, IJobDirector jobDirector)
        {
            this.jobDirector = jobDirector;
            JobAcquisitionSelectionService = jobAcquisitionSelectionService;
            applicationService.CurrentProjectChanged += (sender, e) => OpenSettings(applicationService.CurrentProject != null);
            OpenSettings(applicationService.CurrentProject != null);
            ApplicationService = applicationService;
            JobTypeService = jobTypeService;
            SemSettingsService = semSettingsService;
            MailService = mailService;
        }

        public IApplicationService ApplicationService { get; }

        public IJobTypeService JobTypeService { get; }

        public ISemSettingsService SemSettingsService { get; }

        public IMailService MailService { get; }

        public SemProjectSettings SemProjectSettings { get; private set; }

        public event EventHandler<EventArgs<string>> SemProjectSettingsChanged;

        public IJobAcquisitionSelectionService JobAcquisitionSelectionService { get; }

        public bool IsSomeJobRunning => jobDirector.State != JobState.Idle;

        /// <summary>Each project opened starts with its own settings.</summary>
        private void OpenSettings(bool projectOpen)
        {
            SemProjectSettings = projectOpen ? new SemProjectSettings() : null;
            SemProjectSettings?.VsJobSettings.PropertyChanged += (sender, e) => SemProjectSettingsChanged?.Invoke(this, new EventArgs<string>(e.PropertyName));
        }
    }
}
