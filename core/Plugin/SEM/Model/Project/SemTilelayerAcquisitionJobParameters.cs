/*
 * Describes one job that acquires a tile layer. The job keeps its own Guid, the layer's Guid and a
 * display name, along with progress, state, the target slice, the energy level indexes and the
 * autofunctions. The constructor that takes a layer copies the layer's Guid and name through the
 * shorter constructor, then keeps the layer and the acquisition parameters. A rename raises
 * DisplayNameChanged.
 */
using System;
using System.Collections.Generic;
using Maps.Common.PerseusBase;
using Maps.Common.PerseusBase.Jobs;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Plugin.SEM.MEA;

namespace Plugin.SEM.Model.Project
{
    public class SemTilelayerAcquisitionJobParameters : BindableBase, ISemTilelayerAcquisitionJobParameters, ITileLayerJobParameters, IJob
    {
        public SemTilelayerAcquisitionJobParameters(Guid tileLayerGuid, string displayName)
        {
            TileLayerGuid = tileLayerGuid;
            DisplayName = displayName;
        }

        /// <summary>Acquires the tile set with its parameters; the job factory fills in the rest.</summary>
        public SemTilelayerAcquisitionJobParameters(ITileLayer tileLayer, ISemTileLayerManager tileLayerManager, SemAcquisitionParameters parameters)
            : this(tileLayer.Guid, tileLayer.DisplayName)
        {
            // TileLayerGuid and DisplayName are already set from the layer by the chained
            // constructor.
            TileLayer = tileLayer;
            Parameters = parameters;
        }

        public event EventHandler DisplayNameChanged;

        /// <summary>
        /// A new Guid for each instance, distinct from TileLayerGuid.
        /// </summary>
        public Guid Guid { get; } = Guid.NewGuid();

        public Guid TileLayerGuid { get; }

        public string DisplayName
        {
            get => Get<string>();
            set
            {
                if (Set(value))
                {
                    // Raised only when Set reports a change, so setting the same name again raises
                    // nothing.
                    DisplayNameChanged?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        public double Progress { get => Get<double>(); set => Set(value); }

        public JobState JobState { get => Get<JobState>(); set => Set(value); }

        public ITileLayer TileLayer { get; }

        public SemAcquisitionParameters Parameters { get; }

        public Tileset Tileset { get; set; }

        /// <summary>The slice that the images belong to.</summary>
        public int PhysicalPlane { get; set; }

        /// <summary>The energy levels to acquire, by index.</summary>
        public List<int> EnergyIndexes { get; } = new List<int>();

        /// <summary>
        /// Starts as an empty list, and can be replaced as a whole.
        /// </summary>
        public List<IAutofunctionDefinition> Autofunctions { get; set; } = new List<IAutofunctionDefinition>();
    }
}
