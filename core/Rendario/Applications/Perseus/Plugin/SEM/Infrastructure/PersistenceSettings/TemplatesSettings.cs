using System.Collections.Generic;
using Plugin.SEM.Interfaces.Enums;

namespace Rendario.Applications.Perseus.Plugin.SEM.Infrastructure.PersistenceSettings
{
    public class TemplatesSettings
    {
        /// <summary>The name of the template that new tile sets take in each vacuum mode.</summary>
        public Dictionary<VacuumMode, string> DefaultTemplates { get; } = new Dictionary<VacuumMode, string>();
    }
}
