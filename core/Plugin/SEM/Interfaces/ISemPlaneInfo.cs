using System.ComponentModel;
using Maps.Plugins.Interfaces.Services;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// One acquired plane (cut) of a tile set, with how far it is processed.
    /// </summary>
    public interface ISemPlaneInfo : INotifyPropertyChanged
    {
        int PlaneIndex { get; }

        /// <summary>Whether the plane is registered to the next one when the stack is aligned.</summary>
        bool IsBoundToNext { get; set; }

        PlaneStatus Status { get; set; }

        /// <summary>Whether the plane is handed to the processing service and not yet done; unsetting it takes it back.</summary>
        bool IsBeingProcessed { get; set; }

        bool IsProcessed { get; }

        /// <summary>Whether the plane's data was deleted.</summary>
        bool IsDeleted { get; set; }
    }
}
