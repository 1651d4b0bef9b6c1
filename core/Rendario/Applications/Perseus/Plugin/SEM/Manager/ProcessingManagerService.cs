/*
 * Server is looked up anew through ProcessingServer.Find at every read, using the settings'
 * address and port. A static ServersChanged handler first moves the LoadingChanged subscription to
 * the server now found and then raises AvailabilityChanged. Server loading changes are forwarded
 * as LoadingStatusChanged. Per-layer semaphores give exclusive access through a handle whose
 * Dispose releases it once.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Maps.Common.PerseusBase.Settings;
using Maps.Plugins.Interfaces;
using Maps.ProcessingService;
using Plugin.SEM.Interfaces;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// The plug-in's link to the processing service at the address of the host's settings: whether acquired data
    /// goes there, whether the service answers and loads, and who may plan a layer's processing.
    /// </summary>
    public class ProcessingManagerService : IProcessingManagerService, ISemProcessingManager
    {
        private readonly IProcessingServiceSettings settings;
        /// <summary>
        /// One semaphore per layer guid, created on first request; a count of 1 lets a single
        /// holder in at a time.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, SemaphoreSlim> layerAccess = new ConcurrentDictionary<Guid, SemaphoreSlim>();
        private ProcessingServer watched;

        public ProcessingManagerService(IProcessingServiceSettings settings)
        {
            this.settings = settings;
            // Watch runs before AvailabilityChanged, so listeners that re-read Server see the
            // server found after the change.
            ProcessingServer.ServersChanged += (sender, e) =>
            {
                Watch();
                AvailabilityChanged?.Invoke(this, EventArgs.Empty);
            };
            Watch();
        }

        public bool UseProcessingService { get; set; }

        /// <summary>The service that answers at the settings' address, or null.</summary>
        public ProcessingServer Server => ProcessingServer.Find(settings.ServiceAddress, settings.ServicePort);

        /// <summary>
        /// IsAvailable and IsLoading each call Find again, so two reads in a row may see different
        /// servers.
        /// </summary>
        public bool IsAvailable => Server != null;

        public bool IsLoading => Server?.IsLoading ?? false;

        public event EventHandler AvailabilityChanged;

        public event EventHandler<bool> LoadingStatusChanged;

        public IDisposable GetExclusiveAccess(ITileLayer tileLayer)
        {
            // Under contention GetOrAdd may build a spare semaphore, but only one is stored. Wait
            // blocks with no timeout until the previous holder disposes its handle.
            var access = layerAccess.GetOrAdd(tileLayer.Guid, guid => new SemaphoreSlim(1));
            access.Wait();
            return new Access(access);
        }

        private void Watch()
        {
            if (watched != null)
            {
                watched.LoadingChanged -= Server_LoadingChanged;
            }
            watched = Server;
            if (watched != null)
            {
                watched.LoadingChanged += Server_LoadingChanged;
            }
        }

        private void Server_LoadingChanged(object sender, bool isLoading)
        {
            LoadingStatusChanged?.Invoke(this, isLoading);
        }

        private sealed class Access : IDisposable
        {
            private SemaphoreSlim access;

            public Access(SemaphoreSlim access)
            {
                this.access = access;
            }

            public void Dispose()
            {
                // Exchange makes Dispose idempotent. The first call takes the semaphore and
                // releases it; later calls find null and do nothing, so a double dispose cannot
                // release twice.
                Interlocked.Exchange(ref access, null)?.Release();
            }
        }
    }
}
