using System.ComponentModel;
using Rendario.Applications.SAL;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// One of the four quads (displays) of a VolumeScope acquisition, with the detector it stores.
    /// </summary>
    public interface IQuadDefinition : INotifyPropertyChanged
    {
        /// <summary>1 to 4.</summary>
        int QuadIndex { get; }

        bool Enabled { get; set; }

        /// <summary>The detector and its settings that the quad acquires with; null to take the display's as it is.</summary>
        Detector Detector { get; set; }
    }
}
