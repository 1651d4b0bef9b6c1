/*
 * Builds a test fixture with a fresh HostServices and SemPlugin per instance. Any given templates
 * are added to the host before Initialize. OpenProject sets a project in a unique temporary
 * folder, and WaitFor polls effects that arrive asynchronously. The assembly attribute turns off
 * parallel test runs.
 */
using System;
using System.IO;
using System.Threading;
using Maps.Host;
using Maps.Plugins.Interfaces;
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
        public Started(params ITileSetTemplate[] templates)
        {
            foreach (var template in templates)
            {
                Host.Templates.Templates.Add(template);
            }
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

        public static bool WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms for about ten seconds, then checks once more; it returns false on
            // timeout rather than throwing.
            for (var waited = 0; waited < 10000 && !condition(); waited += 50)
            {
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
