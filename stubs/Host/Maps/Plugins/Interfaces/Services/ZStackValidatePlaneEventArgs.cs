// Stand-in for the host's plug-in SDK: asks whether the z-stack browser may show a plane; a plug-in answers in IsValid.
using System;

namespace Maps.Plugins.Interfaces.Services
{
    public class ZStackValidatePlaneEventArgs : EventArgs
    {
        public ZStackValidatePlaneEventArgs(ITileLayer tileLayer, int planeIndex)
        {
            TileLayer = tileLayer;
            PlaneIndex = planeIndex;
        }

        public ITileLayer TileLayer { get; }

        public int PlaneIndex { get; }

        public bool IsValid { get; set; } = true;
    }
}
