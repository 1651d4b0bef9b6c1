using System;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemProjectHelper : ISemProjectHelper
    {
        public SemProjectHelper(IApplicationService applicationService, IJobTypeService jobTypeService, ISemSettingsService semSettingsService, IMailService mailService, IJobAcquisitionSelectionService jobAcquisitionSelectionService)
        {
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

        /// <summary>Each project opened starts with its own settings.</summary>
        private void OpenSettings(bool projectOpen)
        {
            SemProjectSettings = projectOpen ? new SemProjectSettings() : null;
            SemProjectSettings?.VsJobSettings.PropertyChanged += (sender, e) => SemProjectSettingsChanged?.Invoke(this, new EventArgs<string>(e.PropertyName));
        }
    }
}
