using System.Collections.Generic;
using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// What a VolumeScope acquisition adds to a tile set's parameters.
    /// </summary>
    public interface IVsAcquisitionParameters : INotifyPropertyChanged
    {
        IList<IQuadDefinition> Quads { get; }
    }
}
