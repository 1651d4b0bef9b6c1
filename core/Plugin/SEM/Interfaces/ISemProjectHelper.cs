using Maps.Plugins.Interfaces.Services;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// What the plug-in's screens need of the open project.
    /// </summary>
    public interface ISemProjectHelper
    {
        IApplicationService ApplicationService { get; }

        IJobTypeService JobTypeService { get; }

        ISemSettingsService SemSettingsService { get; }

        IMailService MailService { get; }
    }
}
