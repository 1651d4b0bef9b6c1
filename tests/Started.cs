using System;
using System.IO;
using Maps.Host;
using Rendario.Applications.Perseus.Plugin.SEM;
using Rendario.Applications.Perseus.Plugin.SEM.Manager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The plug-in started as the host starts it, on a fresh host and microscope.
    /// </summary>
    public class Started
    {
        public Started()
        {
            Plugin.Initialize(Host);
        }

        public HostServices Host { get; } = new HostServices();

        public SemPlugin Plugin { get; } = new SemPlugin();

        public SemMicroscopeManager Microscope => Plugin.Microscope;

        public Project OpenProject()
        {
            var folder = Path.Combine(Path.GetTempPath(), "sem-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var project = new Project("Sample", folder);
            Host.Application.CurrentProject = project;
            return project;
        }
    }
}
