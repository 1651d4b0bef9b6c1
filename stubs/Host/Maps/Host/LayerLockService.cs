// Stand-in for the host program: one lock per layer, made when first asked for.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Maps.Plugins.Interfaces.Services;

namespace Maps.Host
{
    public class LayerLockService : ILayerLockService
    {
        private readonly ConcurrentDictionary<Guid, LayerLock> locks = new ConcurrentDictionary<Guid, LayerLock>();

        public ILayerLock this[Guid layerGuid] => locks.GetOrAdd(layerGuid, _ => new LayerLock());

        private class LayerLock : ILayerLock
        {
            private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

            public bool IsLocked => semaphore.CurrentCount == 0;

            public IDisposable WaitForExclusiveLock(TimeSpan timeout)
            {
                if (!semaphore.Wait(timeout))
                {
                    throw new TimeoutException("The layer stayed locked.");
                }
                return new Release(semaphore);
            }
        }

        private class Release : IDisposable
        {
            private SemaphoreSlim semaphore;

            public Release(SemaphoreSlim semaphore)
            {
                this.semaphore = semaphore;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref semaphore, null)?.Release();
            }
        }
    }
}
