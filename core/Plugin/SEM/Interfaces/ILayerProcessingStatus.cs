using System;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// Whether the processing service works on a project's tile layer.
    /// </summary>
    public interface ILayerProcessingStatus
    {
        Guid ProjectGuid { get; }

        Guid LayerGuid { get; }

        bool IsBeingProcessed { get; }
    }
}
