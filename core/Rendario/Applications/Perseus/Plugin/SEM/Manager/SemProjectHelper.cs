using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemProjectHelper : ISemProjectHelper
    {
        public SemProjectHelper(IApplicationService applicationService, IJobTypeService jobTypeService)
        {
            ApplicationService = applicationService;
            JobTypeService = jobTypeService;
        }

        public IApplicationService ApplicationService { get; }

        public IJobTypeService JobTypeService { get; }
    }
}
