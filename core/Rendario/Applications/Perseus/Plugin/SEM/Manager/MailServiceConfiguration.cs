/*
 * Holds the SMTP server, port and sender address for notification mails. All three can be loaded
 * from and saved to one XML element, with an attribute for each. Every setter raises
 * PropertyChanged, even when the value is unchanged. Until Load is called, the defaults are a
 * local server on port 25.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// The SMTP server and the sender of notification mails, kept as an XML file:
    /// &lt;MailService SmtpServer="..." SmtpPort="..." Sender="..."/&gt;.
    /// </summary>
    public class MailServiceConfiguration : IMailServiceConfiguration
    {
        private string smtpServer = "localhost";
        private int smtpPort = 25;
        private string sender = "sem-plugin@localhost";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The path lies under the user's local application data folder; nothing in this class
        /// reads it.
        /// </summary>
        public string DefaultConfigFileFullPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SemPlugin", "MailService.xml");

        public string SmtpServer
        {
            get => smtpServer;
            set
            {
                smtpServer = value;
                OnPropertyChanged(nameof(SmtpServer));
            }
        }

        public int SmtpPort
        {
            get => smtpPort;
            set
            {
                smtpPort = value;
                OnPropertyChanged(nameof(SmtpPort));
            }
        }

        public string Sender
        {
            get => sender;
            set
            {
                sender = value;
                OnPropertyChanged(nameof(Sender));
            }
        }

        /// <summary>
        /// A missing SmtpServer or Sender attribute throws InvalidDataException, while a missing
        /// SmtpPort falls back to 25. A port that is not an integer throws FormatException from the
        /// attribute conversion.
        /// </summary>
        public void Load(string path)
        {
            var root = XElement.Load(path);
            SmtpServer = (string)root.Attribute(nameof(SmtpServer)) ?? throw new InvalidDataException("No SmtpServer in " + path);
            SmtpPort = (int?)root.Attribute(nameof(SmtpPort)) ?? 25;
            // Properties are set as they are read, so a missing Sender leaves the new server and
            // port already applied.
            Sender = (string)root.Attribute(nameof(Sender)) ?? throw new InvalidDataException("No Sender in " + path);
        }

        public void Save(string path)
        {
            // Writes all three values, replacing any existing file at the path.
            new XElement("MailService",
                new XAttribute(nameof(SmtpServer), SmtpServer),
                new XAttribute(nameof(SmtpPort), SmtpPort),
                new XAttribute(nameof(Sender), Sender)).Save(path);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
