using System.Threading.Tasks;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// Sends the plug-in's notification mails through the server that its configuration names.
    /// </summary>
    public interface IMailService
    {
        IMailServiceConfiguration Configuration { get; }

        Task SendAsync(string subject, string body, bool isHtml, string[] recipients, string[] attachmentPaths);
    }
}
