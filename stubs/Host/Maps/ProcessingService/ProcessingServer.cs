// Stand-in for the processing service, a server on another machine: it processes the planes handed to it in memory, one after another.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Maps.ProcessingService
{
    /// <summary>
    /// A server answers at its address while it runs. Each plane handed to it waits its turn; processing one takes
    /// PlaneDuration. It reports each plane that it finishes, and each layer that it starts or stops working on.
    /// Cancelling or deleting a layer drops its waiting planes, and the result of the plane in work.
    /// </summary>
    public class ProcessingServer
    {
        private static readonly ConcurrentDictionary<string, ProcessingServer> Servers = new ConcurrentDictionary<string, ProcessingServer>();

        private readonly BlockingCollection<(Guid Project, Guid Layer, int Plane, int Generation)> waiting = new BlockingCollection<(Guid, Guid, int, int)>();
        private readonly ConcurrentDictionary<(Guid, Guid), int> generations = new ConcurrentDictionary<(Guid, Guid), int>();
        private readonly ConcurrentDictionary<(Guid, Guid), int> pending = new ConcurrentDictionary<(Guid, Guid), int>();
        private readonly ConcurrentDictionary<(Guid, Guid), HashSet<int>> processed = new ConcurrentDictionary<(Guid, Guid), HashSet<int>>();
        private readonly string endpoint;
        private bool isLoading;

        private ProcessingServer(string endpoint)
        {
            this.endpoint = endpoint;
            Task.Run(Work);
        }

        /// <summary>Raised when a server starts or stops answering.</summary>
        public static event EventHandler ServersChanged;

        public TimeSpan PlaneDuration { get; set; } = TimeSpan.FromMilliseconds(50);

        /// <summary>Whether the server is loading its data.</summary>
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                LoadingChanged?.Invoke(this, value);
            }
        }

        public event EventHandler<bool> LoadingChanged;

        /// <summary>Raised with the project, the layer and the plane that was processed, or that lost its result.</summary>
        public event EventHandler<(Guid Project, Guid Layer, int Plane)> PlaneChanged;

        /// <summary>Raised with the project, the layer and whether the server works on it now.</summary>
        public event EventHandler<(Guid Project, Guid Layer, bool Busy)> LayerChanged;

        public static ProcessingServer Start(string address, int port)
        {
            var server = Servers.GetOrAdd(address + ":" + port, endpoint => new ProcessingServer(endpoint));
            ServersChanged?.Invoke(server, EventArgs.Empty);
            return server;
        }

        /// <summary>The server that answers at the address, or null.</summary>
        public static ProcessingServer Find(string address, int port)
        {
            return Servers.TryGetValue(address + ":" + port, out var server) ? server : null;
        }

        public void Stop()
        {
            Servers.TryRemove(endpoint, out _);
            waiting.CompleteAdding();
            ServersChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Enqueue(Guid project, Guid layer, int plane)
        {
            var key = (project, layer);
            if (pending.AddOrUpdate(key, 1, (k, count) => count + 1) == 1)
            {
                Raise(LayerChanged, (project, layer, true));
            }
            waiting.Add((project, layer, plane, generations.GetOrAdd(key, 0)));
        }

        public bool IsBusy(Guid project, Guid layer)
        {
            return pending.TryGetValue((project, layer), out var count) && count > 0;
        }

        public bool IsProcessed(Guid project, Guid layer, int plane)
        {
            lock (processed)
            {
                return processed.TryGetValue((project, layer), out var planes) && planes.Contains(plane);
            }
        }

        public void Cancel(Guid project, Guid layer)
        {
            generations.AddOrUpdate((project, layer), 1, (k, generation) => generation + 1);
        }

        /// <summary>Cancels the layer and forgets what was processed of it.</summary>
        public void Delete(Guid project, Guid layer)
        {
            Cancel(project, layer);
            if (processed.TryRemove((project, layer), out var planes))
            {
                foreach (var plane in planes)
                {
                    Raise(PlaneChanged, (project, layer, plane));
                }
            }
        }

        private void Work()
        {
            foreach (var (project, layer, plane, generation) in waiting.GetConsumingEnumerable())
            {
                var key = (project, layer);
                if (generations.GetOrAdd(key, 0) == generation)
                {
                    Thread.Sleep(PlaneDuration);
                    if (generations.GetOrAdd(key, 0) == generation)
                    {
                        lock (processed)
                        {
                            processed.GetOrAdd(key, k => new HashSet<int>()).Add(plane);
                        }
                        Raise(PlaneChanged, (project, layer, plane));
                    }
                }
                if (pending.AddOrUpdate(key, 0, (k, count) => count - 1) == 0)
                {
                    Raise(LayerChanged, (project, layer, false));
                }
            }
        }

        /// <summary>A client that fails is its own concern: the server tells the others and goes on.</summary>
        private void Raise<T>(EventHandler<T> handler, T args)
        {
            foreach (EventHandler<T> client in handler?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    client(this, args);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("ERROR ProcessingServer: a client failed: " + e.Message);
                }
            }
        }
    }
}
