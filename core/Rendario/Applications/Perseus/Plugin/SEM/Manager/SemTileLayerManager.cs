using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Services.Layers.DataCache;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    /// <summary>
    /// Times and sizes of the plug-in's tile layers, from their parameters. A tile gives one image per focal plane
    /// with a focus stack, else one per used energy level, at least one.
    /// </summary>
    public class SemTileLayerManager : ISemTileLayerManager
    {
        /// <summary>The processing service holds each pixel as a 4-byte float.</summary>
        private const int ProcessingBytesPerPixel = 4;

        private readonly ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache;
        private readonly ISemSettingsService settingsService;
        private readonly ISemProjectHelper projectHelper;
        private readonly ProcessingManagerService processingManager;

        public SemTileLayerManager(ILayerDataCache<SemAcquisitionParameters> tileLayerDataCache, ISemSettingsService settingsService, ISemProjectHelper projectHelper,
            ProcessingManagerService processingManager)
        {
            this.tileLayerDataCache = tileLayerDataCache;
            this.settingsService = settingsService;
            this.projectHelper = projectHelper;
            this.processingManager = processingManager;
            projectHelper.SemProjectSettingsChanged += (sender, e) =>
            {
                if (e.Data == nameof(IVsJobSettings.NumberOfSlicesToPerform) || e.Data == nameof(IVsJobSettings.CurrentSliceInSBFIJob))
                {
                    SomeTilesetTimeEstimationChanged?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        public event EventHandler SomeTilesetTimeEstimationChanged;

        /// <summary>Each slice left takes every tile of the job's tile sets, at each tile's images.</summary>
        public TimeSpan EstimateSBFITotalAcquisitionTime()
        {
            var settings = projectHelper.SemProjectSettings.VsJobSettings;
            var slicesLeft = Math.Max(0, settings.NumberOfSlicesToPerform.GetValueOrDefault() - settings.CurrentSliceInSBFIJob);
            var perSlice = projectHelper.GetSBFITileLayersCheckedForAcquisition()
                .Sum(layer => EstimateSingleTileAcquisitionTime(layer).TotalSeconds * layer.Tiles.Count() * ImagesPerTile(layer));
            return TimeSpan.FromTicks((long)(perSlice * slicesLeft * TimeSpan.TicksPerSecond));
        }

        public bool DisplayCriticalAcquisitionTimeWarning
        {
            get => settingsService.Settings.Acquisition.DisplayCriticalAcquisitionTimeWarning;
            set => settingsService.Settings.Acquisition.DisplayCriticalAcquisitionTimeWarning = value;
        }

        /// <summary>A tile that takes longer is critical; with none set in the settings, no tile is.</summary>
        public TimeSpan CriticalTileAcquisitionTime
        {
            get
            {
                var critical = settingsService.Settings.Acquisition.CriticalTileAcquisitionTime;
                return critical > TimeSpan.Zero ? critical : TimeSpan.MaxValue;
            }
        }

        /// <summary>Pixels times dwell times line integration times the frames of the reference energy level.</summary>
        public TimeSpan EstimateSingleTileAcquisitionTime(ITileLayer tileLayer)
        {
            var parameters = tileLayerDataCache.GetParameters(tileLayer);
            if (parameters?.DwellTime == null)
            {
                return TimeSpan.Zero;
            }
            var frames = parameters.MeaSettings.UseNumberOfFrames ? parameters.MeaSettings.ReferenceNumberOfFrames : 1;
            var seconds = (double)tileLayer.TilePixelWidth * tileLayer.TilePixelHeight * parameters.DwellTime.RawValue
                * Math.Max(1u, parameters.LineIntegration) * frames;
            return TimeSpan.FromTicks((long)(seconds * TimeSpan.TicksPerSecond));
        }

        /// <summary>The total holds the space that the processing service needs too.</summary>
        public Task<DataSize> EstimateDataSizeAsync(ITileLayer tileLayer, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var imageBytes = (long)tileLayer.TilePixelWidth * tileLayer.TilePixelHeight * (tileLayer.PixelFormat.BitsPerPixel / 8) * ImagesPerTile(tileLayer);
            return Task.FromResult(new DataSize(tileLayer.Tiles.Count() * imageBytes + ComputeSpaceNeededForProcessingService(tileLayer),
                tileLayer.CountAcquiredTiles() * imageBytes));
        }

        /// <summary>None unless the tile set is processed after it is acquired.</summary>
        public bool CanServe(ITileLayer tileLayer)
        {
            return tileLayer?.PluginGuid == PluginGuidHolder.Guid && tileLayerDataCache.GetParameters(tileLayer) != null;
        }

        /// <summary>Has the processing service forget what it processed of the tile layer.</summary>
        public void DeleteProcessedData(ITileLayer tileLayer)
        {
            var server = processingManager.Server ?? throw new InvalidOperationException("The processing service is not available.");
            server.Delete(projectHelper.CurrentProject.Guid, tileLayer.Guid);
        }

        public long ComputeSpaceNeededForProcessingService(ITileLayer tileLayer)
        {
            var parameters = tileLayerDataCache.GetParameters(tileLayer);
            if (parameters == null || !parameters.ProcessingParameters.ProcessAfterAcquisition)
            {
                return 0;
            }
            return tileLayer.Tiles.Count() * (long)tileLayer.TilePixelWidth * tileLayer.TilePixelHeight * ProcessingBytesPerPixel * ImagesPerTile(tileLayer);
        }

        private int ImagesPerTile(ITileLayer tileLayer)
        {
            var parameters = tileLayerDataCache.GetParameters(tileLayer);
            if (parameters == null)
            {
                return 1;
            }
            return parameters.IsFocusStackEnabled ? parameters.FocusSettings.FocusStackingData.NumberOfPlanes : Math.Max(1, parameters.MeaSettings.NumberOfUsedEnergyLevels);
        }
    }
}
