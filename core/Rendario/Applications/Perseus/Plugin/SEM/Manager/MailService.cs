/*
 * Sends one mail through the configured SMTP server, from the configured sender, to every
 * recipient, with each path attached as a file.
 */
using System.Net.Mail;
using System.Threading.Tasks;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class MailService : IMailService
    {
        private readonly MailServiceConfiguration configuration = new MailServiceConfiguration();

        public IMailServiceConfiguration Configuration => configuration;

        /// <summary>
        /// Both arrays must be non-null; an empty array adds no recipients or no attachments.
        /// </summary>
        public async Task SendAsync(string subject, string body, bool isHtml, string[] recipients, string[] attachmentPaths)
        {
            using (var message = new MailMessage { From = new MailAddress(configuration.Sender), Subject = subject, Body = body, IsBodyHtml = isHtml })
            using (var client = new SmtpClient(configuration.SmtpServer, configuration.SmtpPort))
            {
                foreach (var recipient in recipients)
                {
                    message.To.Add(recipient);
                }
                foreach (var path in attachmentPaths)
                {
                    message.Attachments.Add(new Attachment(path));
                }
                // The send is awaited inside the using blocks, so the message, its attachments and
                // the client are disposed only after it completes.
                await client.SendMailAsync(message);
            }
        }
    }
}
