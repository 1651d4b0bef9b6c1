using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.SEM.Interfaces.EventArgs;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The processing service's progress on the project's tile layers.
    /// </summary>
    public interface IProcessingStatusService
    {
        /// <summary>Raised with the layers whose processing started or ended.</summary>
        event EventHandler<IReadOnlyList<ILayerProcessingStatus>> TileLayerProcessingChanged;

        /// <summary>Raised when a plane's processing state changed.</summary>
        event EventHandler<PlaneStatusUpdateEventArgs> SemPlaneInfoChanged;

        bool IsBeingProcessed(Guid projectGuid, Guid tileLayerGuid);

        Task<bool> IsBeingProcessedAsync(Guid projectGuid, Guid tileLayerGuid);
    }
}
