/*
 * Gives the path of a project's report page, Report\index.html inside the project folder, or null
 * when there is no project.
 */
using System.IO;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager.HtmlReporting
{
    /// <summary>
    /// Knows where the open project's HTML report lies: Report/index.html in the project's folder.
    /// </summary>
    public class HtmlReportManager
    {
        private readonly IApplicationService applicationService;

        public HtmlReportManager(IApplicationService applicationService)
        {
            this.applicationService = applicationService;
        }

        public string GetPathToHtmlReportFile()
        {
            // Uses whichever project is open at the time of the call.
            return GetPathToHtmlReportFile(applicationService.CurrentProject);
        }

        public string GetPathToHtmlReportFile(IProjectInfo project)
        {
            return project == null ? null : Path.Combine(project.FolderPath, "Report", "index.html");
        }
    }
}
