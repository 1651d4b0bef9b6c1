/*
 * Rebuilds a single HTML page listing every .tif file under the current project's folder,
 * including its subfolders. Each link shows the file name. When no project is open, no path is
 * given and nothing is written.
 */
using System.IO;
using System.Linq;
using System.Net;
using Maps.Plugins.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager.HtmlReporting
{
    /// <summary>
    /// Writes the open project's image-data browser: DataBrowser/index.html in the project's folder, linking each
    /// TIFF image that the folder holds.
    /// </summary>
    public class HtmlOfflineData
    {
        private readonly IApplicationService applicationService;

        public HtmlOfflineData(IApplicationService applicationService)
        {
            this.applicationService = applicationService;
        }

        public string GetPathForHTMLDataBrowser()
        {
            var project = applicationService.CurrentProject;
            // For example, a project folder P gives P\DataBrowser\index.html.
            return project == null ? null : Path.Combine(project.FolderPath, "DataBrowser", "index.html");
        }

        public void RefreshHTMLOfflineData()
        {
            var page = GetPathForHTMLDataBrowser();
            if (page == null)
            {
                return;
            }
            var folder = applicationService.CurrentProject.FolderPath;
            // Links are relative to the page, which sits one folder down. So P\Tiles\a.tif becomes
            // "../Tiles/a.tif", with backslashes turned into slashes and the text HTML-encoded.
            var links = Directory.GetFiles(folder, "*.tif", SearchOption.AllDirectories)
                .Select(f => "<li><a href=\"../" + WebUtility.HtmlEncode(f.Substring(folder.Length + 1).Replace('\\', '/')) + "\">" + WebUtility.HtmlEncode(Path.GetFileName(f)) + "</a></li>");
            // The DataBrowser folder is created if needed, and any earlier page is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            File.WriteAllText(page, "<html><body><h1>" + WebUtility.HtmlEncode(applicationService.CurrentProject.DisplayName) + "</h1><ul>" + string.Concat(links) + "</ul></body></html>");
        }
    }
}
