using System;
using System.ComponentModel;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// The job that acquires one tile layer; Progress is in percent.
    /// </summary>
    public interface ISemTilelayerAcquisitionJobParameters : ISemJobParameters, INotifyPropertyChanged
    {
        Guid TileLayerGuid { get; }

        double Progress { get; }
    }
}
