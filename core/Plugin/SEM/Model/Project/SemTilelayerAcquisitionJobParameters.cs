using System;
using Maps.Common.PerseusBase;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    public class SemTilelayerAcquisitionJobParameters : BindableBase, ISemTilelayerAcquisitionJobParameters, ITileLayerJobParameters
    {
        public SemTilelayerAcquisitionJobParameters(Guid tileLayerGuid, string displayName)
        {
            TileLayerGuid = tileLayerGuid;
            DisplayName = displayName;
        }

        public event EventHandler DisplayNameChanged;

        public Guid Guid { get; } = Guid.NewGuid();

        public Guid TileLayerGuid { get; }

        public string DisplayName
        {
            get => Get<string>();
            set
            {
                if (Set(value))
                {
                    DisplayNameChanged?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        public double Progress { get => Get<double>(); set => Set(value); }
    }
}
