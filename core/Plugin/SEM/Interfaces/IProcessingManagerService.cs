using System;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The plug-in's link to the processing service: whether acquired data goes there, and whether the service
    /// answers and is loading.
    /// </summary>
    public interface IProcessingManagerService
    {
        bool UseProcessingService { get; set; }

        bool IsAvailable { get; }

        bool IsLoading { get; }

        event EventHandler AvailabilityChanged;

        event EventHandler<bool> LoadingStatusChanged;
    }
}
