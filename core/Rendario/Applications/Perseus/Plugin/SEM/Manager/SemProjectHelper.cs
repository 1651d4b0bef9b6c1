using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemProjectHelper : ISemProjectHelper
    {
        public SemProjectHelper(IApplicationService applicationService, IJobTypeService jobTypeService, ISemSettingsService semSettingsService, IMailService mailService)
        {
            ApplicationService = applicationService;
            JobTypeService = jobTypeService;
            SemSettingsService = semSettingsService;
            MailService = mailService;
        }

        public IApplicationService ApplicationService { get; }

        public IJobTypeService JobTypeService { get; }

        public ISemSettingsService SemSettingsService { get; }

        public IMailService MailService { get; }
    }
}
