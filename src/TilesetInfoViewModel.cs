/*
 * Holds the display values of one tile layer: name, pixel size, dwell time, frames and line
 * integration. SetTileLayer stores the layer and caches its acquisition parameters, but only for
 * layers whose plugin guid matches PluginGuidHolder.Guid. ReloadParameters recomputes every value
 * from the stored layer and the cached parameters, so it can be called alone when layer properties
 * change. With no layer, or no cached parameters, the values fall back to zeros.
 */
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

using Rendario.Types.Units;

using Maps.Plugins.Interfaces;

using System;

namespace Rendario.Applications.Perseus.Plugin.SEM.ViewModels
{
    public class TilesetInfoViewModel : BindableBase
    {
        private readonly ISemProjectHelper semProjectHelper;
        private ITileLayer tileLayer;
        private ISemAcquisitionParameters acq;

        public string Name
        {
            get => Get();
            private set => Set(value);
        }

        public double PixelSize
        {
            get => Get();
            private set =>Set(value);
        }

        public double DwellTime
        {
            get => Get();
            private set => Set(value);
        }

        public string NumberOfFrames
        {
            get => Get();
            private set => Set(value);
        }

        public double LineIntegration
        {
            get => Get();
            private set => Set(value);
        }

        public TilesetInfoViewModel(
            ISemProjectHelper semProjectHelper)
        {
            this.semProjectHelper = semProjectHelper;
        }

        public void SetTileLayer(ITileLayer tileLayer)
        {
            this.tileLayer = tileLayer;

            // A null layer gives a null guid, which fails the comparison, so the parameters are
            // cleared.
            if (tileLayer?.PluginGuid == PluginGuidHolder.Guid)
            {
                acq = semProjectHelper.GetTilesetParameters(tileLayer);
            }
            else
            {
                //Not suppose to happen because SEM tileset is the only tileset that should be in selection...
                acq = null;
            }


            ReloadParameters();
        }

        public void ReloadParameters()
        {
            if (tileLayer != null)
            {
                Name = tileLayer.DisplayName;
                // The horizontal field width in metres is divided by the pixel width and scaled to
                // nanometres. For example, 0.0001 m over 1000 px gives 100.
                PixelSize = tileLayer.TileHfw.Meters / tileLayer.TilePixelWidth * 1e+9;

                if (acq != null)
                {
                    // The raw dwell time is multiplied by 1e6, so a raw 1e-6 shows as 1.
                    DwellTime = acq.DwellTime.RawValue * 1e+6;
                    NumberOfFrames = acq.MeaSettings.NumberOfFramesString;
                    LineIntegration = acq.LineIntegration;
                }
                else
                {
                    //tileLayer is not created by SEM
                    DwellTime = 0;
                    NumberOfFrames = 0.ToString();
                    LineIntegration = 0;
                }
            }
            else
            {
                // Without a layer every field is reset, so the previous layer's values do not
                // remain on screen.
                Name = string.Empty;
                PixelSize = 0;
                DwellTime = 0;
                NumberOfFrames = 0.ToString();
                LineIntegration = 0;
            }
        }
    }
}
