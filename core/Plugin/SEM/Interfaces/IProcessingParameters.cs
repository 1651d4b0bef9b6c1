using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// How a tile set's images are processed after they are acquired.
    /// </summary>
    public interface IProcessingParameters : INotifyPropertyChanged
    {
        bool ProcessAfterAcquisition { get; set; }
    }
}
