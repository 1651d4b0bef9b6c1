using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.Interfaces.Workflow;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// The guided workflow of a serial block-face job, with its steps in their order.
    /// </summary>
    public class VolumeScopeWorkflow : IWorkflow
    {
        public IReadOnlyList<IWorkflowStep> Steps { get; } = new[] { "Overview", "Data Definition", "Z-Stack Definition", "Run Job", "Data Visualization" }
            .Select(name => new Step(name)).ToList();

        private class Step : IWorkflowStep
        {
            public Step(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }
    }
}
