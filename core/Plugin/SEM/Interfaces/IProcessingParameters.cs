using System.ComponentModel;
using Plugin.SEM.Datastructures;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// How a tile set's images are processed after they are acquired.
    /// </summary>
    public interface IProcessingParameters : INotifyPropertyChanged
    {
        bool ProcessAfterAcquisition { get; set; }

        /// <summary>The acquired planes, by plane index.</summary>
        ValueNotifyingConcurrentDictionary<int, ISemPlaneInfo> PlaneInfos { get; }
    }
}
