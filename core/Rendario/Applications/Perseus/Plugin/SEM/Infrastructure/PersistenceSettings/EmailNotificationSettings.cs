/*
 * A list of recipients filled in place, an on/off flag and the path of a configuration file.
 */
using System.Collections.Generic;

namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    public class EmailNotificationSettings
    {
        public List<string> Recipients { get; } = new List<string>();

        public bool Enabled { get; set; }

        public string ConfigFileFullPath { get; set; }
    }
}
