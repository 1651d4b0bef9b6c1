/*
 * Keeps a tile layer's channel count in step with its enabled quads. It also imports snapshot
 * images into the layer tree as a rectangle at a stage position, sized from the field width and
 * the image's aspect ratio.
 */
using System;
using System.Linq;
using Maps.Common.PerseusBase;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Model.Project;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Interfaces;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Common.Metadata;
using Rendario.Imaging.IO;

namespace Rendario.Applications.Perseus.Plugin.SEM.Manager
{
    public class SemParametersSynchronizer : ISemParametersSynchronizer
    {
        private readonly ILayersManagerService layersManager;

        public SemParametersSynchronizer(ILayersManagerService layersManager)
        {
            this.layersManager = layersManager;
        }

        public void RefreshChannels(ITileLayer tileLayer, SemAcquisitionParameters parameters)
        {
            // If either argument is null, the layer is left unchanged.
            if (tileLayer != null && parameters != null)
            {
                // There is at least one channel: no enabled quad still gives 1, and three enabled
                // give 3.
                tileLayer.NumberOfChannels = Math.Max(1, parameters.VsAcquisitionParameters.Quads.Count(quad => quad.Enabled));
            }
        }

        public FovRectangle SendSnapshotToMaps(string imagePath, BeamType beamType, Position position, Length hfw, Angle? rotation, double? highVoltage)
        {
            using (var image = AdornedImageIO.Load(imagePath))
            {
                // Height follows the image aspect; a 100 µm field on a 1024×768 image gives 75 µm
                // high. A missing X or Y becomes 0, and a null rotation becomes 0 degrees.
                var fov = new FovRectangle(position.X?.Meters ?? 0, position.Y?.Meters ?? 0, hfw.Meters, hfw.Meters * image.Height / image.Width, rotation?.Degrees ?? 0);
                // The new layer is named after the beam type followed by " snapshot".
                layersManager.ImportImage(imagePath, beamType + " snapshot", fov);
                return fov;
            }
        }
    }
}
