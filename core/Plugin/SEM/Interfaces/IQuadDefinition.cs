using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// One of the four quads (detector channels) of a VolumeScope acquisition.
    /// </summary>
    public interface IQuadDefinition : INotifyPropertyChanged
    {
        /// <summary>1 to 4.</summary>
        int QuadIndex { get; }

        bool Enabled { get; set; }
    }
}
