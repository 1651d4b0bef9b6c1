using System;

namespace Plugin.SEM.Infrastructure.Shared
{
    /// <summary>
    /// A BindableBase that lets go of what it holds when disposed: derived classes unsubscribe in OnDispose.
    /// </summary>
    public abstract class DisposableBinadbleBase : BindableBase, IDisposable
    {
        private bool disposed;

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                OnDispose(true);
            }
        }

        protected virtual void OnDispose(bool disposing)
        {
        }
    }
}
