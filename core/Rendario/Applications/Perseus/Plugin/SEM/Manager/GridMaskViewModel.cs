using System.Collections.Generic;
using System.Linq;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// The grids that a tile set may be masked with: the grid layers that the host found, other than the tile set.
    /// </summary>
    public class GridMaskViewModel : BindableBase
    {
        private readonly IGridDetectionService gridDetectionService;

        public GridMaskViewModel(IGridDetectionService gridDetectionService, ILayersManagerService layersManagerService)
        {
            this.gridDetectionService = gridDetectionService;
        }

        public IList<ITileLayer> GridMasks { get => Get<IList<ITileLayer>>(); private set => Set(value); }

        public bool CanEdit { get => Get<bool>(); private set => Set(value); }

        public void UpdateGridMaskList(ITileLayer tileLayer, SemAcquisitionParameters parameters, bool canEdit)
        {
            GridMasks = gridDetectionService.GridTileLayers.Where(grid => grid != tileLayer).ToList();
            CanEdit = canEdit;
        }
    }
}
