using System;
using Maps.Plugins.Interfaces;

namespace Plugin.SEM.Interfaces
{
    public interface ISemProcessingManager
    {
        /// <summary>Waits until no one else plans the layer's processing; disposing the access lets the next one in.</summary>
        IDisposable GetExclusiveAccess(ITileLayer tileLayer);
    }
}
