using System;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Model.Project;
using Rendario.Applications.Perseus.Base.Types;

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

        /// <summary>The open project's settings; null without a project.</summary>
        SemProjectSettings SemProjectSettings { get; }

        /// <summary>Raised with the name of a project setting that changed.</summary>
        event EventHandler<EventArgs<string>> SemProjectSettingsChanged;

        IJobAcquisitionSelectionService JobAcquisitionSelectionService { get; }

        /// <summary>Whether the host's job director runs a job.</summary>
        bool IsSomeJobRunning { get; }
    }
}
