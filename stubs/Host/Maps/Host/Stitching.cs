// Stand-in for the host program: the stitching of tile layers; the caller gives each layer's result as stitching would.
using System;
using System.Collections.Generic;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Services;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Host
{
    public class Stitching : IStitchingService
    {
        private readonly Dictionary<Guid, (double HfwCorrection, double? ScanRotationOffset)> results = new Dictionary<Guid, (double, double?)>();

        /// <summary>What stitching the layer found: the field-width factor and, when it could tell, the rotation in degrees.</summary>
        public void SetResult(ITileLayer tileLayer, double hfwCorrection, double? scanRotationOffsetDegrees)
        {
            results[tileLayer.Guid] = (hfwCorrection, scanRotationOffsetDegrees);
        }

        public bool CanGetHfwCorrection(ITileLayer tileLayer)
        {
            return tileLayer != null && results.ContainsKey(tileLayer.Guid);
        }

        public bool CanGetScanRotationOffset(ITileLayer tileLayer)
        {
            return CanGetHfwCorrection(tileLayer) && results[tileLayer.Guid].ScanRotationOffset.HasValue;
        }

        public double GetHfwCorrection(ITileLayer tileLayer)
        {
            return results[tileLayer.Guid].HfwCorrection;
        }

        public Angle GetScanRotationOffset(ITileLayer tileLayer)
        {
            return new Angle(results[tileLayer.Guid].ScanRotationOffset.Value);
        }
    }
}
